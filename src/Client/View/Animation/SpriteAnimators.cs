using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.View.Animation
{
    /// <summary>
    /// One named clip of a sprite animation: its frames, their rate, whether it loops and the
    /// frames that raise a named trigger.
    /// </summary>
    [Serializable]
    public class SpriteAnimationClip
    {
        [Serializable]
        public class Trigger
        {
            public int Frame;
            public string Name = "";
        }

        public string Name = "";
        public Sprite[] Frames = new Sprite[0];
        public float FrameRate = 12f;
        public bool Loop = true;
        public Trigger[] Triggers = new Trigger[0];
    }

    /// <summary>
    /// The clips of a character or object; the first clip is the one played when none is named.
    /// </summary>
    public class SpriteAnimation : ScriptableObject
    {
        [SerializeField] private List<SpriteAnimationClip> _clips = new List<SpriteAnimationClip>();

        public SpriteAnimationClip DefaultClip => _clips.Count > 0 ? _clips[0] : null;

        /// <summary>
        /// Clip names are matched without regard to case; null when there is no such clip.
        /// </summary>
        public SpriteAnimationClip GetClip(string clipName)
        {
            return _clips.Find(x => x != null && string.Equals(x.Name, clipName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Plays the clips of a sprite animation.
    /// </summary>
    public interface ISpriteAnimator
    {
        SpriteAnimation Animation { get; }
        bool FlipX { get; set; }
        float Alpha { get; set; }
        float FrameRateMultiplier { get; set; }
        Action OnTrigger { get; set; }
        bool Play(string clipName);
    }

    /// <summary>
    /// Steps through the frames of the current clip with the frame time and hands each frame to the
    /// drawing side.
    /// </summary>
    public abstract class AbstractFrameSpriteAnimator : MonoBehaviour, ISpriteAnimator
    {
        [SerializeField] private SpriteAnimation _animation;
        [SerializeField] private float _frameRateMultiplier = 1f;

        private SpriteAnimationClip _clip;
        private int _frame;
        private float _frameTime;
        private bool _paused;

        public SpriteAnimation Animation
        {
            get => _animation;
            set => _animation = value;
        }

        public float FrameRateMultiplier
        {
            get => _frameRateMultiplier;
            set => _frameRateMultiplier = value;
        }

        public abstract bool FlipX { get; set; }
        public abstract float Alpha { get; set; }

        public Action OnTrigger { get; set; }
        public Action<string> OnEventTrigger { get; set; }
        public Action OnChanged { get; set; }
        public Action OnClipComplete { get; set; }

        public string CurrentClipName => _clip?.Name;

        /// <summary>
        /// Starts the named clip from its first frame; false when the animation has no such clip.
        /// </summary>
        public bool Play(string clipName)
        {
            SpriteAnimationClip clip = _animation != null ? _animation.GetClip(clipName) : null;
            if (clip == null)
            {
                return false;
            }
            StartClip(clip, 0);
            return true;
        }

        public void Pause()
        {
            _paused = true;
        }

        /// <summary>
        /// Back to the first frame of the current clip (or of the first clip), playing or paused
        /// as before.
        /// </summary>
        public void Rewind()
        {
            SpriteAnimationClip clip = _clip ?? (_animation != null ? _animation.DefaultClip : null);
            if (clip == null)
            {
                return;
            }
            bool paused = _paused;
            StartClip(clip, 0);
            _paused = paused;
        }

        protected void StartClip(SpriteAnimationClip clip, int frame)
        {
            _clip = clip;
            _frame = clip.Frames.Length == 0 ? 0 : Mathf.Clamp(frame, 0, clip.Frames.Length - 1);
            _frameTime = 0f;
            _paused = false;
            ShowCurrentFrame();
            OnChanged.SafeInvoke();
        }

        protected abstract void ShowFrame(Sprite sprite);

        private void ShowCurrentFrame()
        {
            if (_clip.Frames.Length > 0)
            {
                ShowFrame(_clip.Frames[_frame]);
            }
            foreach (SpriteAnimationClip.Trigger trigger in _clip.Triggers)
            {
                if (trigger.Frame == _frame)
                {
                    OnTrigger.SafeInvoke();
                    OnEventTrigger.SafeInvoke(trigger.Name);
                }
            }
        }

        protected virtual void Start()
        {
            if (_clip == null && _animation != null && _animation.DefaultClip != null)
            {
                bool paused = _paused;
                StartClip(_animation.DefaultClip, 0);
                _paused = paused;
            }
        }

        private void Update()
        {
            if (_clip == null || _paused || _clip.Frames.Length == 0)
            {
                return;
            }

            float rate = _clip.FrameRate * _frameRateMultiplier;
            if (rate <= 0f)
            {
                return;
            }

            _frameTime += Time.deltaTime;
            while (_frameTime >= 1f / rate && !_paused)
            {
                _frameTime -= 1f / rate;
                if (_frame + 1 < _clip.Frames.Length)
                {
                    _frame++;
                }
                else if (_clip.Loop)
                {
                    _frame = 0;
                }
                else
                {
                    _paused = true;
                    OnClipComplete.SafeInvoke();
                    return;
                }
                ShowCurrentFrame();
            }
        }
    }

    /// <summary>
    /// Sprite animation drawn with a sprite renderer on the same object.
    /// </summary>
    public class SpriteAnimator : AbstractFrameSpriteAnimator
    {
        private SpriteRenderer _renderer;

        private SpriteRenderer Renderer
        {
            get
            {
                if (_renderer == null)
                {
                    _renderer = GetComponent<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
                }
                return _renderer;
            }
        }

        public override bool FlipX
        {
            get => Renderer.flipX;
            set => Renderer.flipX = value;
        }

        public override float Alpha
        {
            get => Renderer.color.a;
            set
            {
                Color color = Renderer.color;
                Renderer.color = new Color(color.r, color.g, color.b, value);
            }
        }

        public int SortingOrder
        {
            get => Renderer.sortingOrder;
            set => Renderer.sortingOrder = value;
        }

        protected override void ShowFrame(Sprite sprite)
        {
            Renderer.sprite = sprite;
        }
    }

    /// <summary>
    /// Sprite animation drawn with a user interface image, used for portraits.
    /// </summary>
    public class UISpriteAnimator : AbstractFrameSpriteAnimator
    {
        private Image _image;

        private Image Image
        {
            get
            {
                if (_image == null)
                {
                    _image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
                }
                return _image;
            }
        }

        public override bool FlipX
        {
            get => transform.localScale.x < 0f;
            set
            {
                Vector3 scale = transform.localScale;
                scale.x = Mathf.Abs(scale.x) * (value ? -1f : 1f);
                transform.localScale = scale;
            }
        }

        public override float Alpha
        {
            get => Image.color.a;
            set
            {
                Color color = Image.color;
                Image.color = new Color(color.r, color.g, color.b, value);
            }
        }

        /// <summary>
        /// Builds the portrait from the animation: plays its first clip from the first frame, or
        /// from a random frame when fromFirstFrame is false.
        /// </summary>
        public void Generate(bool fromFirstFrame)
        {
            SpriteAnimationClip clip = Animation != null ? Animation.DefaultClip : null;
            if (clip == null)
            {
                return;
            }
            StartClip(clip, fromFirstFrame || clip.Frames.Length == 0 ? 0 : UnityEngine.Random.Range(0, clip.Frames.Length));
        }

        protected override void ShowFrame(Sprite sprite)
        {
            Image.sprite = sprite;
        }
    }
}
