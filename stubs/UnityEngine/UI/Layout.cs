// Stand-in for the engine's layout components: they hold their settings; rects keep the sizes they are given, and a vertical group stands its children in a column.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }

        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public static class LayoutRebuilder
    {
        // No layout pass exists, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        /// <summary>
        /// Does nothing here; Unity's MarkLayoutForRebuild queues the rect's layout root to be
        /// rebuilt in the next canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    // Negative sizes mean "not set", as in the engine.
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] private bool _ignoreLayout;
        [SerializeField] private float _minWidth = -1f;
        [SerializeField] private float _minHeight = -1f;
        [SerializeField] private float _preferredWidth = -1f;
        [SerializeField] private float _preferredHeight = -1f;
        [SerializeField] private float _flexibleWidth = -1f;
        [SerializeField] private float _flexibleHeight = -1f;
        [SerializeField] private int _layoutPriority = 1;

        /// <summary>
        /// Setters here only store the value; Unity's LayoutElement also marks the layout for
        /// rebuild when a value changes.
        /// </summary>
        public virtual bool ignoreLayout
        {
            get { return _ignoreLayout; }
            set { _ignoreLayout = value; }
        }

        public virtual float minWidth
        {
            get { return _minWidth; }
            set { _minWidth = value; }
        }

        public virtual float minHeight
        {
            get { return _minHeight; }
            set { _minHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return _preferredWidth; }
            set { _preferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return _preferredHeight; }
            set { _preferredHeight = value; }
        }

        public virtual float flexibleWidth
        {
            get { return _flexibleWidth; }
            set { _flexibleWidth = value; }
        }

        public virtual float flexibleHeight
        {
            get { return _flexibleHeight; }
            set { _flexibleHeight = value; }
        }

        public virtual int layoutPriority
        {
            get { return _layoutPriority; }
            set { _layoutPriority = value; }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset _padding = new RectOffset();
        [SerializeField] private TextAnchor _childAlignment = TextAnchor.UpperLeft;

        // The group's own RectOffset is handed out, so changing its fields changes the group.
        public RectOffset padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return _childAlignment; }
            set { _childAlignment = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float _spacing;
        [SerializeField] private bool _childForceExpandWidth = true;
        [SerializeField] private bool _childForceExpandHeight = true;
        [SerializeField] private bool _childControlWidth = true;
        [SerializeField] private bool _childControlHeight = true;

        public float spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        public bool childForceExpandWidth
        {
            get { return _childForceExpandWidth; }
            set { _childForceExpandWidth = value; }
        }

        public bool childForceExpandHeight
        {
            get { return _childForceExpandHeight; }
            set { _childForceExpandHeight = value; }
        }

        public bool childControlWidth
        {
            get { return _childControlWidth; }
            set { _childControlWidth = value; }
        }

        public bool childControlHeight
        {
            get { return _childControlHeight; }
            set { _childControlHeight = value; }
        }
    }

    /// <summary>
    /// Children are not arranged here; Unity's HorizontalLayoutGroup places and sizes them in a
    /// row.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    // Stands its active children in a column, in sibling order from the top, each below the one before by its height and the spacing (their x kept).
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        private void LateUpdate()
        {
            float top = -padding.top;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf && child is RectTransform rect)
                {
                    // Only y is set and sizes are kept; Unity's group also sizes children by
                    // childControl and childForceExpand, uses padding.left and childAlignment, and
                    // skips ignoreLayout elements.
                    rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, top - rect.rect.height * (1f - rect.pivot.y));
                    top -= rect.rect.height + spacing;
                }
            }
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [SerializeField] private Vector2 _cellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 _spacing;
        [SerializeField] private Constraint _constraint;
        [SerializeField] private int _constraintCount = 2;

        public Vector2 cellSize
        {
            get { return _cellSize; }
            set { _cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { _spacing = value; }
        }

        public Constraint constraint
        {
            get { return _constraint; }
            set { _constraint = value; }
        }

        public int constraintCount
        {
            get { return _constraintCount; }
            set { _constraintCount = Mathf.Max(1, value); }
        }
    }

    /// <summary>
    /// Nothing is resized here; Unity's ContentSizeFitter sets the rect to its min or preferred
    /// size on each fitted axis.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] private FitMode _horizontalFit;
        [SerializeField] private FitMode _verticalFit;

        public FitMode horizontalFit
        {
            get { return _horizontalFit; }
            set { _horizontalFit = value; }
        }

        public FitMode verticalFit
        {
            get { return _verticalFit; }
            set { _verticalFit = value; }
        }
    }

    // Keeps the rect at the aspect ratio: when one side controls the other, the other side is
    // resized whenever the ratio or mode is set and when the component is enabled.
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        [SerializeField] private AspectMode _aspectMode;
        [SerializeField] private float _aspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return _aspectMode; }
            set
            {
                _aspectMode = value;
                Apply();
            }
        }

        public float aspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                _aspectRatio = value;
                Apply();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        private void Apply()
        {
            var rect = transform as RectTransform;
            if (rect == null || _aspectRatio <= 0f || !IsActive())
            {
                return;
            }

            // FitInParent and EnvelopeParent leave the rect as it is; Unity's fitter sizes it to
            // fit inside the parent or to cover it.
            if (_aspectMode == AspectMode.WidthControlsHeight)
            {
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width / _aspectRatio);
            }
            else if (_aspectMode == AspectMode.HeightControlsWidth)
            {
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * _aspectRatio);
            }
        }
    }
}
