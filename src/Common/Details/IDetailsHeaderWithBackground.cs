/*
 * Poolable header row with a background and two text meshes, one for the left header and one for
 * the right.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;

    public interface IDetailsHeaderWithBackground : IUITransform, IPoolable
    {
        IUITextMesh LeftHeaderTextMesh { get; }
        IUITextMesh RightHeaderTextMesh { get; }
    }
}
