/*
 * Drives one row of a details list made of an optional icon, a label, an optional value text and a
 * background whose height caps the icon width. Each property setter writes to its serialized
 * component and then calls Setup. Setup recomputes visibility and widths after every single
 * change, so the properties can be set in any order. The getters read the components directly
 * rather than cached values.
 */
#region

using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SongsOfConquest.Common.Details {
    public class DetailsEntry : UITransform, IDetailsEntry {
        /// <summary>
        /// -1 means no icon size was requested. Setup leaves the icon's LayoutElement width alone
        /// until IconSize is set to zero or more.
        /// </summary>
        private int _wantedIconSize = -1;

        #region inspector variables

        [SerializeField] private Image _background;
        [SerializeField] private Image _icon;
        [SerializeField] private UITextMesh _text;
        [SerializeField] private UITextMesh _valueText;

        #endregion

        public Sprite Icon {
            get => _icon.sprite;
            set {
                _icon.sprite = value;
                Setup();
            }
        }

        public int IconSize {
            // Returns the icon's current rect width, which can differ from the last value
            // assigned, because the setter only stores a wish that Setup caps.
            get => (int)_icon.rectTransform.sizeDelta.x;
            set {
                _wantedIconSize = value;
                Setup();
            }
        }

        public string Text {
            get => _text.text;
            set {
                _text.text = value;
                Setup();
            }
        }

        public string ValueText {
            get => _valueText.text;
            set {
                _valueText.text = value;
                Setup();
            }
        }

        public bool Background {
            get => _background.enabled;
            set {
                _background.enabled = value;
                Setup();
            }
        }

        public int Height {
            get => (int)_background.rectTransform.sizeDelta.y;
            set {
                _background.rectTransform.sizeDelta = new Vector2(_background.rectTransform.sizeDelta.x, value);
                Setup();
            }
        }

        public Color BackgroundColor {
            get => _background.color;
            set {
                _background.color = value;
                Setup();
            }
        }

        /// <summary>
        /// Hides the icon when it has no sprite and hides the value text when it is null or empty,
        /// then sizes whichever of them stays active.
        /// </summary>
        private void Setup() {
            _icon.gameObject.SetActive(_icon.sprite != null);
            _valueText.gameObject.SetActive(!string.IsNullOrEmpty(_valueText.text));

            // The requested size is capped at the background height: asking for 40 in a row 32
            // high gives a minWidth of 32. Height's setter also calls Setup, so changing the
            // height applies the cap again.
            if (_icon.gameObject.activeSelf && _wantedIconSize >= 0)
                _icon.GetComponent<LayoutElement>().minWidth = Mathf.Min(_wantedIconSize, (int)_background.rectTransform.sizeDelta.y);

            // minWidth is reset to 0 and the layout is rebuilt at once so the value text takes its
            // natural width for the new text. That width is then pinned as minWidth, which lets
            // the text shrink as well as grow.
            if (_valueText.gameObject.activeSelf) {
                var layoutElement = _valueText.GetComponent<LayoutElement>();
                layoutElement.minWidth = 0;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_background.rectTransform);
                layoutElement.minWidth = _valueText.rectTransform.sizeDelta.x;
            }
        }
    }
}
