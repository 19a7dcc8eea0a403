/*
 * Poolable details header that exposes the text mesh holding its header.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;

    public interface IDetailsHeader : IUITransform, IPoolable
    {
        IUITextMesh HeaderTextMesh { get; }
    }
}
