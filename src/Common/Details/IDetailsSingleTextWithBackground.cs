/*
 * Poolable single-text row exposing its text mesh and its background Image.
 */
namespace SongsOfConquest.Common.Details
{
    using Client;
    using Client.UI;
    using UnityEngine.UI;

    public interface IDetailsSingleTextWithBackground : IUITransform, IPoolable
    {
        IUITextMesh TextMesh { get; }
        Image Background { get; }
    }
}
