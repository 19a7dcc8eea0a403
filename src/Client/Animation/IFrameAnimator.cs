/*
 * Declares a disposable frame animator that plays, pauses and resumes a clip. It reports frame
 * changes, triggers and clip completion via callbacks.
 */
using System;

namespace SongsOfConquest.Client.Animation
{
    public interface IFrameAnimator : IDisposable
    {
        public Action OnClipComplete { get; set; }
        public Action<int> OnFrameChanged { get; set; }
        public Action<string> OnTrigger { get; set; }
        public void Play(IClip clip);
        public void Pause();
        public void Resume();
        public bool IsPlaying { get; }
        public IClip CurrentClip { get; }
        /// <summary>
        /// The owner supplies elapsed time here, since no other member takes a time value.
        /// </summary>
        public void Tick(float deltaTime);
    }
}
