/*
 * Poolable circular frame top exposing the Image for its icon.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client.UI;
    using UnityEngine.UI;

    public interface IDetailsFrameTopCircle : IUITransform, IPoolable
    {
        Image Icon { get; }
    }
}
