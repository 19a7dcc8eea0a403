/*
 * A back button that raises OnClicked from the Cancel input, either as soon as Cancel is pressed
 * or, in hold-to-confirm mode, after Cancel has been held for a set time. Initialize registers the
 * button with the input manager and adds a Cancel callback that serves the instant mode. Tick
 * drives the hold mode each frame by filling a circle and, once it is full, playing a
 * punch-then-wait sequence that raises OnClicked when it completes. Dispose kills that sequence
 * and unregisters the button.
 */
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu.Common
{
    public class UIBackButton : UIButton, IInitializable, ITickable
    {
        [SerializeField] private Image _timeCircle;
        [SerializeField] private bool _useHoldToConfirm;

        [Tooltip("At what input level should the back button be registered in this scene?")]
        [SerializeField] private InputLevel _inputLevel;

        [Tooltip("How long Cancel needs to be held before exiting the menu.")]
        [SerializeField, Min(.1f)] private float _holdDuration = 1;

        [Tooltip("The power of the scale \"punch\" once the circle is filled. It is added on top of the circle's local scale.")]
        [SerializeField, Min(.1f)] private float _timeCircleFilledScalePunch = .3f;

        [Tooltip("The duration of the scaling once the circle is filled.")]
        [SerializeField, Min(.1f)] private float _timeCircleFilledScaleDuration = .3f;

        [Tooltip("How long to wait after the circle has animated its scale before actually exiting the menu.")]
        [SerializeField, Min(.1f)] private float _timeCircleFilledPostDuration = .5f;
        
        [Inject] private IInputManager _inputManager;

        private float _holdTimer;
        private Tween _filledTween;

        public bool UseHoldToConfirm
        {
            get => _useHoldToConfirm;
            set => _useHoldToConfirm = value;
        }

        public void Initialize()
        {
            _inputManager.RegisterAsButtonPoller(this, _inputLevel);
            _inputManager.AddInputCallback(_inputLevel, InputActions.UI.Cancel, HandleInstantBackPressed);
            SetInputIcon(InputActions.UI.Cancel);
        }

        private void HandleInstantBackPressed()
        {
            // Instant presses are ignored while hold-to-confirm is on or while the button's object
            // is inactive.
            if (_useHoldToConfirm == false && gameObject.activeInHierarchy)
                OnClicked?.Invoke();
        }
        public override void Dispose()
        {
            _filledTween?.Kill();
            _inputManager.Unregister(this);
            base.Dispose();
        }

        public void Tick()
        {
            if (_useHoldToConfirm == false)
                return;

            // Hold-to-confirm works only with a gamepad: in any other input mode the timer is
            // cleared and a running sequence is killed each frame, so OnClicked is not raised.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                _holdTimer = 0;

                _filledTween?.Kill();
            }

            // While the sequence plays, the timer and the fill stay frozen and no second sequence
            // can start.
            if (_filledTween?.IsPlaying() ?? false)
                return;

            if (_inputManager.IsKeyHeld(this, InputActions.UI.Cancel))
            {
                _holdTimer += Time.smoothDeltaTime;

                // With a one-second duration at 60 frames per second, about 60 held frames reach
                // this point; with the default timings, OnClicked follows 0.3 + 0.5 = 0.8 seconds
                // later.
                if (_holdTimer >= _holdDuration)
                {
                    _filledTween = DOTween.Sequence()
                        .Append(InputIcon.transform.DOPunchScale(Vector3.one * _timeCircleFilledScalePunch, _timeCircleFilledScaleDuration, elasticity: 1))
                        .AppendInterval(_timeCircleFilledPostDuration)
                        .OnKill(() =>
                        {
                            // Clearing the reference lets a later hold start a new sequence.
                            _filledTween = null;
                        })
                        .OnComplete(() =>
                        {
                            _timeCircle.transform.localScale = Vector3.one;
                            _holdTimer = 0;
                            OnClicked?.Invoke();
                        });
                }
            }
            else
            {
                // Releasing drains the timer at the same rate it filled, never below zero, so the
                // circle empties gradually rather than resetting.
                _holdTimer = Mathf.Max(0, _holdTimer - Time.smoothDeltaTime);
            }

            _timeCircle.fillAmount = Mathf.Clamp01(_holdTimer / _holdDuration);
        }
    }
}
