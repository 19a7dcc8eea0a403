/*
 * Plays frame-based sprite animation. Play picks a clip and a start frame and draws that frame at
 * once. Update adds the elapsed time and steps frames at the clip's frame rate times the frame's
 * speed. EnterFrame hands each frame index to the subclass and fires the frame's trigger name.
 * WindEffect separately scales a frame rate by the current wind.
 */
using System;
using Fennelia.AtmosphereNS;
using UnityEngine;

namespace SongsOfConquest.Client.Animation.Internal
{
    /// <summary>
    /// Plays the serialized clips frame by frame with the frame time; the subclass draws each
    /// frame. With children, the same command is passed on to every animator below this one.
    /// The first clip starts by itself when nothing was played before Start.
    /// </summary>
    public abstract class AbstractSpriteAnimator : MonoBehaviour, IAnimator
    {
        /// <summary>
        /// Clips are found by name, and the first match in array order wins.
        /// </summary>
        [SerializeField] internal Clip[] _clips = new Clip[0];

        private IClip _currentClip;
        private int _position;
        private float _frameTime;
        private bool _playing;

        public Action OnClipComplete { get; set; }
        public Action<string> OnTrigger { get; set; }
        public bool IsPlaying => _playing;
        public IClip CurrentClip => _currentClip;

        protected abstract void HandleFrameChanged(int index);

        public void Play(IClip clip, bool withChildren = true)
        {
            _currentClip = clip;
            _frameTime = 0f;
            // A null or empty clip still becomes the current clip but leaves the animator stopped.
            _playing = clip != null && clip.Length > 0;
            if (_playing)
            {
                // With RandomStart, the start frame is any index from 0 to Length - 1, because the
                // integer Range excludes its upper bound.
                _position = clip.RandomStart ? UnityEngine.Random.Range(0, clip.Length) : 0;
                // The first frame is drawn, and its trigger fired, right away rather than on the
                // next Update.
                EnterFrame();
            }

            if (withChildren)
            {
                foreach (AbstractSpriteAnimator child in Children())
                {
                    // Each child plays its own clip of the same name if it has one, otherwise the
                    // parent's clip. Passing false stops a second cascade, since Children already
                    // returns animators at every depth below this one.
                    child.Play(child.FindClip(clip?.Name) ?? clip, false);
                }
            }
        }

        public bool Play(string clipName, bool withChildren = true)
        {
            IClip clip = FindClip(clipName);
            if (clip == null)
            {
                return false;
            }
            Play(clip, withChildren);
            return true;
        }

        public void Pause(bool withChildren = true)
        {
            _playing = false;
            if (withChildren)
            {
                foreach (AbstractSpriteAnimator child in Children())
                {
                    child.Pause(false);
                }
            }
        }

        public void Resume(bool withChildren = true)
        {
            // Resume keeps the position and the time already built up, so play goes on from the
            // paused frame. It stays stopped if there is no clip, or the clip is empty.
            _playing = _currentClip != null && _currentClip.Length > 0;
            if (withChildren)
            {
                foreach (AbstractSpriteAnimator child in Children())
                {
                    child.Resume(false);
                }
            }
        }

        public void Dispose()
        {
            _playing = false;
            _currentClip = null;
            OnClipComplete = null;
            OnTrigger = null;
        }

        private IClip FindClip(string clipName)
        {
            foreach (Clip clip in _clips)
            {
                if (clip != null && clip.Name == clipName)
                {
                    return clip;
                }
            }
            return null;
        }

        private AbstractSpriteAnimator[] Children()
        {
            // GetComponentsInChildren also returns this component, so it is filtered out. Passing
            // true includes inactive objects.
            return Array.FindAll(GetComponentsInChildren<AbstractSpriteAnimator>(true), x => x != this);
        }

        private void EnterFrame()
        {
            IFrame frame = _currentClip[_position];
            HandleFrameChanged(frame.Index);
            if (!string.IsNullOrEmpty(frame.TriggerName))
            {
                OnTrigger.SafeInvoke(frame.TriggerName);
            }
        }

        private void Start()
        {
            // Play is called with false here, because every child animator runs its own Start and
            // picks its own first clip.
            if (_currentClip == null && _clips.Length > 0)
            {
                Play(_clips[0], false);
            }
        }

        private void Update()
        {
            if (!_playing)
            {
                return;
            }

            _frameTime += Time.deltaTime;
            // One Update may step several frames. At rate 10 a frame lasts 0.1 s, so 0.25 s of
            // time advances two frames and carries 0.05 s forward.
            while (_playing)
            {
                float rate = _currentClip.FrameRate * _currentClip[_position].Speed;
                // A rate of zero or less holds the current frame while time keeps adding up. That
                // time is spent in one burst of frames once the rate turns positive.
                if (rate <= 0f || _frameTime < 1f / rate)
                {
                    return;
                }
                // Only one frame's time is subtracted, so the leftover carries over and timing
                // does not drift.
                _frameTime -= 1f / rate;

                if (_position + 1 < _currentClip.Length)
                {
                    _position++;
                }
                else if (_currentClip.Loop)
                {
                    _position = 0;
                }
                else
                {
                    // A clip that does not loop stays on its last frame. _playing is already false
                    // when OnClipComplete runs, so a handler may start another clip.
                    _playing = false;
                    OnClipComplete.SafeInvoke();
                    return;
                }
                EnterFrame();
            }
        }
    }

    /// <summary>
    /// Speeds a clip up with the wind: the rate is scaled from the minimum multiplier at no wind to
    /// the maximum at full wind. Off by default, which leaves the rate as it is.
    /// </summary>
    [Serializable]
    public struct WindEffect
    {
        [SerializeField] private bool _enabled;
        [SerializeField] private float _minMultiplier;
        [SerializeField] private float _maxMultiplier;

        public float GetFrameRate(float frameRate)
        {
            if (!_enabled)
            {
                return frameRate;
            }
            // Wind is clamped to 0..1 first. With multipliers 1 and 2 and a wind of 0.5, a rate of
            // 10 becomes 15.
            return frameRate * Mathf.Lerp(_minMultiplier, _maxMultiplier, Mathf.Clamp01(Atmosphere.wind));
        }
    }
}
