/*
 * Poolable row exposing one text mesh on the left and one on the right.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;

    public interface IDetailsTextLeftRight : IUITransform, IPoolable
    {
        IUITextMesh LeftTextMesh { get; }
        IUITextMesh RightTextMesh { get; }
    }
}
