/*
 * Reports a layout height derived from this object's own width, so a parent layout group gives the
 * element a fixed shape. Whenever the layout system asks for input, Recalculate sets the height to
 * the current width divided by AspectRatio; it adds nothing to width. The lifecycle and
 * parent-change hooks all go through SetDirty, which queues a layout rebuild so the height is
 * fetched again.
 */
#nullable enable
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class AspectLayoutElement : UIBehaviour, ILayoutElement
    {
        /// <summary>
        /// Width divided by height; zero makes the reported height infinite or NaN.
        /// </summary>
        public float AspectRatio = 1.0f;

        private float _calculatedPreferredWidth;
        private RectTransform? _rectTransform;

        protected AspectLayoutElement()
        {
        }

        private RectTransform GetRectTransform()
        {
            // Cached on first use because layout callbacks and SetDirty call this often.
            if (_rectTransform == null) _rectTransform = GetComponent<RectTransform>();
            return _rectTransform;
        }

        private void Recalculate()
        {
            // sizeDelta.x equals the width only when both horizontal anchors coincide; e.g. 200
            // wide with AspectRatio 2 gives a height of 100.
            _calculatedPreferredWidth = GetRectTransform().sizeDelta.x / AspectRatio;
        }

        public void CalculateLayoutInputHorizontal()
        {
            Recalculate();
        }

        public void CalculateLayoutInputVertical()
        {
            Recalculate();
        }

        public float minWidth => 0;
        public float preferredWidth => 0;
        public float flexibleWidth => 0;
        /// <summary>
        /// Minimum and preferred height are both the computed value, so a layout group won't shrink
        /// the element below it.
        /// </summary>
        public float minHeight => _calculatedPreferredWidth;
        public float preferredHeight => _calculatedPreferredWidth;
        public float flexibleHeight => 0;
        public int layoutPriority => 0;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }

        protected override void OnTransformParentChanged()
        {
            SetDirty();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            SetDirty();
        }

        protected override void OnBeforeTransformParentChanged()
        {
            SetDirty();
        }

        private void SetDirty()
        {
            // Inactive objects are skipped because they take no part in layout.
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(GetRectTransform());
        }
    }
}
