/*
 * Poolable header divider with a main text mesh, a sub-header text mesh and a settable background
 * color.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client.UI;
    using SongsOfConquest.Client;
    using UnityEngine;

    public interface IDetailsHeaderDivider : IUITransform, IPoolable
    {
        IUITextMesh TextMesh { get; }
        Color BackgroundColor { get; set; }
        IUITextMesh SubHeader { get; }
    }
}
