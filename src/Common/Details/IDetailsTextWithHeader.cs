/*
 * Poolable block exposing a header text mesh and a details text mesh.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;

    public interface IDetailsTextWithHeader : IUITransform, IPoolable
    {
        IUITextMesh HeaderTextMesh { get; }
        IUITextMesh DetailsTextMesh { get; }
    }
}
