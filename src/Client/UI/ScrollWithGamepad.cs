/*
 * Turns gamepad scroll-stick input into ordinary scroll events on the ScrollRect of the same
 * object. On enable it waits frame by frame until the input manager exists, then registers a stick
 * callback at the configured input level and shows the scrollbar's input icon. On disable it
 * cancels that wait, unregisters and hides the icon. Selection is tracked so scrolling can be
 * limited to when this control is selected.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Icons;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    [RequireComponent(typeof(ScrollRect))]
    [DisallowMultipleComponent]
    public class ScrollWithGamepad : Selectable
    {
        [Tooltip("Should scrolling be enabled only when this object is selected?")]
        [SerializeField] private bool _onlyWhenSelected;
        [SerializeField] private InputLevel _inputLevel = InputLevel.Menu;
        [SerializeField] private bool _inverseDirection;
        
        private ScrollRect _scrollRect;
        private InputIcon _verticalScrollInputIcon;
        private PointerEventData _eventData;
        /// <summary>
        /// Also set in OnEnable when the object is already the current selection, since selection
        /// can happen before enabling.
        /// </summary>
        [System.NonSerialized] private bool _hasSelection;
        private CancellationTokenSource _ctsOnDisable;

        /// <summary>
        /// Created once an EventSystem exists and reused for every scroll; returns null while there
        /// is none.
        /// </summary>
        private PointerEventData EventData
        {
            get
            {
                if (ReferenceEquals(_eventData, null) && !ReferenceEquals(EventSystem.current, null))
                {
                    _eventData = new PointerEventData(EventSystem.current);
                }

                return _eventData;
            }
        }

        protected override void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
            if (!ReferenceEquals(_scrollRect, null) && !ReferenceEquals(_scrollRect.verticalScrollbar, null))
            {
                // Includes inactive children so the icon is found even while hidden.
                _verticalScrollInputIcon = _scrollRect.verticalScrollbar.GetComponentInChildren<InputIcon>(true);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!ReferenceEquals(EventSystem.current, null) && ReferenceEquals(EventSystem.current.currentSelectedGameObject, gameObject))
            {
                _hasSelection = true;
            }
            
            // A fresh token for each enable; OnDisable cancels it, which stops a pending wait in
            // RegisterCallbackDeferred.
            _ctsOnDisable = new CancellationTokenSource();
            RegisterCallbackDeferred().Forget();
        }

        protected override void OnDisable()
        {
            _ctsOnDisable.Cancel();
            _ctsOnDisable = null;
            InputManagerStaticAccessUnsafe.Current?.Unregister(this);
            if (!ReferenceEquals(_verticalScrollInputIcon, null))
            {
                _verticalScrollInputIcon.gameObject.SetActive(false);
            }
            base.OnDisable();
        }

        private async UniTaskVoid RegisterCallbackDeferred()
        {
            // Polls once per frame, so the callback and icon appear on the first frame the input
            // manager exists.
            while (ReferenceEquals(InputManagerStaticAccessUnsafe.Current, null))
            {
                await UniTask.Yield(_ctsOnDisable.Token);
            }
            
            InputManagerStaticAccessUnsafe.Current?.AddInputCallback(_inputLevel, new StickCallback(InputActions.UI.Scroll, HandleScroll));
            
            if (!ReferenceEquals(_verticalScrollInputIcon, null))
            {
                _verticalScrollInputIcon.gameObject.SetActive(true);
            }
        }
        protected override void InstantClearState()
        {
            _hasSelection = false;
            base.InstantClearState();
        }
        
        public override void OnSelect(BaseEventData eventData)
        {
            _hasSelection = true;
            base.OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            _hasSelection = false;
            base.OnDeselect(eventData);
        }

        private void HandleScroll(Vector2 scroll)
        {
            if (!IsInteractable() || (!_hasSelection && _onlyWhenSelected))
            {
                return;
            }

            // Masks axes the ScrollRect does not scroll. For example, stick (0.3, -0.8) on a
            // vertical-only ScrollRect becomes (0, -0.8), and a purely horizontal push becomes
            // zero and is dropped.
            scroll *= new Vector2(_scrollRect.horizontal ? 1 : 0, _scrollRect.vertical ? 1 : 0);
            if (scroll == Vector2.zero)
            {
                return;
            }

            // Reset clears the used flag left by the previous event, because the same event data
            // object is reused.
            EventData.Reset();
            EventData.scrollDelta = _inverseDirection ? -scroll : scroll;
            ExecuteEvents.Execute(gameObject, EventData, ExecuteEvents.scrollHandler);
        }
    }
}
