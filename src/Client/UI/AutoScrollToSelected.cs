/*
 * Keeps the selected element of a ScrollRect in view by moving its content whenever a newly
 * selected element lies outside the viewport. Refresh scans the content's direct children and
 * finds a Selectable on each child or its descendants. It attaches a UISelectionProxy to that
 * Selectable and maps it to the child's RectTransform. When a proxy reports selection,
 * HandleSelection takes that child's padded bounds and scrolls just far enough to contain them.
 * The mapping is rebuilt on enable and cleared on disable, and Refresh must be called again after
 * the children change.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(ScrollRect))]
    [DisallowMultipleComponent]
    public class AutoScrollToSelected : MonoBehaviour, IAutoScrollToSelected
    {
        [Tooltip(
            "When scrolling to a Selectable, oftentimes you want some extra padding space around the selected object " +
            "(rather than it being right at the very edge of the viewport). " +
            "This property adjusts that horizontally. " +
            "If a LayoutGroup is used, this value should typically match the left/right padding value.")]
        [SerializeField] [Min(0)] private float horizontalPadding;

        [Tooltip(
            "When scrolling to a Selectable, oftentimes you want some extra padding space around the selected object " +
            "(rather than it being right at the very edge of the viewport). " +
            "This property adjusts that vertically. " +
            "If a LayoutGroup is used, this value should typically match the top/bottom padding value.")]
        [SerializeField] [Min(0)] private float verticalPadding;

        /// <summary>
        /// Taken from the ScrollRect in Awake; Refresh throws if either is unassigned.
        /// </summary>
        private RectTransform _content;
        private RectTransform _viewport;
        private ScrollRect _scrollRect;

        /// <summary>
        /// Created lazily by Clear with capacity equal to the current child count, then reused by
        /// every Refresh.
        /// </summary>
        private Dictionary<Selectable, Entry> _selectableToEntry;

        private void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
            _content = _scrollRect.content;
            _viewport = _scrollRect.viewport;
        }

        private void OnEnable() => Refresh();
        private void OnDisable() => Clear();

        public void Refresh()
        {
            // Unsubscribes the previous proxies first, so repeated Refresh calls do not stack
            // handlers on the same proxy.
            Clear();

            if (_content == null)
                throw new InvalidOperationException("Content transform of the ScrollRect was not assigned.");

            if (_viewport == null)
                throw new InvalidOperationException("Viewport transform of the ScrollRect was not assigned.");

            /*
             * Expectations:
             * - Each child of the `_content` restrict has a chance to build a scroll entry.
             * - Scroll entries represent a selectable or a container of a selectable.
             * - (When no) selectables are registered, it is safe to skip the child.
             *
             */
            foreach (RectTransform containerOrSelectable in _content)
            {
                // Only direct children of the content are scanned; each yields at most one entry.
                var selectable = containerOrSelectable.GetComponent<Selectable>();

                /*
                 * By default, the root of the scroll entry is assumed to be the selectable.
                 * This can be changed (especially for vertical and horizontal layoutGroups).
                 */
                if (selectable == null)
                    selectable = containerOrSelectable.GetComponentInChildren<Selectable>();

                if (selectable == null)
                    continue;

                var proxy = selectable.GetComponent<UISelectionProxy>();
                // The proxy is added on demand and stays on the object after Clear, which only
                // unsubscribes from it.
                if (proxy == null)
                    proxy = selectable.gameObject.AddComponent<UISelectionProxy>();

                proxy.OnSelect += HandleSelection;
                _selectableToEntry[selectable] = new Entry(selectable, containerOrSelectable, proxy);
            }
        }

        private void Clear()
        {
            if (_selectableToEntry == null)
                _selectableToEntry = new Dictionary<Selectable, Entry>(_content.childCount);

            foreach (var entry in _selectableToEntry.Values)
            {
                // A destroyed proxy compares equal to null in Unity, so its unsubscribe is
                // skipped.
                if (entry.Proxy == null) continue;
                entry.Proxy.OnSelect -= HandleSelection;
            }

            _selectableToEntry.Clear();
        }

        private void HandleSelection(UISelectionProxy proxy, BaseEventData eventData)
        {
            var selectable = proxy.gameObject.GetComponent<Selectable>();
            HandleSelection(selectable);
        }

        private void HandleSelection(Selectable selectable)
        {
            bool InvalidSizeVector(Vector2 size) => size.x <= 0 || size.y <= 0;

            // Bounds come from the registered child transform, which may be a container larger
            // than the Selectable itself.
            var selectableTransform = _selectableToEntry[selectable].RootTransform;
            var contentSize = _content.rect.size;
            var viewportSize = _viewport.rect.size;

            // Before layout has run, the rect sizes can be zero, and scrolling is skipped.
            if (InvalidSizeVector(contentSize) || InvalidSizeVector(viewportSize))
                return;

            var padding = new Vector2(horizontalPadding, verticalPadding);

            // Corners are measured in the content's frame from its bottom-left: the anchor
            // fraction of the content size, plus the offset, widened by the padding. For example,
            // with x anchors at 0, offsetMin.x 300, offsetMax.x 500 and padding 10, the span is
            // 290 to 510.
            var structureMin = contentSize * selectableTransform.anchorMin;
            structureMin += selectableTransform.offsetMin;
            structureMin -= padding;

            var structureMax = contentSize * selectableTransform.anchorMax;
            structureMax += selectableTransform.offsetMax;
            structureMax += padding;

            // The viewport's bottom-left in the same frame. With content anchorMin.x 0 and
            // offsetMin.x -200, meaning the content is shifted left, viewportMin.x is 200.
            var viewportMin = -viewportSize * _content.anchorMin - _content.offsetMin;

            var selectionFrustum = new Rect(viewportMin, viewportSize);

            // Scrolls only when a padded corner falls outside the visible window; a fully visible
            // selection leaves the content where it is.
            if (!selectionFrustum.Contains(structureMin) || !selectionFrustum.Contains(structureMax))
            {
                // Clamps the window start into [structureMax - viewportSize, structureMin], the
                // smallest move that contains the span. With a 400-wide viewport at 0 and a span
                // of 290 to 510, the range is 110 to 290, so the start becomes 110 and the window
                // shows 110 to 510.
                Vector2 bestPoint = math.clamp(viewportMin, structureMax - viewportSize, structureMin);
                // Inverts the viewportMin formula, using the pivot to turn the window start into a
                // content position. With pivot and anchor at 0 and bestPoint 110,
                // anchoredPosition.x becomes -110.
                _content.anchoredPosition = contentSize * _content.pivot - bestPoint - viewportSize * _content.anchorMin;
            }
        }

        /// <summary>
        /// RootTransform is the child used for bounds, and Proxy is kept so that Clear can
        /// unsubscribe from it.
        /// </summary>
        private readonly struct Entry
        {
            public readonly Selectable Selectable;
            public readonly RectTransform RootTransform;
            public readonly UISelectionProxy Proxy;

            public Entry(Selectable selectable, RectTransform rootTransform, UISelectionProxy proxy)
            {
                Selectable = selectable;
                RootTransform = rootTransform;
                Proxy = proxy;
            }
        }
    }
}
