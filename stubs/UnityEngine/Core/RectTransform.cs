// Stand-in for the engine's RectTransform: anchors, pivot and size of a UI element, laid out inside its parent's rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        private Vector2 anchoredPositionValue = Vector2.zero;
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get => anchoredPositionValue;
            set => anchoredPositionValue = value;
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, localPositionValue.z);
            set
            {
                anchoredPositionValue = new Vector2(value.x, value.y);
                localPositionValue = new Vector3(localPositionValue.x, localPositionValue.y, value.z);
            }
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => sizeDeltaValue = value;
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => pivotValue = value;
        }

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => anchorMinValue = value;
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => anchorMaxValue = value;
        }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPositionValue.x - sizeDeltaValue.x * pivotValue.x, anchoredPositionValue.y - sizeDeltaValue.y * pivotValue.y);
            set
            {
                Vector2 current = offsetMin;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDeltaValue = new Vector2(sizeDeltaValue.x - dx, sizeDeltaValue.y - dy);
                anchoredPositionValue = new Vector2(anchoredPositionValue.x + dx * (1f - pivotValue.x), anchoredPositionValue.y + dy * (1f - pivotValue.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPositionValue.x + sizeDeltaValue.x * (1f - pivotValue.x), anchoredPositionValue.y + sizeDeltaValue.y * (1f - pivotValue.y));
            set
            {
                Vector2 current = offsetMax;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDeltaValue = new Vector2(sizeDeltaValue.x + dx, sizeDeltaValue.y + dy);
                anchoredPositionValue = new Vector2(anchoredPositionValue.x + dx * pivotValue.x, anchoredPositionValue.y + dy * pivotValue.y);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        // Size follows the parent's rect along stretched anchors, plus sizeDelta.
        private Vector2 Size
        {
            get
            {
                Vector2 parentSize = ParentRect.size;
                return new Vector2(sizeDeltaValue.x + parentSize.x * (anchorMaxValue.x - anchorMinValue.x),
                    sizeDeltaValue.y + parentSize.y * (anchorMaxValue.y - anchorMinValue.y));
            }
        }

        private Rect ParentRect => parentTransform is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

        // The pivot sits at anchoredPosition from the anchor point interpolated by the pivot.
        private Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                float fx = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
                float fy = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
                return new Vector2(parentRect.x + parentRect.width * fx, parentRect.y + parentRect.height * fy);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference;
            return new Vector3(reference.x + anchoredPositionValue.x, reference.y + anchoredPositionValue.y, localPositionValue.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference;
            anchoredPositionValue = new Vector2(value.x - reference.x, value.y - reference.y);
            localPositionValue = new Vector3(0f, 0f, value.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentRect.size;
            if (axis == Axis.Horizontal)
            {
                sizeDeltaValue = new Vector2(size - parentSize.x * (anchorMaxValue.x - anchorMinValue.x), sizeDeltaValue.y);
            }
            else
            {
                sizeDeltaValue = new Vector2(sizeDeltaValue.x, size - parentSize.y * (anchorMaxValue.y - anchorMinValue.y));
            }
        }

        /// <summary>
        /// A null array or one shorter than four elements throws here. Unity instead logs an error
        /// and returns without filling it. GetWorldCorners goes through this method, so it behaves
        /// the same way.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect local = rect;
            fourCornersArray[0] = new Vector3(local.x, local.y, 0f);
            fourCornersArray[1] = new Vector3(local.x, local.y + local.height, 0f);
            fourCornersArray[2] = new Vector3(local.x + local.width, local.y + local.height, 0f);
            fourCornersArray[3] = new Vector3(local.x + local.width, local.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        // Layout is computed on read, so there is nothing cached to refresh.
        public void ForceUpdateRectTransforms()
        {
        }
    }
}
