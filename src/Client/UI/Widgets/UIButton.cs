/*
 * Wraps an engine Button with callback properties for clicks, double and right clicks, presses,
 * hover, drag and drop. Init hooks the Button's onClick once, and Dispose unhooks it. A left click
 * reaches RaiseClicked either through onClick or, when the Button sits on another object, straight
 * from OnPointerClick or OnSubmit, which keeps a single click from being raised twice. Click,
 * press and right-click callbacks need CanClick; hover and drop callbacks always fire.
 */
using SongsOfConquest.Client.InputManagement.Icons;
using System;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A clickable widget wrapping an engine Button. A click comes either from the Button's
    /// onClick or from pointer click / submit events on this object, and is raised only while the
    /// button is interactable and active.
    /// </summary>
    public class UIButton : UITransform, IUIButton, ISubmitHandler, IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IBeginDragHandler, IDropHandler
    {
        [SerializeField] private Button _button;
        [SerializeField] private UITextMesh _text;
        [SerializeField] private Image _image;
        [SerializeField] private InputIcon _inputIcon;

        /// <summary>
        /// Guards Init and Dispose so the onClick listener is added at most once and removed only
        /// if it was added.
        /// </summary>
        private bool _initialized;

        public Action OnClicked { get; set; }
        public Action<IUIButton> OnClickedSelf { get; set; }
        public Action<BaseEventData> OnClickedWithEvent { get; set; }
        public Action OnDoubleClicked { get; set; }
        public Action<BaseEventData> OnDoubleClickedWithEvent { get; set; }
        public Action OnRightClicked { get; set; }
        public Action<IUIButton> OnDown { get; set; }
        public Action<IUIButton> OnHoverEnter { get; set; }
        public Action<IUIButton> OnHoverExit { get; set; }
        public Action<IUITransform> OnDragged { get; set; }
        public Action<IUITransform> OnDropped { get; set; }

        public bool DraggingEnabled { get; set; }

        public bool Interactable
        {
            get => _button.interactable;
            set => _button.interactable = value;
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public UITextMesh TextMesh => _text;

        public Sprite Sprite
        {
            get => _image.sprite;
            set => _image.sprite = value;
        }

        public SpriteState SpriteState
        {
            get => _button.spriteState;
            set => _button.spriteState = value;
        }

        public InputIcon InputIcon => _inputIcon;

        /// <summary>
        /// Also false while the component or its object is inactive.
        /// </summary>
        private bool CanClick => Interactable && isActiveAndEnabled;

        private bool ButtonOnThisObject => _button.gameObject == gameObject;

        protected virtual void Awake()
        {
            Init();
        }

        protected virtual void Init()
        {
            // Repeated calls return here, so onClick never gets a second listener.
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            _button.onClick.AddListener(HandleButtonClicked);
        }

        public virtual void Dispose()
        {
            if (!_initialized)
            {
                return;
            }
            // Clearing the flag lets a later Init add the listener again.
            _initialized = false;
            // The engine's null check also skips the removal when the Button has been destroyed.
            if (_button != null)
            {
                _button.onClick.RemoveListener(HandleButtonClicked);
            }
        }

        public Selectable GetSelectable()
        {
            return _button;
        }

        // Shows the input icon when an action is given and hides it for null.
        public void SetInputIcon(ActionReference? action)
        {
            // Only visibility changes; the action's value itself is not used.
            _inputIcon.SetVisible(action.HasValue);
        }

        private void HandleButtonClicked()
        {
            if (CanClick)
            {
                // onClick carries no event, so a fresh BaseEventData for the current event system
                // is passed on.
                RaiseClicked(new BaseEventData(EventSystem.current));
            }
        }

        private void RaiseClicked(BaseEventData eventData)
        {
            OnClicked?.Invoke();
            OnClickedSelf?.Invoke(this);
            OnClickedWithEvent?.Invoke(eventData);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            if (!CanClick)
            {
                return;
            }
            // Right clicks only raise OnRightClicked and never a click or double click.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                OnRightClicked?.Invoke();
                return;
            }
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // A Button on this same object gets the click too and reports it through onClick.
            if (!ButtonOnThisObject)
            {
                RaiseClicked(eventData);
            }
            // A double click's second click raises the click callbacks as well as these; a click
            // count of 3 or more raises no double click.
            if (eventData.clickCount == 2)
            {
                OnDoubleClicked?.Invoke();
                OnDoubleClickedWithEvent?.Invoke(eventData);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // With the Button on this object, the Button's own submit handling reports the click
            // through onClick.
            if (CanClick && !ButtonOnThisObject)
            {
                RaiseClicked(eventData);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (CanClick)
            {
                // Press callback, only while clickable; the hover callbacks below fire regardless.
                OnDown?.Invoke(this);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            OnHoverEnter?.Invoke(this);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            OnHoverExit?.Invoke(this);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Drag start is reported only when DraggingEnabled; drops are always reported.
            if (DraggingEnabled)
            {
                OnDragged?.Invoke(this);
            }
        }

        public void OnDrop(PointerEventData eventData)
        {
            OnDropped?.Invoke(this);
        }
    }
}
