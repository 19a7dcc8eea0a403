/*
 * A selectable text entry exposing its entered value, a separate label text and a change callback.
 */
using System;

namespace SongsOfConquest.Client.UI
{
    public interface IUIInputField : IUITransform, IUISelectableHolder
    {
        string InputFieldValue { get; set; }

        string Text { get; set; }

        Action<IUIInputField> OnInputFieldChanged { get; set; }
    }
}
