// Stand-in for the engine's InputField: holds validated text and focus, raising its value and end-edit events; TextMesh Pro's field shares its base.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Shared by the engine's and TextMesh Pro's input fields; TLabel is the text component that shows the value.
    public abstract class InputFieldBase<TLabel> : Selectable, IPointerClickHandler, ISubmitHandler where TLabel : Graphic
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TLabel _textComponent;
        [SerializeField] private Graphic _placeholder;
        [SerializeField] private string _text = string.Empty;
        [SerializeField] private ContentType _contentType;
        [SerializeField] private int _characterLimit;
        private OnChangeEvent _onValueChanged;
        private EndEditEvent _onEndEdit;

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged ??= new OnChangeEvent(); }
            set { _onValueChanged = value; }
        }

        public EndEditEvent onEndEdit
        {
            get { return _onEndEdit ??= new EndEditEvent(); }
            set { _onEndEdit = value; }
        }

        public TLabel textComponent
        {
            get { return _textComponent; }
            set
            {
                _textComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return _placeholder; }
            set
            {
                _placeholder = value;
                UpdateLabel();
            }
        }

        public string text
        {
            get { return _text; }
            set { SetText(value, true); }
        }

        public ContentType contentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        // Zero means no limit.
        public int characterLimit
        {
            get { return _characterLimit; }
            set { _characterLimit = Mathf.Max(0, value); }
        }

        public bool isFocused { get; private set; }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        public void ActivateInputField()
        {
            if (_textComponent != null && IsActive() && IsInteractable())
            {
                // Focus is set at once here. Unity only schedules activation, so isFocused turns
                // true on its next update.
                isFocused = true;
            }
        }

        // Leaving the field ends the edit.
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
            {
                return;
            }

            isFocused = false;
            onEndEdit.Invoke(_text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        // Submitting an unfocused field starts editing; submitting while editing is the Enter key.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            // Unity's OnSubmit only schedules activation of an unfocused field and does nothing
            // while the field is focused. Ending the edit on submit happens only in this stub.
            if (isFocused)
            {
                DeactivateInputField();
            }
            else
            {
                ActivateInputField();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            // Unity deactivates the field here, so it raises onEndEdit if the field was focused.
            // This stub drops focus without raising that event.
            isFocused = false;
            base.OnDisable();
        }

        private void SetText(string input, bool sendCallback)
        {
            string value = InputFiltering.Apply(input, true, CharacterSetOf(_contentType), _characterLimit);
            if (value == _text)
            {
                return;
            }

            _text = value;
            UpdateLabel();
            if (sendCallback)
            {
                onValueChanged.Invoke(_text);
            }
        }

        private static InputFiltering.CharacterSet CharacterSetOf(ContentType type)
        {
            // Name and EmailAddress filter nothing here, and Pin keeps digits only. Unity applies
            // name and email validation and checks Pin as an integer.
            return type switch
            {
                ContentType.IntegerNumber => InputFiltering.CharacterSet.Integer,
                ContentType.DecimalNumber => InputFiltering.CharacterSet.Decimal,
                ContentType.Alphanumeric => InputFiltering.CharacterSet.Alphanumeric,
                ContentType.Pin => InputFiltering.CharacterSet.Digits,
                _ => InputFiltering.CharacterSet.Any
            };
        }

        protected abstract void SetLabel(TLabel label, string value);

        // Password and pin fields show one asterisk per character.
        private void UpdateLabel()
        {
            if (_textComponent != null)
            {
                bool masked = _contentType == ContentType.Password || _contentType == ContentType.Pin;
                SetLabel(_textComponent, masked ? new string('*', _text.Length) : _text);
            }

            if (_placeholder != null)
            {
                _placeholder.enabled = string.IsNullOrEmpty(_text);
            }
        }
    }

    public class InputField : InputFieldBase<Text>
    {
        protected override void SetLabel(Text label, string value)
        {
            label.text = value;
        }
    }

    // Shared by the input fields: what typed text keeps after validation and the length limit.
    internal static class InputFiltering
    {
        internal enum CharacterSet
        {
            Any,
            Integer,
            Decimal,
            Alphanumeric,
            Digits
        }

        public static string Apply(string input, bool singleLine, CharacterSet characters, int characterLimit)
        {
            string value = input ?? string.Empty;
            if (singleLine)
            {
                value = value.Replace("\n", string.Empty).Replace("\t", string.Empty);
            }

            if (characters != CharacterSet.Any)
            {
                var kept = new StringBuilder(value.Length);
                bool hasPoint = false;
                foreach (char c in value)
                {
                    bool leadingMinus = c == '-' && kept.Length == 0;
                    // char.IsDigit and char.IsLetterOrDigit accept any Unicode digit or letter,
                    // while Unity's validation keeps only ASCII 0-9, A-Z and a-z.
                    bool accepted = characters switch
                    {
                        CharacterSet.Alphanumeric => char.IsLetterOrDigit(c),
                        CharacterSet.Digits => char.IsDigit(c),
                        CharacterSet.Integer => char.IsDigit(c) || leadingMinus,
                        _ => char.IsDigit(c) || leadingMinus || (c == '.' && !hasPoint)
                    };
                    if (accepted)
                    {
                        hasPoint |= c == '.';
                        kept.Append(c);
                    }
                }

                value = kept.ToString();
            }

            return characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
        }
    }
}
