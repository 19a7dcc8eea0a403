/*
 * Declares a disposable animator that plays a clip object or a clip by name, pauses and resumes.
 * It reports clip completion and named triggers through settable callbacks.
 */
using System;

namespace SongsOfConquest.Client.Animation {
    public interface IAnimator : IDisposable {
        public Action OnClipComplete { get; set; }
        public Action<string> OnTrigger { get; set; }
        public void Play(IClip clip, bool withChildren = true);
        /// <summary>
        /// The by-name overload returns a bool, while the clip overload returns void.
        /// </summary>
        public bool Play(string clipName, bool withChildren = true);
        public void Pause(bool withChildren = true);
        public void Resume(bool withChildren = true);
        public bool IsPlaying { get; }
        public IClip CurrentClip { get; }
    }
}
