// Stand-in for the tween library's enums and callback delegates: ease curves, loop kinds and the callback shapes.
namespace DG.Tweening
{
    // Numbered like the library so serialized values keep their meaning.
    public enum Ease
    {
        Linear = 1,
        OutSine = 3,
        InOutSine = 4,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InQuart = 11,
        OutQuart = 12,
        OutExpo = 18,
        InOutExpo = 19,
        OutCirc = 21,
        InBack = 26,
        OutBack = 27
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
