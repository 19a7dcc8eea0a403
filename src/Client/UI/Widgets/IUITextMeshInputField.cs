using System;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    public interface IUITextMeshInputField : IUITransform, IUISelectableHolder
    {
        string InputFieldValue { get; set; }

        /// <summary>
        /// The value as a whole number, or 0 when it is not one.
        /// </summary>
        int InputFieldValueInt { get; }

        string Text { get; set; }

        Color TextColor { get; set; }

        bool Interactable { get; set; }

        Action<IUITextMeshInputField> OnInputFieldChanged { get; set; }

        void ActivateInputField();

        void SetContentType(InputFieldContentType contentType);
    }
}
