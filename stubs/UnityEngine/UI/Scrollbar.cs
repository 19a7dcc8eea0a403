// Stand-in for the engine's Scrollbar: a 0..1 value (optionally stepped) and a 0..1 handle size; value changes raise onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _value;
        [SerializeField] private float _size = 0.2f;
        [SerializeField] private int _numberOfSteps;
        private ScrollEvent _onValueChanged;

        public ScrollEvent onValueChanged
        {
            get { return _onValueChanged ??= new ScrollEvent(); }
            set { _onValueChanged = value; }
        }

        public float value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public float size
        {
            get { return _size; }
            set { _size = Mathf.Clamp01(value); }
        }

        // Zero or one means continuous; otherwise the value snaps to that many evenly spaced steps.
        public int numberOfSteps
        {
            get { return _numberOfSteps; }
            set
            {
                _numberOfSteps = value;
                Set(_value, true);
            }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float next = Mathf.Clamp01(input);
            if (_numberOfSteps > 1)
            {
                next = Mathf.Round(next * (_numberOfSteps - 1)) / (_numberOfSteps - 1);
            }

            if (_value == next)
            {
                return;
            }

            // No handle moves here; Unity's Scrollbar also repositions its handle rect for the new
            // value and size.
            _value = next;
            if (sendCallback)
            {
                onValueChanged.Invoke(next);
            }
        }
    }
}
