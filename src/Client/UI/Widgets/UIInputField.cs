/*
 * Wraps an engine InputField and a separate label Text: InputFieldValue is the entered text, Text
 * the label, and every change of the entry raises OnInputFieldChanged with this wrapper.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    // A labelled text entry wrapping an engine InputField.
    public class UIInputField : UITransform, IUIInputField
    {
        [SerializeField] private InputField _inputField;
        [SerializeField] private Text _text;

        public Action<IUIInputField> OnInputFieldChanged { get; set; }

        public string InputFieldValue
        {
            get => _inputField.text;
            // Setting the value from code also goes through onValueChanged when the text differs.
            set => _inputField.text = value;
        }

        public string Text
        {
            get => _text.text;
            set => _text.text = value;
        }

        private void Awake()
        {
            // Hooked in Awake and unhooked in OnDestroy, so the callback lives as long as the
            // component.
            _inputField.onValueChanged.AddListener(HandleValueChanged);
        }

        private void OnDestroy()
        {
            _inputField.onValueChanged.RemoveListener(HandleValueChanged);
        }

        public Selectable GetSelectable()
        {
            return _inputField;
        }

        private void HandleValueChanged(string value)
        {
            OnInputFieldChanged?.Invoke(this);
        }
    }
}
