/*
 * Declares a pooled icon-and-text row that exposes its text mesh and Unity UI Image, with a setter
 * for each.
 */
using SongsOfConquest.Client.UI;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.WorldMenuComponents
{
    public interface IWorldMenuIconTextEntry : IUITransform, ITransform, IPoolable
    {
        public IUITextMesh TypeTextMesh { get; }
        public Image Icon { get; }
        public void SetIcon(UnityEngine.Sprite sprite);
        public void SetText( string text);
    }
}
