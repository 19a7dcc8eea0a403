/*
 * Wraps a TMP_InputField with a label and maps the game's content types onto the engine's, using
 * Standard for any type without a direct match. Every value change passes through
 * HandleValueChanged. For the FileName type it strips forbidden characters by writing the cleaned
 * text back, which triggers the handler a second time, so OnInputFieldChanged only ever sees the
 * cleaned text.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A labelled text entry wrapping a text mesh input field. With the FileName content type,
    /// characters that are not allowed in file names are removed as they are typed.
    /// </summary>
    public class UITextMeshInputField : UITransform, IUITextMeshInputField
    {
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private UITextMesh _text;

        /// <summary>
        /// Used together with a check for characters below a space, which drops control characters.
        /// </summary>
        private const string InvalidFileNameCharacters = "\\/:*?\"<>|";

        /// <summary>
        /// Kept separately because FileName has no engine counterpart and is set on the field as
        /// Standard.
        /// </summary>
        private InputFieldContentType _contentType;

        public Action<IUITextMeshInputField> OnInputFieldChanged { get; set; }

        public string InputFieldValue
        {
            get => _inputField.text;
            set => _inputField.text = value;
        }

        /// <summary>
        /// Reads with the current culture and allows group separators, so where a comma groups
        /// digits "1,000" gives 1000. Empty or unparsable text gives 0.
        /// </summary>
        public int InputFieldValueInt => int.TryParse(_inputField.text, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, null, out int value) ? value : 0;

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public Color TextColor
        {
            get => _inputField.textComponent.color;
            set => _inputField.textComponent.color = value;
        }

        public bool Interactable
        {
            get => _inputField.interactable;
            set => _inputField.interactable = value;
        }

        private void Awake()
        {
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

        public void ActivateInputField()
        {
            _inputField.ActivateInputField();
        }

        public void SetContentType(InputFieldContentType contentType)
        {
            _contentType = contentType;
            switch (contentType)
            {
                case InputFieldContentType.IntegerNumber:
                    _inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    break;
                case InputFieldContentType.DecimalNumber:
                    _inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    break;
                // FileName and any other type become Standard; FileName filtering happens in
                // HandleValueChanged instead.
                default:
                    _inputField.contentType = TMP_InputField.ContentType.Standard;
                    break;
            }
        }

        private void HandleValueChanged(string value)
        {
            if (_contentType == InputFieldContentType.FileName)
            {
                string cleaned = RemoveInvalidFileNameCharacters(value);
                if (cleaned != value)
                {
                    // Setting the text again comes back here with the cleaned value.
                    _inputField.text = cleaned;
                    // Returning here keeps listeners from hearing about the uncleaned value; the
                    // second call, with the cleaned text, raises the event.
                    return;
                }
            }
            OnInputFieldChanged?.Invoke(this);
        }

        // Drops what no platform allows in a file name: control characters and \ / : * ? " < > |.
        private static string RemoveInvalidFileNameCharacters(string value)
        {
            var builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // For example, "a/b:c" becomes "abc", and a tab is dropped because it is below a
                // space.
                if (c >= ' ' && InvalidFileNameCharacters.IndexOf(c) < 0)
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
