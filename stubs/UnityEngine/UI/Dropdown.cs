// Stand-in for the engine's Dropdown: an option list with a chosen index; Show builds a list of item objects that can be clicked to choose.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        // One entry of the shown list; clicking or submitting it chooses its option.
        public class DropdownItem : MonoBehaviour, IPointerClickHandler, ISubmitHandler, ICancelHandler
        {
            [SerializeField] private Text _text;
            [SerializeField] private Image _image;
            internal Dropdown dropdown;
            internal int index;

            public Text text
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
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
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

        [SerializeField] private Text _captionText;
        [SerializeField] private Image _captionImage;
        [SerializeField] private int _value;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        private GameObject _list;
        private DropdownEvent _onValueChanged;

        public DropdownEvent onValueChanged
        {
            get { return _onValueChanged ??= new DropdownEvent(); }
            set { _onValueChanged = value; }
        }

        // Optional list prototype; its first DropdownItem (if any) is the item prototype.
        public RectTransform template { get; set; }

        public Text captionText
        {
            get { return _captionText; }
            set { _captionText = value; }
        }

        public Image captionImage
        {
            get { return _captionImage; }
            set { _captionImage = value; }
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

        public bool IsExpanded => _list != null;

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
            if (captionText != null)
            {
                captionText.text = shown != null ? shown.text ?? string.Empty : string.Empty;
            }

            if (captionImage != null)
            {
                captionImage.sprite = shown?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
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

        // Builds the list under this object: one item per option, made through CreateItem.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || _list != null)
            {
                return;
            }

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
            for (int i = 0; i < _options.Count; i++)
            {
                DropdownItem item = CreateItem(prototype);
                item.transform.SetParent(prototype.transform.parent, false);
                item.name = "Item " + i + ": " + _options[i].text;
                item.dropdown = this;
                item.index = i;
                if (item.text != null)
                {
                    item.text.text = _options[i].text ?? string.Empty;
                }

                if (item.image != null)
                {
                    item.image.sprite = _options[i].image;
                }

                item.gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (_list == null)
            {
                return;
            }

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

        protected override void OnDisable()
        {
            if (_list != null)
            {
                GameObject list = _list;
                _list = null;
                DestroyDropdownList(list);
            }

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
