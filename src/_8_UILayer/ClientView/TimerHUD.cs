/*
 * Counts down a minutes-and-seconds timer, and below a set threshold plays a sound and pulses a
 * glow image until the time runs out. StartCountdown cancels any running countdown, scales the HUD
 * in and runs a coroutine that subtracts each unpaused frame's time. At zero it stops the pulsing,
 * runs the optional callback and scales the HUD out. Stop cancels the countdown and the pulse but
 * leaves the HUD showing; disabling the object also hides the container at once.
 */
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace _8_UILayer.ClientView
{
    public class TimerHUD : MonoBehaviour
    {
        [SerializeField]
        private UITextMesh _timerText = null;

        [SerializeField]
        private Image _glow = null;

        [SerializeField]
        private Transform _container = null;

        [SerializeField]
        private Color _normalTextColor;

        [SerializeField]
        private Color _stressTextColor;

        private Sequence _stressSequence = null;

        [Inject]
        private SoundManager _soundManager = null;

        private bool _isPaused = false;
        private float _remainingTime = 0.0f;
        private float _stressTimeStart = 0.0f;

        public bool Paused => _isPaused;

        private void Start()
        {
            _container.gameObject.SetActive(false);
        }

        public Coroutine StartCountdown(float time, float stressTimeStart, Action callback = null)
        {
            Stop();

            Show();

            _remainingTime = time;
            _stressTimeStart = stressTimeStart;

            return StartCoroutine(DoCountdown());

            IEnumerator DoCountdown()
            {
                // A time of 0 or less skips the loop, so the callback runs and the HUD hides right
                // away.
                while (_remainingTime > 0.0f)
                {
                    if (_isPaused)
                    {
                        yield return null;
                        continue;
                    }
                    _remainingTime -= Time.deltaTime;

                    // The null check starts the pulse and its sound only once per countdown, since
                    // StartStressing sets _stressSequence.
                    if (_remainingTime < _stressTimeStart)
                    {
                        if (_stressSequence == null)
                        {
                            StartStressing();
                        }
                    }

                    UpdateTimerDisplay(_remainingTime);
                    yield return null;
                }

                // The callback runs after the pulse has stopped and before the HUD scales out.
                StopStressing();
                callback?.Invoke();

                Hide();
            }
        }

        public void Pause(bool isPaused)
        {
            _isPaused = isPaused;
        }

        /// <summary>
        /// The callback is not run and the HUD is not hidden; StartCountdown calls this first so
        /// only one countdown runs.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();

            StopStressing();

            _isPaused = false;
        }

        private void OnDisable()
        {
            Stop();

            _container.gameObject.SetActive(false);
        }

        private void Show()
        {
            PlaySound("Common_TurnTimerShow");

            _timerText.Active = true;

            _container.DOKill();
            _container.gameObject.SetActive(true);
            _container.transform.localScale = Vector3.zero;
            _container.DOScale(1.0f, 0.2f).SetEase(Ease.OutBack);
        }

        private void Hide()
        {
            StopStressing();
            _timerText.Active = false;
            _container.DOScale(0.0f, 0.2f).SetEase(Ease.InBack).OnComplete(() => _container.gameObject.SetActive(false));
        }

        private void StartStressing()
        {
            PlaySound("Common_TurnTimerStartStressing");
            // Each loop waits 0.3 seconds, fades the glow to 0.8 over 0.3 seconds and back to 0.1
            // over 0.3 seconds; -1 loops until it is killed.
            _stressSequence = DOTween.Sequence().Append(_glow.DOFade(0.8f, 0.3f).SetDelay(0.3f)).Append(_glow.DOFade(0.1f, 0.3f)).SetLoops(-1);
        }

        private void StopStressing()
        {
            // The null check makes repeated calls from Stop, Hide and the coroutine harmless.
            if (_stressSequence != null)
            {
                _stressSequence.Kill();
                _stressSequence = null;

                _glow.DOFade(0.1f, 0.1f);
            }
        }

        private void PlaySound(string key)
        {
            _soundManager.PostEvent(key);
        }

        private void UpdateTimerDisplay(float time)
        {
            // Adding one second makes the display round up, so 4.3 seconds left shows "00:05" and
            // the last second shows "00:01" rather than "00:00".
            var adjustedTime = time + 1;

            _timerText.color = _normalTextColor;

            // The clamp caps the display at 5999 seconds, which is 99:59. For example, 125.4
            // seconds becomes 126.4 and shows "02:06".
            time = Mathf.Clamp(adjustedTime, 0.0f, 99 * 60 + 59);
            string minutes = Mathf.FloorToInt(time / 60).ToString("D2");
            string seconds = Mathf.FloorToInt(time % 60).ToString("D2");

            _timerText.Text = minutes + ":" + seconds;
        }
    }
}
