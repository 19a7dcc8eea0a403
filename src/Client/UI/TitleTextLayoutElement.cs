/*
 * Layout element that reports zero width and a height for title text from the font's line height
 * and wrapped line count, capped at Lines. Each layout pass stretches the rect to unbounded height
 * and forces a mesh update before computing the height. It marks layout for rebuild on enable,
 * disable, parent changes and animation changes. Priority 999 outranks layout elements with lower
 * priority.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(UITextMesh))]
    [ExecuteAlways]
    public class TitleTextLayoutElement : UIBehaviour, ILayoutElement
    {
        public float Offset;
        public float MinLineHeight;
        public int Lines = 1;
        
        private float _calculatedMinHeight;
        private RectTransform _rectTransform;
        private UITextMesh _textMesh;

        protected TitleTextLayoutElement()
        {
        }
        
        private RectTransform GetRectTransform()
        {
            if (ReferenceEquals(_rectTransform, null))
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            return _rectTransform;
        }

        private UITextMesh GetTextMesh()
        {
            if (ReferenceEquals(_textMesh, null))
            {
                _textMesh = GetComponent<UITextMesh>();
            }

            return _textMesh;
        }

        private void Recalculate()
        {
            var text = GetTextMesh();
            var rect = GetRectTransform();
            // An unbounded height lets the text wrap by width alone, so the line count is not cut
            // by vertical space; this height is not restored here.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, float.MaxValue);
            text.ForceMeshUpdate();
            // Ascent plus the absolute descent, e.g. ascent 30 and descent -8 give 38.
            var lineHeight = text.font.faceInfo.ascentLine + Mathf.Abs(text.font.faceInfo.descentLine);
            var lineCount = Mathf.Min(text.textInfo.lineCount, Lines);
            _calculatedMinHeight = Mathf.Max(MinLineHeight, lineHeight * lineCount) + Offset;
        }
        
        public void CalculateLayoutInputHorizontal()
        {
            Recalculate();
        }

        public void CalculateLayoutInputVertical()
        {
            Recalculate();
        }
        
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
            if (!IsActive())
            {
                return;
            }

            LayoutRebuilder.MarkLayoutForRebuild(GetRectTransform());
        }

        public float minWidth => 0;
        public float preferredWidth => 0;
        public float flexibleWidth => 0;
        /// <summary>
        /// Min, preferred and flexible height all return the same value.
        /// </summary>
        public float minHeight => _calculatedMinHeight;
        public float preferredHeight => _calculatedMinHeight;
        public float flexibleHeight => _calculatedMinHeight;
        public int layoutPriority => 999;
    }
}
