/*
 * Poolable block with four text meshes, top and bottom on the left and right, filled from the four
 * strings of CreateTextWithVerticalDivider.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;

    public interface IDetailsTextWithVerticalDivider : IUITransform, IPoolable
    {
        IUITextMesh LeftTopTextMesh { get; }
        IUITextMesh LeftBottomTextMesh { get; }
        IUITextMesh RightTopTextMesh { get; }
        IUITextMesh RightBottomTextMesh { get; }
    }
}
