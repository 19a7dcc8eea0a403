// Stand-in for the engine's ScrollRect: moves its content rect for scroll and drag events and reports the normalized position.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Positions are modelled with the content anchored at the top-left of the view: a vertical
    // position of 1 shows the content's top, a horizontal position of 0 shows its left edge.
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _viewport;
        [SerializeField] private bool _horizontal = true;
        [SerializeField] private bool _vertical = true;
        [SerializeField] private MovementType _movementType = MovementType.Elastic;
        [SerializeField] private bool _inertia = true;
        [SerializeField] private float _decelerationRate = 0.135f;
        [SerializeField] private float _scrollSensitivity = 1f;
        private Scrollbar _horizontalScrollbar;
        private Scrollbar _verticalScrollbar;
        private bool _dragging;
        private ScrollRectEvent _onValueChanged;

        public ScrollRectEvent onValueChanged
        {
            get { return _onValueChanged ??= new ScrollRectEvent(); }
            set { _onValueChanged = value; }
        }

        public RectTransform content
        {
            get { return _content; }
            set { _content = value; }
        }

        public RectTransform viewport
        {
            get { return _viewport; }
            set { _viewport = value; }
        }

        public bool horizontal
        {
            get { return _horizontal; }
            set { _horizontal = value; }
        }

        public bool vertical
        {
            get { return _vertical; }
            set { _vertical = value; }
        }

        public MovementType movementType
        {
            get { return _movementType; }
            set { _movementType = value; }
        }

        public bool inertia
        {
            get { return _inertia; }
            set { _inertia = value; }
        }

        public float decelerationRate
        {
            get { return _decelerationRate; }
            set { _decelerationRate = value; }
        }

        public float scrollSensitivity
        {
            get { return _scrollSensitivity; }
            set { _scrollSensitivity = value; }
        }

        public Vector2 velocity { get; set; }

        public Scrollbar horizontalScrollbar
        {
            get { return _horizontalScrollbar; }
            set { ReplaceScrollbar(ref _horizontalScrollbar, value, SetHorizontalFromScrollbar); }
        }

        public Scrollbar verticalScrollbar
        {
            get { return _verticalScrollbar; }
            set { ReplaceScrollbar(ref _verticalScrollbar, value, SetVerticalFromScrollbar); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(0, value.x);
                SetNormalized(1, value.y);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(0, value); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(1, value); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                velocity = Vector2.zero;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive())
            {
                _dragging = true;
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || _content == null)
            {
                return;
            }

            // The raw screen delta moves the content; Unity converts the pointer into the
            // viewport's local space, so canvas scale applies there.
            Vector2 moved = Restrict(eventData.delta);
            MoveContent(moved);
            float deltaTime = Time.unscaledDeltaTime;
            // Velocity is this drag step over the frame time; Unity instead eases velocity toward
            // the measured content speed in LateUpdate.
            velocity = deltaTime > 0f ? moved / deltaTime : Vector2.zero;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _dragging = false;
            }
        }

        // A wheel turned up scrolls towards the top; a single-axis rect also takes the other
        // axis' larger movement.
        public virtual void OnScroll(PointerEventData eventData)
        {
            if (!IsActive() || _content == null)
            {
                return;
            }

            Vector2 delta = eventData.scrollDelta;
            delta.y = -delta.y;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }

                delta.x = 0f;
            }

            if (horizontal && !vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }

                delta.y = 0f;
            }

            MoveContent(Restrict(delta * scrollSensitivity));
        }

        // Inertia carries the content on after a drag, slowing by decelerationRate per second.
        protected virtual void LateUpdate()
        {
            if (_dragging || _content == null || velocity == Vector2.zero)
            {
                return;
            }

            if (!inertia)
            {
                velocity = Vector2.zero;
                return;
            }

            float deltaTime = Time.unscaledDeltaTime;
            Vector2 before = _content.anchoredPosition;
            MoveContent(Restrict(velocity * deltaTime));
            velocity *= Mathf.Pow(decelerationRate, deltaTime);
            if (velocity.magnitude < 1f || _content.anchoredPosition == before)
            {
                velocity = Vector2.zero;
            }
        }

        private Vector2 Restrict(Vector2 delta)
        {
            if (!horizontal)
            {
                delta.x = 0f;
            }

            if (!vertical)
            {
                delta.y = 0f;
            }

            return delta;
        }

        private void MoveContent(Vector2 delta)
        {
            if (delta == Vector2.zero)
            {
                return;
            }

            _content.anchoredPosition += delta;
            // Elastic acts like Clamped here and stops at the edge at once; Unity's Elastic lets
            // the content overshoot and springs it back.
            if (movementType != MovementType.Unrestricted)
            {
                ClampAxis(0);
                ClampAxis(1);
            }

            Notify();
        }

        private void ClampAxis(int axis)
        {
            if (HiddenLength(axis) > 0f)
            {
                SetNormalized(axis, Mathf.Clamp01(GetNormalized(axis)), false);
            }
        }

        private Vector2 ViewSize()
        {
            RectTransform view = _viewport != null ? _viewport : transform as RectTransform;
            return view != null ? view.rect.size : Vector2.zero;
        }

        private float HiddenLength(int axis)
        {
            return _content.rect.size[axis] - ViewSize()[axis];
        }

        // Horizontal: how far the view's left edge is past the content's left edge, over the
        // hidden width. Vertical: how far the view's bottom is above the content's bottom, over
        // the hidden height. When nothing is hidden the result is 0 or 1 by which side sticks out.
        private float GetNormalized(int axis)
        {
            if (_content == null)
            {
                return 0f;
            }

            float offset = OffsetPastContentStart(axis);
            float hidden = HiddenLength(axis);
            if (hidden <= 0f)
            {
                return offset > 0.001f ? 1f : 0f;
            }

            return offset / hidden;
        }

        private float OffsetPastContentStart(int axis)
        {
            float size = _content.rect.size[axis];
            float pivot = _content.pivot[axis];
            float position = _content.anchoredPosition[axis];
            return axis == 0 ? pivot * size - position : pivot * size - ViewSize().y - position;
        }

        private void SetNormalized(int axis, float normalized, bool notify = true)
        {
            if (_content == null)
            {
                return;
            }

            float hidden = HiddenLength(axis);
            float size = _content.rect.size[axis];
            float pivot = _content.pivot[axis];
            float target = axis == 0
                ? pivot * size - normalized * hidden
                : pivot * size - ViewSize().y - normalized * hidden;
            Vector2 position = _content.anchoredPosition;
            if (Mathf.Approximately(position[axis], target))
            {
                return;
            }

            position[axis] = target;
            _content.anchoredPosition = position;
            if (notify)
            {
                Notify();
            }
        }

        private void Notify()
        {
            Vector2 position = normalizedPosition;
            if (_horizontalScrollbar != null)
            {
                // Only the value is pushed; Unity's ScrollRect also sets each scrollbar's size to
                // the visible fraction of the content.
                _horizontalScrollbar.SetValueWithoutNotify(position.x);
            }

            if (_verticalScrollbar != null)
            {
                _verticalScrollbar.SetValueWithoutNotify(position.y);
            }

            // Raised on every move; Unity raises onValueChanged from LateUpdate, once in a frame
            // where the content or view changed.
            onValueChanged.Invoke(position);
        }

        private void SetHorizontalFromScrollbar(float value)
        {
            SetNormalized(0, value);
        }

        private void SetVerticalFromScrollbar(float value)
        {
            SetNormalized(1, value);
        }

        private static void ReplaceScrollbar(ref Scrollbar field, Scrollbar value, UnityAction<float> listener)
        {
            if (field != null)
            {
                field.onValueChanged.RemoveListener(listener);
            }

            field = value;
            if (field != null)
            {
                field.onValueChanged.AddListener(listener);
            }
        }
    }
}
