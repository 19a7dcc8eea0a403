using System;

namespace SongsOfConquest.Client.UI
{
    public interface IUIToggle : IUITransform, IUISelectableHolder
    {
        bool ToggleValue { get; set; }

        string Text { get; set; }

        /// <summary>
        /// Raised after the value changed; read ToggleValue for the new value.
        /// </summary>
        Action OnToggleValueChanged { get; set; }
    }
}
