using System;

namespace SongsOfConquest.Client.UI
{
    public interface IUITimeInputField : IUITransform, IUISelectableHolder
    {
        int MinutesValue { get; set; }

        int SecondsValue { get; set; }

        string Text { get; set; }

        Action<IUITimeInputField> OnInputFieldChanged { get; set; }

        /// <summary>
        /// Makes the slider step through 0..maxSeconds in steps of incrementSeconds.
        /// </summary>
        void SetSliderValues(int incrementSeconds, int maxSeconds);
    }
}
