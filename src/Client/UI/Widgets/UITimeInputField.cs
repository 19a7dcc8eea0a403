/*
 * Keeps one total in seconds as the only state and derives the minutes field, the zero-padded
 * seconds field and a slider over that total, in steps of _sliderIncrementSeconds. Edits from any
 * control are turned back into a total through SetTotal, and Refresh then rewrites all three
 * controls. The _updating flag makes the handlers ignore events raised by that rewrite. Values set
 * from code do not raise OnInputFieldChanged; only edits by the user do.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A duration entry made of a minutes field, a seconds field and a slider over the total
    /// time. Editing any of them updates the others; seconds of 60 or more carry into minutes.
    /// </summary>
    public class UITimeInputField : UITransform, IUITimeInputField
    {
        [SerializeField] private TMP_InputField _minutesField;
        [SerializeField] private TMP_InputField _secondsField;
        [SerializeField] private Slider _slider;
        [SerializeField] private UITextMesh _text;
        /// <summary>
        /// Always at least 1 once SetSliderValues has run, since it divides the total for the
        /// slider position.
        /// </summary>
        [SerializeField] private int _sliderIncrementSeconds = 1;

        private int _totalSeconds;
        /// <summary>
        /// True while Refresh writes the controls, so that their change events are not treated as
        /// user edits.
        /// </summary>
        private bool _updating;

        public Action<IUITimeInputField> OnInputFieldChanged { get; set; }

        public int MinutesValue
        {
            get => _totalSeconds / 60;
            // Keeps the current seconds part, so setting 3 minutes while seconds are 20 gives a
            // total of 200. A negative value counts as 0.
            set => SetTotal(Mathf.Max(0, value) * 60 + SecondsValue, false);
        }

        public int SecondsValue
        {
            get => _totalSeconds % 60;
            // A value of 60 or more carries into minutes. For example, seconds of 75 with 2
            // minutes gives 195, which reads back as 3 and 15.
            set => SetTotal(MinutesValue * 60 + Mathf.Max(0, value), false);
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        private void Awake()
        {
            _minutesField.contentType = TMP_InputField.ContentType.IntegerNumber;
            _secondsField.contentType = TMP_InputField.ContentType.IntegerNumber;
            _slider.wholeNumbers = true;
            _minutesField.onEndEdit.AddListener(HandleFieldEdited);
            _secondsField.onEndEdit.AddListener(HandleFieldEdited);
            _slider.onValueChanged.AddListener(HandleSliderChanged);
            Refresh();
        }

        private void OnDestroy()
        {
            _minutesField.onEndEdit.RemoveListener(HandleFieldEdited);
            _secondsField.onEndEdit.RemoveListener(HandleFieldEdited);
            _slider.onValueChanged.RemoveListener(HandleSliderChanged);
        }

        public Selectable GetSelectable()
        {
            return _minutesField;
        }

        public void SetTotalSeconds(int totalSeconds)
        {
            SetTotal(Mathf.Max(0, totalSeconds), false);
        }

        public void SetSliderValues(int incrementSeconds, int maxSeconds)
        {
            // An increment of 0 or less becomes 1, so the divisions below and in Refresh never
            // divide by zero.
            _sliderIncrementSeconds = Mathf.Max(1, incrementSeconds);
            _slider.minValue = 0;
            // Integer division, so with a 15 second step and a 600 second maximum the slider runs
            // from 0 to 40.
            _slider.maxValue = maxSeconds / _sliderIncrementSeconds;
            Refresh();
        }

        private void SetTotal(int totalSeconds, bool notify)
        {
            _totalSeconds = totalSeconds;
            Refresh();
            if (notify)
            {
                OnInputFieldChanged?.Invoke(this);
            }
        }

        private void Refresh()
        {
            _updating = true;
            _minutesField.text = MinutesValue.ToString(CultureInfo.InvariantCulture);
            // The "00" format pads, so 5 seconds shows as "05".
            _secondsField.text = SecondsValue.ToString("00", CultureInfo.InvariantCulture);
            // Setting the slider raises its change event. Without the _updating guard a total of
            // 95 with a 15 second step would move the slider to 6 and feed back as 90, losing the
            // remainder.
            _slider.value = _totalSeconds / _sliderIncrementSeconds;
            _updating = false;
        }

        private void HandleFieldEdited(string value)
        {
            if (_updating)
            {
                return;
            }
            // Text that does not parse counts as 0, and both fields are read together, so editing
            // either one rebuilds the whole total.
            int.TryParse(_minutesField.text, out int minutes);
            int.TryParse(_secondsField.text, out int seconds);
            SetTotal(Mathf.Max(0, minutes) * 60 + Mathf.Max(0, seconds), true);
        }

        private void HandleSliderChanged(float value)
        {
            if (_updating)
            {
                return;
            }
            // The slider position is a count of steps, so position 7 with a 15 second step gives
            // 105 seconds.
            SetTotal(Mathf.RoundToInt(value) * _sliderIncrementSeconds, true);
        }
    }
}
