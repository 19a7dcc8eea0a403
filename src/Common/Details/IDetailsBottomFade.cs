/*
 * Poolable UI transform exposing the Unity Image used for a bottom fade.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client.UI;

    public interface IDetailsBottomFade : IUITransform, IPoolable
    {
        UnityEngine.UI.Image Image { get; }
    }
}
