/*
 * Wraps the media player package behind IVideoPlayer and turns its events into VideoEventType
 * values for the callback given to Play. One flag marks the current video as done once
 * FinishedPlaying or Error has been raised. After that, package events are dropped and Stop does
 * nothing until the next Play resets the flag.
 */
using System;
using RenderHeads.Media.AVProVideo;

namespace SongsOfConquest.Client.Menu.Cutscenes
{
    /// <summary>
    /// Package events are cast to this type by number, so each member must sit at the same position
    /// as the package event it stands for.
    /// </summary>
    public enum VideoEventType
    {
        MetaDataReady,
        ReadyToPlay,
        Started,
        FirstFrameReady,
        FinishedPlaying,
        Closing,
        Error
    }

    public enum VideoError
    {
        None,
        LoadFailed
    }

    // Plays one video at a time and reports its events to the callback given to Play.
    public interface IVideoPlayer
    {
        float AudioVolume { get; set; }
        float PlaybackRate { get; set; }

        void Play(string path, Action<IVideoPlayer, VideoEventType, VideoError> onEvent);
        void Stop();
    }

    // The video player over the media player package. Stopping ends the video, so it reports
    // FinishedPlaying as the video reaching its end does.
    public class AVProVideoPlayer : IVideoPlayer, IDisposable
    {
        private readonly MediaPlayer _mediaPlayer;
        private Action<IVideoPlayer, VideoEventType, VideoError> _onEvent;
        /// <summary>
        /// Set by Raise on FinishedPlaying or Error and cleared by Play.
        /// </summary>
        private bool _finished;

        public AVProVideoPlayer(MediaPlayer mediaPlayer)
        {
            _mediaPlayer = mediaPlayer;
            _mediaPlayer.Events.AddListener(HandleMediaPlayerEvent);
        }

        public float AudioVolume
        {
            get => _mediaPlayer.AudioVolume;
            set => _mediaPlayer.AudioVolume = value;
        }

        public float PlaybackRate
        {
            get => _mediaPlayer.PlaybackRate;
            set => _mediaPlayer.PlaybackRate = value;
        }

        public void Play(string path, Action<IVideoPlayer, VideoEventType, VideoError> onEvent)
        {
            _onEvent = onEvent;
            _finished = false;
            // Opens the path relative to the streaming assets folder; the last argument asks
            // playback to start once the media is open.
            _mediaPlayer.OpenMedia(MediaPathType.RelativeToStreamingAssetsFolder, path, true);
        }

        public void Stop()
        {
            // Stop also does nothing before any Play and after Dispose, since both leave the
            // callback null.
            if (_onEvent == null || _finished)
            {
                return;
            }

            _mediaPlayer.Stop();
            Raise(VideoEventType.FinishedPlaying, VideoError.None);
        }

        public void Dispose()
        {
            _mediaPlayer.Events.RemoveListener(HandleMediaPlayerEvent);
            _onEvent = null;
        }

        private void HandleMediaPlayerEvent(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode error)
        {
            if (_finished)
            {
                return;
            }

            // Any error code other than None is reported as LoadFailed.
            Raise((VideoEventType)(int)eventType, error == ErrorCode.None ? VideoError.None : VideoError.LoadFailed);
        }

        private void Raise(VideoEventType eventType, VideoError error)
        {
            if (eventType == VideoEventType.FinishedPlaying || eventType == VideoEventType.Error)
            {
                _finished = true;
            }

            _onEvent?.Invoke(this, eventType, error);
        }
    }
}
