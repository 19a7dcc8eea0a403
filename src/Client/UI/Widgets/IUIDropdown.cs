using System;
using System.Collections.Generic;

namespace SongsOfConquest.Client.UI
{
    public interface IUIDropdown : IUITransform, IUISelectableHolder
    {
        int DropdownValue { get; set; }

        string Text { get; set; }

        /// <summary>
        /// Raised after the selection changed; read DropdownValue for the new index.
        /// </summary>
        Action OnDropdownValueChanged { get; set; }

        void SetDropdownOptions(List<UIDropdown.Option> options);
    }
}
