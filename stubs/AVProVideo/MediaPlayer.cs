// Stand-in for the video playback package: a media player whose opened video plays for a fixed length of engine time and raises its events from Update, and the UI display that shows it.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None,
        LoadFailed
    }

    public enum MediaPathType
    {
        AbsolutePathOrURL,
        RelativeToProjectFolder,
        RelativeToStreamingAssetsFolder,
        RelativeToDataFolder,
        RelativeToPersistentDataFolder
    }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error
        }
    }

    // Nothing is decoded: every opened video lasts _videoLength seconds (5 by default) of unscaled engine time,
    // advanced by PlaybackRate. Stop halts playback where it is, as the package's Stop does.
    public class MediaPlayer : MonoBehaviour
    {
        [SerializeField] private float _videoLength = 5f;
        private bool _firstFramePending;

        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();

        public string MediaPath { get; private set; }

        public bool IsPlaying { get; private set; }

        public bool IsFinished { get; private set; }

        public double CurrentTime { get; private set; }

        public double Duration => MediaPath != null ? _videoLength : 0d;

        public float AudioVolume { get; set; } = 1f;

        public float PlaybackRate { get; set; } = 1f;

        /// <summary>
        /// In this stub pathType is ignored and any non-empty path opens, with MetaDataReady and
        /// ReadyToPlay raised before OpenMedia returns. The real player resolves the path, reports
        /// LoadFailed when the media cannot be loaded, and raises those events later, once loading
        /// finishes.
        /// </summary>
        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            CloseMedia();
            if (string.IsNullOrEmpty(path))
            {
                Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }
            MediaPath = path;
            Events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
            Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
            if (autoPlay)
            {
                Play();
            }
            return true;
        }

        public void Play()
        {
            if (MediaPath == null || IsPlaying)
            {
                return;
            }
            if (IsFinished)
            {
                IsFinished = false;
                CurrentTime = 0d;
            }
            _firstFramePending = CurrentTime == 0d;
            IsPlaying = true;
            Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void CloseMedia()
        {
            if (MediaPath == null)
            {
                return;
            }
            Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            MediaPath = null;
            IsPlaying = false;
            IsFinished = false;
            CurrentTime = 0d;
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }
            if (_firstFramePending)
            {
                _firstFramePending = false;
                Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
            }
            CurrentTime += Time.unscaledDeltaTime * PlaybackRate;
            if (CurrentTime >= _videoLength)
            {
                CurrentTime = _videoLength;
                IsPlaying = false;
                IsFinished = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }

        private void OnDestroy()
        {
            CloseMedia();
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public class DisplayUGUI : MaskableGraphic
    {
        public MediaPlayer CurrentMediaPlayer { get; set; }
    }
}
