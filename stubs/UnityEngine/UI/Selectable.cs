// Stand-in for the engine's Selectable: interactable state, pointer/selection state with colour or sprite transitions, and navigation.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        // Gets the move direction and the selectable navigation found (which it may replace);
        // returning false cancels the move.
        public delegate bool NavigationOverride(MoveDirection direction, ref Selectable selectable);

        // Enabled selectables, searched by automatic navigation.
        private static readonly List<Selectable> EnabledSelectables = new List<Selectable>();

        [SerializeField] private Navigation _navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition _transition = Transition.ColorTint;
        [SerializeField] private ColorBlock _colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState _spriteState;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private Graphic _targetGraphic;
        [SerializeField] private int _navigationGroup;
        private bool _isPointerInside;
        private bool _isPointerDown;
        private bool _hasSelection;

        public event NavigationOverride overrideOnNavigate;

        // Automatic navigation only moves between selectables of the same group.
        public int navigationGroup
        {
            get { return _navigationGroup; }
            set { _navigationGroup = value; }
        }

        public Navigation navigation
        {
            get { return _navigation; }
            set { _navigation = value; }
        }

        /// <summary>
        /// These setters show the new state at once; in play mode Unity's go through the usual
        /// non-instant transition.
        /// </summary>
        public Transition transition
        {
            get { return _transition; }
            set
            {
                _transition = value;
                RefreshState(true);
            }
        }

        public ColorBlock colors
        {
            get { return _colors; }
            set
            {
                _colors = value;
                RefreshState(true);
            }
        }

        public SpriteState spriteState
        {
            get { return _spriteState; }
            set
            {
                _spriteState = value;
                RefreshState(true);
            }
        }

        public Graphic targetGraphic
        {
            get { return _targetGraphic; }
            set
            {
                _targetGraphic = value;
                RefreshState(true);
            }
        }

        public Image image
        {
            get { return _targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                if (_interactable == value)
                {
                    return;
                }

                _interactable = value;
                EventSystem eventSystem = EventSystem.current;
                if (!value && eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
                {
                    eventSystem.SetSelectedGameObject(null);
                }

                RefreshState(false);
            }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }

                if (_isPointerDown)
                {
                    return SelectionState.Pressed;
                }

                if (_hasSelection)
                {
                    return SelectionState.Selected;
                }

                return _isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            if (_targetGraphic == null)
            {
                _targetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!EnabledSelectables.Contains(this))
            {
                EnabledSelectables.Add(this);
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
            {
                _hasSelection = true;
            }

            _isPointerDown = false;
            RefreshState(true);
        }

        protected override void OnDisable()
        {
            EnabledSelectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        // Interactable when its own flag is on and no enclosing canvas group blocks interaction
        // (up to the first group that ignores its parents).
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }

            for (Transform current = transform; current != null; current = current.parent)
            {
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }

                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }

            return true;
        }

        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }

            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return FindInDirection(_navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return FindInDirection(_navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return FindInDirection(_navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindInDirection(_navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (IsInteractable() && _navigation.mode != Navigation.Mode.None && eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(gameObject, eventData);
            }

            _isPointerDown = true;
            RefreshState(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            _isPointerDown = false;
            RefreshState(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _isPointerInside = true;
            RefreshState(false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _isPointerInside = false;
            RefreshState(false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            _hasSelection = true;
            RefreshState(false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            _hasSelection = false;
            RefreshState(false);
        }

        protected virtual void InstantClearState()
        {
            _isPointerInside = false;
            _isPointerDown = false;
            _hasSelection = false;
            // The normal tint times the multiplier is shown here; Unity's InstantClearState resets
            // a colour tint to plain white.
            DoStateTransition(SelectionState.Normal, true);
        }

        // Shows the state on the target graphic at once: a colour tint or a sprite swap.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // The Animation transition does nothing here; Unity's sets the matching animator
            // trigger.
            if (_transition == Transition.ColorTint && _targetGraphic != null)
            {
                ColorBlock block = _colors;
                Color tint = state switch
                {
                    SelectionState.Highlighted => block.highlightedColor,
                    SelectionState.Pressed => block.pressedColor,
                    SelectionState.Selected => block.selectedColor,
                    SelectionState.Disabled => block.disabledColor,
                    _ => block.normalColor
                };
                _targetGraphic.CrossFadeColor(tint * block.colorMultiplier, instant ? 0f : block.fadeDuration, true, true);
            }
            else if (_transition == Transition.SpriteSwap && image != null)
            {
                SpriteState sprites = _spriteState;
                image.overrideSprite = state switch
                {
                    SelectionState.Highlighted => sprites.highlightedSprite,
                    SelectionState.Pressed => sprites.pressedSprite,
                    SelectionState.Selected => sprites.selectedSprite,
                    SelectionState.Disabled => sprites.disabledSprite,
                    _ => null
                };
            }
        }

        private void RefreshState(bool instant)
        {
            if (IsActive())
            {
                DoStateTransition(currentSelectionState, instant);
            }
        }

        private void Navigate(AxisEventData eventData, Selectable target)
        {
            // overrideOnNavigate is not part of Unity's Selectable, which selects the found target
            // without such a hook.
            if (overrideOnNavigate != null)
            {
                foreach (NavigationOverride handler in overrideOnNavigate.GetInvocationList())
                {
                    if (!handler(eventData.moveDir, ref target))
                    {
                        return;
                    }
                }
            }

            EventSystem eventSystem = EventSystem.current;
            if (target != null && target.IsActive() && eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(target.gameObject, eventData);
            }
        }

        private Selectable FindInDirection(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDirection)
        {
            Navigation.Mode mode = _navigation.mode;
            if (mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }

            return (mode & axis) != 0 ? FindSelectable(transform.rotation * localDirection) : null;
        }

        // Scores every other enabled, interactable, navigable selectable of the same group ahead
        // of this one by how directly and how closely it lies in the direction; with wrap-around
        // on a single axis, the one farthest behind is taken when nothing lies ahead.
        public Selectable FindSelectable(Vector3 direction)
        {
            direction = direction.normalized;
            Vector3 origin = transform.position;
            bool wrap = _navigation.wrapAround && (_navigation.mode == Navigation.Mode.Horizontal || _navigation.mode == Navigation.Mode.Vertical);
            Selectable best = null;
            float bestScore = 0f;
            Selectable farthestBehind = null;
            float farthestDistance = 0f;
            foreach (Selectable candidate in EnabledSelectables)
            {
                // The navigation group test has no counterpart in Unity's Selectable, which
                // searches all enabled selectables.
                if (candidate == this || candidate == null || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None
                    || candidate._navigationGroup != _navigationGroup)
                {
                    continue;
                }

                // Offsets run between transform positions; Unity measures from the point on this
                // rect's edge in the direction to the centre of each candidate's rect.
                Vector3 offset = candidate.transform.position - origin;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f)
                {
                    if (wrap && -along > farthestDistance)
                    {
                        farthestDistance = -along;
                        farthestBehind = candidate;
                    }

                    continue;
                }

                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }

            return best != null ? best : farthestBehind;
        }
    }
}
