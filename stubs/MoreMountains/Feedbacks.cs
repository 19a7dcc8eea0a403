// Stand-in for the feedback effects package: feedback players that track their owner and playing state, a time-scale manager that really changes engine time, and a camera-shake event.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    // Plays from PlayFeedbacks until StopFeedbacks; the effects themselves are not drawn.
    public class MMFeedbacks : MonoBehaviour
    {
        private GameObject _owner;

        public bool IsPlaying { get; private set; }

        public void Initialization(GameObject owner)
        {
            _owner = owner != null ? owner : gameObject;
        }

        public void PlayFeedbacks()
        {
            PlayFeedbacks(transform.position);
        }

        public void PlayFeedbacks(Vector3 position)
        {
            if (_owner == null)
            {
                Initialization(gameObject);
            }
            IsPlaying = true;
        }

        public void StopFeedbacks()
        {
            IsPlaying = false;
        }
    }

    public enum MMTimeScaleMethods
    {
        For
    }

    // Sets Time.timeScale to a value for a duration of unscaled time (or for good when infinite),
    // then goes back to the normal time scale; with lerp it moves there at lerpSpeed per second.
    public class MMTimeManager : MonoBehaviour
    {
        private float _normalTimeScale = 1f;
        private float _targetTimeScale = 1f;
        private float _remaining;
        private bool _timed;
        private bool _lerp;
        private float _lerpSpeed;
        private bool _active;

        public void SetNormalTimeScale(float newNormalTimeScale)
        {
            _normalTimeScale = newNormalTimeScale;
        }

        public void OnTimeScaleEvent(MMTimeScaleMethods timeScaleMethod, float timeScale, float duration, bool lerp, float lerpSpeed, bool infinite)
        {
            _targetTimeScale = timeScale;
            _remaining = duration;
            _timed = !infinite;
            _lerp = lerp && lerpSpeed > 0f;
            _lerpSpeed = lerpSpeed;
            _active = true;
            if (!_lerp)
            {
                Time.timeScale = timeScale;
            }
        }

        private void Update()
        {
            if (!_active)
            {
                return;
            }
            if (_timed)
            {
                _remaining -= Time.unscaledDeltaTime;
                if (_remaining <= 0f)
                {
                    _timed = false;
                    _targetTimeScale = _normalTimeScale;
                }
            }
            Time.timeScale = _lerp
                ? Mathf.MoveTowards(Time.timeScale, _targetTimeScale, _lerpSpeed * Time.unscaledDeltaTime)
                : _targetTimeScale;
            if (!_timed && Time.timeScale == _targetTimeScale)
            {
                _active = false;
            }
        }
    }

    // Broadcast through MMEventManager to whatever listens for camera shakes.
    public struct MMCameraShakeEvent
    {
        public float Duration;
        public float Amplitude;
        public float Frequency;
        public float AmplitudeX;

        public static void Trigger(float duration, float amplitude, float frequency, float amplitudeX)
        {
            MMEventManager.TriggerEvent(new MMCameraShakeEvent
            {
                Duration = duration,
                Amplitude = amplitude,
                Frequency = frequency,
                AmplitudeX = amplitudeX
            });
        }
    }
}
