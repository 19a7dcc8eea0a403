/*
 * Shows a radial fill that drains from full to empty over a set time, then runs an optional
 * callback and scales itself out. The countdown is a coroutine that subtracts each frame's time
 * while not paused. Starting a new countdown cancels the running one first.
 */
using DG.Tweening;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _8_UILayer.ClientView
{
    public class FillTimerHUD : MonoBehaviour
    {
        [SerializeField]
        private Transform _container = null;

        [SerializeField]
        private Image _timeoutImage = null;

        private bool _isPaused = false;
        private float _startTime = 0.0f;
        private float _remainingTime = 0.0f;

        private void Awake()
        {
            Hide();
        }

        public Coroutine StartCountdown(float time, Action callback = null)
        {
            // Stop cancels the earlier coroutine without running its callback, so only the newest
            // countdown can ever call back.
            Stop();

            Show();

            _startTime = time;
            _remainingTime = time;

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
                    // The last frame can take the remaining time below zero, which ends the loop.
                    _remainingTime -= Time.deltaTime;
                    UpdateTimer(_remainingTime, _startTime);
                    yield return null;
                }

                callback?.Invoke();
                Hide();
            }
        }

        public void Pause(bool isPaused)
        {
            _isPaused = isPaused;
        }    

        // values are iterated from 0 to 1 but starting point is different depending on lerp direction
        private float InverseLerp(float min, float max, float value)
        {
            if (min < max)
            {
                return (value - min) / (max - min);
            }

            return (value - max) / (min - max);
        }

        private void UpdateTimer(float remainingTime, float startTime)
        {
            // With min 0 this is remaining over start: 2.5 seconds left of 10 gives a fill of
            // 0.25.
            float t = InverseLerp(0.0f, startTime, remainingTime);
            _timeoutImage.fillAmount = t;
        }

        /// <summary>
        /// Cancels the countdown and hides the HUD without running its callback, and clears the
        /// pause so the next countdown runs.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();

            _isPaused = false;

            Hide();
        }

        private void Show()
        {
            // Killing running tweens stops an unfinished Hide from deactivating the container
            // after it has been shown again.
            _container.DOKill();
            _container.gameObject.SetActive(true);
            _container.transform.localScale = Vector3.zero;
            _container.DOScale(1.0f, 0.2f).SetEase(Ease.OutBack);
        }

        private void Hide()
        {
            _container.DOScale(0.0f, 0.2f).SetEase(Ease.InBack).OnComplete(() => _container.gameObject.SetActive(false));
        }
    }
}
