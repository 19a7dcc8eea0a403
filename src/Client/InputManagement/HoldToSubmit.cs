using System;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.InputManagement
{
    // Submits once its action has been held for the hold duration, filling an image meanwhile.
    // It polls the live input manager at the level it was registered with.
    public class HoldToSubmit : MonoBehaviour
    {
        [SerializeField] private Image _fillImage;
        [SerializeField, Min(.1f)] private float _holdDuration = 1f;

        private ActionReference? _action;
        private Action _onSubmit;
        private float _heldTime;

        public void RegisterInput(InputLevel level, ActionReference action, Action onSubmit)
        {
            UnregisterInput();
            _action = action;
            _onSubmit = onSubmit;
            InputManagerStaticAccessUnsafe.Current?.RegisterAsButtonPoller(this, level);
        }

        // Stops polling; the fill keeps its amount when resetFill is false.
        public void UnregisterInput(bool resetFill = true)
        {
            InputManagerStaticAccessUnsafe.Current?.Unregister(this);
            _action = null;
            _onSubmit = null;
            _heldTime = 0f;
            if (resetFill)
            {
                SetFill(0f);
            }
        }

        private void Update()
        {
            IInputManager inputManager = InputManagerStaticAccessUnsafe.Current;
            if (!_action.HasValue || inputManager == null)
            {
                return;
            }

            if (!inputManager.IsKeyHeld(this, _action.Value))
            {
                _heldTime = 0f;
                SetFill(0f);
                return;
            }

            _heldTime += Time.unscaledDeltaTime;
            SetFill(_heldTime / _holdDuration);
            if (_heldTime >= _holdDuration)
            {
                _heldTime = 0f;
                _onSubmit?.Invoke();
            }
        }

        private void SetFill(float amount)
        {
            if (_fillImage != null)
            {
                _fillImage.fillAmount = amount;
            }
        }
    }
}
