/*
 * A pooled on-screen label that stores an id and a world transform to follow, shows colored text,
 * and is placed by anchored coordinates supplied from outside. Set fills it and rebuilds its
 * layout immediately. Reset returns it to empty text, white color and id -1.
 */
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client
{
    public class NameView : MonoBehaviour, INameView
    {
        [SerializeField] private UITextMesh _text;

        public int id { get; private set; }

        public Transform parent { get; private set; }

        private RectTransform _rectTransform;

        private RectTransform GetRectTransform()
        {
            // Looks up the RectTransform on first use and reuses it afterwards.
            if (_rectTransform != null) return _rectTransform;

            _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        }

        public bool Active
        {
            get => gameObject.activeSelf;
            set
            {
                // Unity's overloaded equality makes this true once the object is destroyed, so
                // setting Active then is ignored instead of touching a dead object.
                if (this == null) return;
                gameObject.SetActive(value);
            }
        }

        public void Set(int id, Transform parentTransform, string text, Color color)
        {
            this.id = id;
            parent = parentTransform;
            _text.text = text;
            _text.color = color;
            // Rebuilding now applies size changes from the new text before the label is next
            // positioned.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetRectTransform());
        }

        public void Reset()
        {
            id = -1;
            parent = null;
            _text.text = string.Empty;
            _text.color = Color.white;
        }

        public void SetPosition(Vector2 newAnchoredPosition)
        {
            GetRectTransform().anchoredPosition = newAnchoredPosition;
        }
    }
}
