// Stand-in for the engine's Dropdown: an option list with a chosen index; Show builds a list of item objects that can be clicked to choose (TextMesh Pro's dropdown shares it).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Shared by the engine's and TextMesh Pro's dropdowns; TLabel is the caption's text component.
    [RequireComponent(typeof(RectTransform))]
    public abstract class DropdownBase<TLabel> : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler where TLabel : Graphic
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

        [SerializeField] private TLabel _captionText;
        [SerializeField] private Image _captionImage;
        [SerializeField] private int _value;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        private DropdownEvent _onValueChanged;

        public DropdownEvent onValueChanged
        {
            get { return _onValueChanged ??= new DropdownEvent(); }
            set { _onValueChanged = value; }
        }

        public TLabel captionText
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
                SetLabel(_captionText, shown != null ? shown.text ?? string.Empty : string.Empty);
            }

            if (_captionImage != null)
            {
                _captionImage.sprite = shown?.image;
                _captionImage.enabled = _captionImage.sprite != null;
            }
        }

        // One entry of the shown list; clicking or submitting it chooses its option.
        public class DropdownItem : MonoBehaviour, IPointerClickHandler, ISubmitHandler, ICancelHandler
        {
            [SerializeField] private TLabel _text;
            [SerializeField] private Image _image;
            internal DropdownBase<TLabel> dropdown;
            internal int index;

            public TLabel text
            {
                get { return _text; }
                set { _text = value; }
            }

            public Image image
            {
                get { return _image; }
                set { _image = value; }
            }
            public RectTransform rectTransform => transform as RectTransform;

            public virtual void OnPointerClick(PointerEventData eventData)
            {
                Choose();
            }

            public virtual void OnSubmit(BaseEventData eventData)
            {
                Choose();
            }

            public virtual void OnCancel(BaseEventData eventData)
            {
                if (dropdown != null)
                {
                    dropdown.Hide();
                }
            }

            private void Choose()
            {
                if (dropdown != null)
                {
                    dropdown.value = index;
                    dropdown.Hide();
                }
            }
        }

        private GameObject _list;
        // Optional list prototype; its first DropdownItem (if any) is the item prototype.
        public RectTransform template { get; set; }

        // Builds the list under this object: one item per option, made through CreateItem.
        public virtual void Show()
        {
            if (!IsActive() || !IsInteractable() || _list != null)
            {
                return;
            }

            // With no template this stub still builds a bare list and item, while Unity requires a
            // valid template and otherwise logs an error and shows nothing. This stub also puts
            // the list straight under this object with no blocker behind it, while Unity adds a
            // blocker under the root canvas so that a click outside closes the list.
            _list = CreateDropdownList(template != null ? template.gameObject : null);
            _list.transform.SetParent(transform, false);
            _list.SetActive(true);

            DropdownItem prototype = _list.GetComponentInChildren<DropdownItem>(true);
            if (prototype == null)
            {
                var prototypeObject = new GameObject("Item");
                prototypeObject.transform.SetParent(_list.transform, false);
                prototype = prototypeObject.AddComponent<DropdownItem>();
            }

            prototype.gameObject.SetActive(false);
            for (int i = 0; i < options.Count; i++)
            {
                DropdownItem item = CreateItem(prototype);
                item.transform.SetParent(prototype.transform.parent, false);
                item.name = "Item " + i + ": " + options[i].text;
                item.dropdown = this;
                item.index = i;
                if (item.text != null)
                {
                    SetLabel(item.text, options[i].text ?? string.Empty);
                }

                if (item.image != null)
                {
                    item.image.sprite = options[i].image;
                }

                item.gameObject.SetActive(true);
            }
        }

        public virtual void Hide()
        {
            if (_list == null)
            {
                return;
            }

            // The list is destroyed at once here, while Unity fades it out and destroys it after a
            // short delay.
            GameObject list = _list;
            _list = null;
            DestroyDropdownList(list);
            if (IsActive())
            {
                Select();
            }
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            return template != null ? Instantiate(template) : new GameObject("Dropdown List");
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }

        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            return Instantiate(itemTemplate);
        }

        public virtual bool IsExpanded => _list != null;

        protected abstract void SetLabel(TLabel label, string value);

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
            Hide();
            base.OnDisable();
        }

        private void Set(int input, bool sendCallback)
        {
            // With no options this stub sets the value to 0, and it raises onValueChanged if the
            // value was not 0. Unity, while playing, leaves the value as it is and sends no
            // callback.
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

    public class Dropdown : DropdownBase<Text>
    {
        protected override void SetLabel(Text label, string value)
        {
            label.text = value;
        }
    }
}
