// Stand-in for the engine's Toggle: an on/off value that a click or submit flips, raising onValueChanged and obeying its ToggleGroup.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        private ToggleGroup _group;
        private ToggleEvent _onValueChanged;

        public ToggleEvent onValueChanged
        {
            get { return _onValueChanged ??= new ToggleEvent(); }
            set { _onValueChanged = value; }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                if (_group == value)
                {
                    return;
                }

                Unregister();
                _group = value;
                Register();
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Flip();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Flip();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Register();
        }

        protected override void OnDisable()
        {
            Unregister();
            base.OnDisable();
        }

        private void Flip()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        // Inside an active group a toggle cannot go off when it is the last one on and the
        // group forbids switching off; turning one on switches the others off.
        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }

            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && IsActive())
            {
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this, sendCallback);
                }
            }

            // When an active group forces this toggle back on, Unity's Toggle still invokes
            // onValueChanged with the final value, but this stub raises no event in that case.
            if (sendCallback && _isOn == value)
            {
                onValueChanged.Invoke(_isOn);
            }
        }

        private void Register()
        {
            if (_group == null || !IsActive())
            {
                return;
            }

            _group.RegisterToggle(this);
            if (_isOn)
            {
                _group.NotifyToggleOn(this, true);
            }
        }

        private void Unregister()
        {
            if (_group != null)
            {
                _group.UnregisterToggle(this);
            }
        }
    }
}
