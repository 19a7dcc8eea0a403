/*
 * Poolable speech bubble that shows text, optionally mirrored, and hides again. The time arguments
 * default to 0.2 and 0.05, and OnClicked receives the concrete Speechbubble.
 */
namespace SongsOfConquest.Client.UI
{
    using System;

    public interface ISpeechbubble : IPoolable
    {
        void Show(string text, bool mirrored, float time = 0.2f);
        void Hide(float time = 0.05f);
        public IUITransform Transform { get; }
        public Action<Speechbubble> OnClicked { get; set; }
    }
}
