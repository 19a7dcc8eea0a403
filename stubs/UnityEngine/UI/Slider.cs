// Stand-in for the engine's Slider: a value kept inside [minValue, maxValue] (rounded when wholeNumbers) that raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private Direction _direction;
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        private SliderEvent _onValueChanged;

        public SliderEvent onValueChanged
        {
            get { return _onValueChanged ??= new SliderEvent(); }
            set { _onValueChanged = value; }
        }

        public Direction direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public float minValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            set
            {
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public virtual float value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(_minValue, _maxValue) ? 0f : Mathf.InverseLerp(_minValue, _maxValue, _value); }
            set { this.value = Mathf.Lerp(_minValue, _maxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        /// <summary>
        /// Unity's Slider also repositions its fill and handle rects here. This stub only clamps,
        /// stores and raises the event, and direction changes move nothing.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers)
            {
                clamped = Mathf.Round(clamped);
            }

            if (_value == clamped)
            {
                return;
            }

            _value = clamped;
            if (sendCallback)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
