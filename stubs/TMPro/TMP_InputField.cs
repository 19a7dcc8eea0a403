// Stand-in for TextMesh Pro's input field: holds validated text and focus, raising its value, edit, submit and selection events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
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

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TMP_Text _textComponent;
        [SerializeField] private Graphic _placeholder;
        [SerializeField] private string _text = string.Empty;
        [SerializeField] private ContentType _contentType;
        [SerializeField] private LineType _lineType;
        [SerializeField] private int _characterLimit;
        private OnChangeEvent _onValueChanged;
        private SubmitEvent _onEndEdit;
        private SubmitEvent _onSubmit;
        private SelectionEvent _onSelect;
        private SelectionEvent _onDeselect;

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged ??= new OnChangeEvent(); }
            set { _onValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return _onEndEdit ??= new SubmitEvent(); }
            set { _onEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return _onSubmit ??= new SubmitEvent(); }
            set { _onSubmit = value; }
        }

        public SelectionEvent onSelect
        {
            get { return _onSelect ??= new SelectionEvent(); }
            set { _onSelect = value; }
        }

        public SelectionEvent onDeselect
        {
            get { return _onDeselect ??= new SelectionEvent(); }
            set { _onDeselect = value; }
        }

        public TMP_Text textComponent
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

        public LineType lineType
        {
            get { return _lineType; }
            set { _lineType = value; }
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
            if (_textComponent == null || !IsActive() || !IsInteractable())
            {
                return;
            }

            isFocused = true;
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
            onSelect.Invoke(_text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            onDeselect.Invoke(_text);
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

            if (!isFocused)
            {
                ActivateInputField();
                return;
            }

            onSubmit.Invoke(_text);
            DeactivateInputField();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            isFocused = false;
            base.OnDisable();
        }

        private void SetText(string input, bool sendCallback)
        {
            string value = InputFiltering.Apply(input, _lineType == LineType.SingleLine, CharacterSetOf(_contentType), _characterLimit);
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
            return type switch
            {
                ContentType.IntegerNumber => InputFiltering.CharacterSet.Integer,
                ContentType.DecimalNumber => InputFiltering.CharacterSet.Decimal,
                ContentType.Alphanumeric => InputFiltering.CharacterSet.Alphanumeric,
                ContentType.Pin => InputFiltering.CharacterSet.Digits,
                _ => InputFiltering.CharacterSet.Any
            };
        }

        // Password and pin fields show one asterisk per character.
        private void UpdateLabel()
        {
            if (_textComponent != null)
            {
                bool masked = _contentType == ContentType.Password || _contentType == ContentType.Pin;
                _textComponent.text = masked ? new string('*', _text.Length) : _text;
            }

            if (_placeholder != null)
            {
                _placeholder.enabled = string.IsNullOrEmpty(_text);
            }
        }
    }
}
