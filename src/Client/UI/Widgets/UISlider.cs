/*
 * Wraps an engine Slider with a label and a value text, and adds limits inside the slider's range.
 * Every value change passes through HandleValueChanged, which pulls values outside SliderMinLimit
 * and SliderMaxLimit back inside, refreshes the value text and, unless SetSliderValue asked for
 * silence, raises OnSliderValueChanged. Setting a limit applies it at once through ApplyLimits.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A labelled slider wrapping an engine Slider, with a value label. SliderMinLimit and
    /// SliderMaxLimit narrow the values the user may pick inside the slider's range.
    /// </summary>
    public class UISlider : UITransform, IUISlider, IPointerUpHandler
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private UITextMesh _text;
        [SerializeField] private UITextMesh _valueText;
        [SerializeField] private bool _drawAsPercent;

        /// <summary>
        /// Infinite by default, so clamping changes nothing until a limit is set.
        /// </summary>
        private float _minLimit = float.NegativeInfinity;
        private float _maxLimit = float.PositiveInfinity;
        /// <summary>
        /// False only during a SetSliderValue call with withoutNotify set.
        /// </summary>
        private bool _notify = true;

        public Action<IUISlider> OnSliderValueChanged { get; set; }
        public Action<IUISlider> OnSliderPointerUp { get; set; }

        public IUITransform Transform => this;

        public float SliderValue
        {
            get => _slider.value;
            set => _slider.value = value;
        }

        public float SliderMinValue
        {
            get => _slider.minValue;
            set => _slider.minValue = value;
        }

        public float SliderMaxValue
        {
            get => _slider.maxValue;
            set => _slider.maxValue = value;
        }

        public float SliderMinLimit
        {
            get => _minLimit;
            set
            {
                _minLimit = value;
                // Moving the value here goes through HandleValueChanged with _notify true, so
                // listeners hear about it.
                ApplyLimits();
            }
        }

        public float SliderMaxLimit
        {
            get => _maxLimit;
            set
            {
                _maxLimit = value;
                ApplyLimits();
            }
        }

        public bool UseWholeNumbers
        {
            get => _slider.wholeNumbers;
            set => _slider.wholeNumbers = value;
        }

        public bool DrawAsPercent
        {
            get => _drawAsPercent;
            set
            {
                _drawAsPercent = value;
                UpdateValueText();
            }
        }

        public bool Interactable
        {
            get => _slider.interactable;
            set => _slider.interactable = value;
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        private void Awake()
        {
            _slider.onValueChanged.AddListener(HandleValueChanged);
            // Fills the value text once at start, before any change arrives.
            UpdateValueText();
        }

        private void OnDestroy()
        {
            _slider.onValueChanged.RemoveListener(HandleValueChanged);
        }

        public Selectable GetSelectable()
        {
            return _slider;
        }

        public void SetSliderValue(float value, bool withoutNotify = false)
        {
            // The finally restores notification even if setting the value throws; a clamp re-entry
            // inside the call stays silent too because the flag is still false.
            _notify = !withoutNotify;
            try
            {
                _slider.value = value;
            }
            finally
            {
                _notify = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            OnSliderPointerUp?.Invoke(this);
        }

        private void ApplyLimits()
        {
            // Example: value 8 with limits 2 and 5 becomes 5.
            float limited = Mathf.Clamp(_slider.value, _minLimit, _maxLimit);
            if (limited != _slider.value)
            {
                _slider.value = limited;
            }
        }

        private void HandleValueChanged(float value)
        {
            // Example: min limit 2 and the user drags to 0: 0 becomes 2, the slider is set to 2,
            // and this method runs again with 2, which passes and notifies.
            float limited = Mathf.Clamp(value, _minLimit, _maxLimit);
            if (limited != value)
            {
                // Setting the value again comes back here with the limited value.
                _slider.value = limited;
                return;
            }
            UpdateValueText();
            // Silent updates still refresh the value text.
            if (_notify)
            {
                OnSliderValueChanged?.Invoke(this);
            }
        }

        private void UpdateValueText()
        {
            if (_drawAsPercent)
            {
                float range = _slider.maxValue - _slider.minValue;
                // Example: range 0 to 200 and value 50 give 0.25 and "25%"; a zero range shows
                // "0%".
                float fraction = range > 0f ? (_slider.value - _slider.minValue) / range : 0f;
                _valueText.Text = Mathf.RoundToInt(fraction * 100f).ToString(CultureInfo.InvariantCulture) + "%";
            }
            else
            {
                // Whole numbers round, e.g. 3.6 shows "4"; otherwise up to two decimals with no
                // trailing zeros, e.g. 2.5 shows "2.5" and 3 shows "3".
                _valueText.Text = _slider.wholeNumbers
                    ? Mathf.RoundToInt(_slider.value).ToString(CultureInfo.InvariantCulture)
                    : _slider.value.ToString("0.##", CultureInfo.InvariantCulture);
            }
        }
    }
}
