// Stand-in for TextMesh Pro's dropdown: an option list with a chosen index shown in its caption; Show and Hide only open and close it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [RequireComponent(typeof(RectTransform))]
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;
            [SerializeField] private Sprite _image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                _text = text;
            }

            public OptionData(Sprite image)
            {
                _image = image;
            }

            public OptionData(string text, Sprite image)
            {
                _text = text;
                _image = image;
            }

            public string text
            {
                get { return _text; }
                set { _text = value; }
            }

            public Sprite image
            {
                get { return _image; }
                set { _image = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private Image _captionImage;
        [SerializeField] private int _value;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        private DropdownEvent _onValueChanged;

        public DropdownEvent onValueChanged
        {
            get { return _onValueChanged ??= new DropdownEvent(); }
            set { _onValueChanged = value; }
        }

        public TMP_Text captionText
        {
            get { return _captionText; }
            set
            {
                _captionText = value;
                RefreshShownValue();
            }
        }

        public Image captionImage
        {
            get { return _captionImage; }
            set
            {
                _captionImage = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get { return _options; }
            set
            {
                _options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value
        {
            get { return _value; }
            set { Set(value, true); }
        }

        public bool IsExpanded { get; private set; }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                _options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite option in options)
            {
                _options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            OptionData shown = _value >= 0 && _value < _options.Count ? _options[_value] : null;
            if (_captionText != null)
            {
                _captionText.text = shown != null ? shown.text ?? string.Empty : string.Empty;
            }

            if (_captionImage != null)
            {
                _captionImage.sprite = shown?.image;
                _captionImage.enabled = _captionImage.sprite != null;
            }
        }

        public void Show()
        {
            if (IsActive() && IsInteractable())
            {
                IsExpanded = true;
            }
        }

        public void Hide()
        {
            IsExpanded = false;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            Hide();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            IsExpanded = false;
            base.OnDisable();
        }

        private void Set(int input, bool sendCallback)
        {
            int clamped = _options.Count > 0 ? Mathf.Clamp(input, 0, _options.Count - 1) : 0;
            if (_value == clamped)
            {
                return;
            }

            _value = clamped;
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
