/*
 * Serves as the base class for the game's rect-based widgets, adding the IUITransform members on
 * top of UnityTransform and passing most of the rect work to UITransformOperations. Size here is
 * the rect's size from GetSize, hiding the base member. Pointer clicks and drags are reported as
 * positions relative to the rect through ToLocalPercent. Update polls the mouse each frame to
 * report presses that land outside the rect. A static Hovered field, shared by all widgets, tracks
 * the last one entered.
 */
using System;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// The base user interface element; as an ITransform its Size is the local scale and its
    /// Parent any ITransform. Clicks and drags on it are reported with the pointer
    /// position as a fraction of the rect; a mouse press outside the rect raises the Outside
    /// events while anyone listens to them.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UITransform : UnityTransform, IUITransform, IPointerClickHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Action<Vector2> OnClickedInside { get; set; }
        public Action<Vector2> OnRightClickedInside { get; set; }
        public Action<Vector2> OnDraggedInside { get; set; }
        public Action OnDraggedOutside { get; set; }
        public Action OnRightDraggedOutside { get; set; }

        /// <summary>
        /// Starts as an empty description, not null; SetTooltip with empty text sets it to null
        /// instead.
        /// </summary>
        public TooltipDescription Tooltip { get; set; } = new TooltipDescription(string.Empty);
        public IDetails Details { get; private set; }
        public IntegratedTooltip? IntegrateTooltip { get; set; }

        public string Name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public new IUITransform Parent
        {
            get => UITransformOperations.GetParent(this);
            set => UITransformOperations.SetParent(this, value);
        }

        public void SetRight(float right)
        {
            // The cast holds because the component requires a RectTransform. offsetMax is negated,
            // so a right of 10 puts the right edge 10 units inside the anchor.
            RectTransform rect = (RectTransform)transform;
            rect.offsetMax = new Vector2(-right, rect.offsetMax.y);
        }

        public Vector2 AnchoredPosition
        {
            get => ((RectTransform)transform).anchoredPosition;
            set => ((RectTransform)transform).anchoredPosition = value;
        }

        public new Vector2 Size
        {
            get => UITransformOperations.GetSize(this);
            set => UITransformOperations.SetSize(this, value);
        }

        public Vector2 SizeDelta
        {
            get => ((RectTransform)transform).sizeDelta;
            set => ((RectTransform)transform).sizeDelta = value;
        }

        public Vector3 Scale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        public float Alpha
        {
            get => UITransformOperations.GetAlpha(this);
            set => UITransformOperations.SetAlpha(this, value);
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

        public void SetTooltip(string text)
        {
            // An empty or null text clears the tooltip.
            Tooltip = string.IsNullOrEmpty(text) ? null : new TooltipDescription(text);
        }

        public void SetTooltip(string title, string description)
        {
            // The tooltip is cleared only when both title and description are empty.
            Tooltip = string.IsNullOrEmpty(title) && string.IsNullOrEmpty(description) ? null : new TooltipDescription(title, description);
        }

        public void SetDetails(IDetails details)
        {
            Details = details;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Only the right button goes to the right-click handler; left and middle clicks both
            // go to OnClickedInside.
            var handler = eventData.button == PointerEventData.InputButton.Right ? OnRightClickedInside : OnClickedInside;
            handler?.Invoke(UITransformOperations.ToLocalPercent(this, eventData.position));
        }

        // The widget under the pointer, whose details (or else its tooltip) the tooltip manager draws.
        public static UITransform Hovered { get; private set; }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            Hovered = this;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            // Clears only if no other widget was entered in the meantime.
            if (Hovered == this)
            {
                Hovered = null;
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            OnDraggedInside?.Invoke(UITransformOperations.ToLocalPercent(this, eventData.position));
        }

        protected virtual void Update()
        {
            // Fires on the frame the left button goes down outside the rect, whether or not a drag
            // follows, and only while a listener is set, so a widget without listeners does no
            // test.
            if (OnDraggedOutside != null && UnityEngine.Input.GetMouseButtonDown(0) && !ContainsScreenPoint(UnityEngine.Input.mousePosition))
            {
                OnDraggedOutside();
            }
            // Works the same way for the right button.
            if (OnRightDraggedOutside != null && UnityEngine.Input.GetMouseButtonDown(1) && !ContainsScreenPoint(UnityEngine.Input.mousePosition))
            {
                OnRightDraggedOutside();
            }
        }

        private bool ContainsScreenPoint(Vector2 screenPoint)
        {
            // No camera is passed, so the rect is tested as if it sat on a screen-space overlay
            // canvas.
            return RectTransformUtility.RectangleContainsScreenPoint((RectTransform)transform, screenPoint);
        }
    }
}
