/*
 * A labelled slider option that holds whole numbers and shows the current value in a text field.
 * It exposes that value as an int and as a string so OptionsView can sync it. Setup may be
 * repeated without stacking listeners, and OnChanged fires when the slider moves.
 */
using Fennelia.Utilities;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SongsOfConquest.Client.View.Menu
{
    public class OptionsSliderView : MonoBehaviour, IOptionsComponent, IOptionsComponent<int>
    {
        public Action OnChanged { get; set; }
        [SerializeField] private Text _labelText;
        [SerializeField] private Slider _slider;
        [SerializeField] private Text _valueText;

        /// <summary>
        /// The range comes from minMax. Listeners are attached only after SetValue, so the initial
        /// value doesn't raise OnChanged.
        /// </summary>
        public void Setup(int value, string label, MinMax minMax, bool enabled)
        {
            RemoveListeners();
            _labelText.text = label;

            _slider.minValue = minMax.min;
            _slider.maxValue = minMax.max;
            SetValue(value);
            _slider.enabled = enabled;

            _slider.onValueChanged.AddListener(HandleSliderChanged);
        }


        public int Value
        {
            // The float is rounded to the nearest integer: 3.6 reads as 4.
            get { return Mathf.RoundToInt(_slider.value); }
        }

        public string StringValue
        {
            get
            {
                return Value.ToString();
            }
            set
            {
                SetValue(int.Parse(value));
            }
        }


        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void RemoveListeners()
        {
            _slider.onValueChanged.RemoveAllListeners();
        }

        private void HandleSliderChanged(float value)
        {
            if (OnChanged != null)
            {
                OnChanged.Invoke();
            }

            // Snaps the slider to a whole number after a drag. A drag to 3.6 raises OnChanged,
            // then the slider is set to 4 and shows "4".
            SetValue(Mathf.RoundToInt(value));
        }

        public void SetValue(int value)
        {
            _slider.value = value;
            // Reads back the slider's own value, which it clamps to its range. With min 0 and max
            // 10, SetValue(15) shows "10".
            _valueText.text = _slider.value.ToString();
        }
    }

}
