/*
 * Poolable row exposing left and right text meshes together with its background Image.
 */
namespace SongsOfConquest.Common.Details
{
    using Client;
    using Client.UI;
    using UnityEngine.UI;

    public interface IDetailsTextWithBackground : IUITransform, IPoolable
    {
        IUITextMesh LeftTextMesh { get; }
        IUITextMesh RightTextMesh { get; }
        Image Background { get; }
    }
}
