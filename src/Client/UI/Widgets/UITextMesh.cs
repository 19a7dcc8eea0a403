/*
 * Makes a TextMesh Pro label usable as a full user interface element, through the same
 * IUITransform surface as UITransform, by passing size, parent, alpha and colour work to
 * UITransformOperations. Font and colour are looked up in the FontManifest whenever FontType or
 * FontColor is set, not cached. WriteText reveals the text over several frames through a coroutine
 * that only raises maxVisibleCharacters, and AbortWriteText or a new WriteText ends it. Pointer
 * events record the hovered label in a static shared by all instances, and a click is resolved
 * both as a link click and as a plain click position.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Details;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A text mesh that is also a user interface element. FontType and FontColor look the font and
    /// colour up in the current FontManifest. WriteText types the text out character by character.
    /// </summary>
    public class UITextMesh : TextMeshProUGUI, IUITextMesh, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private const float DefaultCharactersPerSecond = 60f;
        /// <summary>
        /// Captures the value of a link tag, with or without quotes, so that the nth match lines up
        /// with the nth link TextMesh Pro reports.
        /// </summary>
        private static readonly Regex LinkPattern = new Regex("<link=\"?([^\">]*)\"?>");

        [SerializeField] private FontType _fontType;
        [SerializeField] private FontColor _fontColor;

        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Left;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Middle;
        private Coroutine _writeRoutine;

        public Action<Vector2> OnClickedInside { get; set; }
        public Action<string> OnLinkClicked { get; set; }

        public TooltipDescription Tooltip { get; set; }
        public IDetails Details { get; private set; }

        public string Text
        {
            get => text;
            set => text = value;
        }

        public FontType FontType
        {
            get => _fontType;
            set
            {
                _fontType = value;
                // The manifest is loaded on every set. The font is only replaced when the entry
                // holds a TMP_FontAsset, and the size only when it is positive, so other entries
                // keep the current font or size.
                var entry = FontManifest.Load().GetFont(value);
                if (entry.Font is TMP_FontAsset asset)
                {
                    font = asset;
                }
                if (entry.Size > 0f)
                {
                    fontSize = entry.Size;
                }
            }
        }

        public FontColor FontColor
        {
            get => _fontColor;
            set
            {
                _fontColor = value;
                color = FontManifest.Load().GetColor(value);
            }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set
            {
                _horizontalAlignment = value;
                // Any value other than Left or Right is mapped to centred.
                horizontalAlignment = value == HorizontalAlignment.Left ? HorizontalAlignmentOptions.Left
                    : value == HorizontalAlignment.Right ? HorizontalAlignmentOptions.Right
                    : HorizontalAlignmentOptions.Center;
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                _verticalAlignment = value;
                verticalAlignment = VerticalAlignmentOptions.Middle;
            }
        }

        public bool Autosize
        {
            get => enableAutoSizing;
            set => enableAutoSizing = value;
        }

        public bool RaycastTarget
        {
            get => raycastTarget;
            set => raycastTarget = value;
        }

        /// <summary>
        /// The space the text needs inside the rect's width, centred on the rect, in local
        /// space.
        /// </summary>
        public Bounds TextBounds
        {
            get
            {
                var rect = rectTransform.rect;
                // Passing the rect width and a height of 0 returns the preferred size of the text
                // wrapped to that width.
                return new Bounds(rect.center, GetPreferredValues(text, rect.width, 0f));
            }
        }

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public string Name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public IUITransform Parent
        {
            get => UITransformOperations.GetParent(this);
            set => UITransformOperations.SetParent(this, value);
        }

        public Transform MonoTransform => transform;

        public Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 LocalPosition
        {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        public void SetRight(float right)
        {
            rectTransform.offsetMax = new Vector2(-right, rectTransform.offsetMax.y);
        }

        public Vector2 AnchoredPosition
        {
            get => rectTransform.anchoredPosition;
            set => rectTransform.anchoredPosition = value;
        }

        public Vector2 Size
        {
            get => UITransformOperations.GetSize(this);
            set => UITransformOperations.SetSize(this, value);
        }

        public Vector2 SizeDelta
        {
            get => rectTransform.sizeDelta;
            set => rectTransform.sizeDelta = value;
        }

        public Vector3 Scale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        public float Alpha
        {
            get => alpha;
            set => alpha = value;
        }

        public int ChildCount => transform.childCount;

        public void MakeFirstSibling()
        {
            transform.SetAsFirstSibling();
        }

        public void MakeLastSibling()
        {
            transform.SetAsLastSibling();
        }

        public void DestroyAllChildren(bool onlyDestroyActive = false)
        {
            UITransformOperations.DestroyAllChildren(this, onlyDestroyActive);
        }

        public void RebuildLayout()
        {
            UITransformOperations.RebuildLayout(this);
        }

        public void Recolor(ColorCollection colors, bool includeChildren = true)
        {
            UITransformOperations.Recolor(this, colors, includeChildren);
        }

        public void SetTeamColorIndex(int teamColorIndex)
        {
            UITransformOperations.SetTeamColorIndex(this, teamColorIndex);
        }

        void IUITextMesh.ForceMeshUpdate()
        {
            ForceMeshUpdate();
        }

        public void SetTooltip(string text)
        {
            // An empty or null text clears the tooltip instead of storing an empty one.
            Tooltip = string.IsNullOrEmpty(text) ? null : new TooltipDescription(text);
        }

        public void SetTooltip(string title, string description)
        {
            // The tooltip is cleared only when both parts are empty; one non-empty part is enough
            // to keep it.
            Tooltip = string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description) ? null : new TooltipDescription(title, description);
        }

        public void SetDetails(IDetails details)
        {
            Details = details;
        }

        // The text under the pointer, whose details (or else its tooltip) the tooltip manager draws.
        public static UITextMesh Hovered { get; private set; }

        /// <summary>
        /// Entering another label before leaving this one simply replaces the shared value.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            Hovered = this;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // The check keeps a late exit from this label from clearing a label that has since
            // been entered.
            if (Hovered == this)
            {
                Hovered = null;
            }
        }

        /// <summary>
        /// Shows the text and reveals it at the given speed; a new call or AbortWriteText stops
        /// the previous one.
        /// </summary>
        public void WriteText(string value, float charactersPerSecond = DefaultCharactersPerSecond)
        {
            // Stopping first means only one reveal coroutine runs at a time and _writeRoutine
            // always refers to it.
            AbortWriteText();
            text = value;
            maxVisibleCharacters = 0;
            if (isActiveAndEnabled)
            {
                // value must not be null, because its Length bounds the reveal.
                _writeRoutine = StartCoroutine(Write(value.Length, charactersPerSecond));
            }
            else
            {
                // Coroutines cannot start on an inactive object, so the text is shown in full at
                // once.
                maxVisibleCharacters = int.MaxValue;
            }
        }

        public void AbortWriteText()
        {
            if (_writeRoutine != null)
            {
                StopCoroutine(_writeRoutine);
                _writeRoutine = null;
            }
            // Also runs when nothing is being written, so calling this always leaves the whole
            // text visible.
            maxVisibleCharacters = int.MaxValue;
        }

        private IEnumerator Write(int length, float charactersPerSecond)
        {
            float visible = 0f;
            while (visible < length)
            {
                // The count grows with frame time, not frame count. At 60 characters a second and
                // 60 frames a second about one character appears each frame, so 120 characters
                // take about two seconds.
                visible += Time.deltaTime * charactersPerSecond;
                maxVisibleCharacters = Mathf.FloorToInt(visible);
                yield return null;
            }
            // Lifts the limit completely so that no character stays hidden once the loop ends.
            maxVisibleCharacters = int.MaxValue;
            _writeRoutine = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnLinkClicked != null)
            {
                // Returns the index of the link under the pointer, or -1 when there is none, and
                // that index selects the matching regex match. For example, for the text
                // <link="a">x</link> <link=b>y</link>, a click on y gives index 1 and reports "b".
                int link = TMP_TextUtilities.FindIntersectingLink(this, eventData.position, null);
                var links = LinkPattern.Matches(text);
                if (link >= 0 && link < links.Count)
                {
                    OnLinkClicked(links[link].Groups[1].Value);
                }
            }
            // Runs even after a link was reported, so a link click raises both callbacks.
            OnClickedInside?.Invoke(UITransformOperations.ToLocalPercent(this, eventData.position));
        }
    }
}
