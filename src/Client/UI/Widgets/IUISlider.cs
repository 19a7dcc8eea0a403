/*
 * A selectable slider with value, range, whole-number and percent display settings, a label and a
 * change callback.
 */
using System;

namespace SongsOfConquest.Client.UI
{
    public interface IUISlider : IUITransform, IUISelectableHolder
    {
        float SliderValue { get; set; }

        float SliderMinValue { get; set; }

        float SliderMaxValue { get; set; }

        bool UseWholeNumbers { get; set; }

        bool DrawAsPercent { get; set; }

        string Text { get; set; }

        /// <summary>
        /// Called with the slider itself, so one handler can serve several sliders.
        /// </summary>
        Action<IUISlider> OnSliderValueChanged { get; set; }

        /// <summary>
        /// Sets the value; withoutNotify leaves OnSliderValueChanged silent.
        /// </summary>
        void SetSliderValue(float value, bool withoutNotify = false);
    }
}
