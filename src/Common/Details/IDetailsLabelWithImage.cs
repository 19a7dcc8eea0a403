/*
 * Poolable label pairing an icon Image with a text mesh; it is built from text and an InputType.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;
    using UnityEngine.UI;

    public interface IDetailsLabelWithImage : IUITransform, IPoolable
    {
        Image Icon { get; }
        IUITextMesh TextMesh { get; }
    }
}
