/*
 * Shows and hides a menu panel with an entry animation and optional close controls. Awake records
 * the prefab anchors and pivot, so AnimateEntry can pick them or a configured centered layout,
 * fade the canvas group in and slide the panel into place. When closing is allowed, opening hooks
 * the close button, the optional blocker and input callbacks, and Close unhooks them. Close then
 * hides the canvas group and can raise OnClosed.
 */
using System;
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.Extensions;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureMenuBackground : MonoBehaviour
    {
        [Header("Menu background settings")]
        [SerializeField]
        UIButton _closeButton;
        [SerializeField]
        UIButton _uiBlocker;
        [SerializeField]
        CanvasGroup _topCanvasGroup;
        [SerializeField]
        RectTransform _tweeningTransform;
        [SerializeField]
        bool _canClose;

        [Tooltip("When using large scale UI set the vertical position to this value")]
        [SerializeField]
        float _largeScaleUIPositionVertical;

        /// <summary>
        /// When false, AnimateEntry leaves the panel's anchors and pivot as they are.
        /// </summary>
        [SerializeField] private bool _canUseMuliplePositions = true;

        [Header("Centered position settings")]
        [SerializeField]
        Vector2 _centeredAnchorMin;

        [SerializeField]
        Vector2 _centeredAnchorMax;

        [SerializeField]
        Vector2 _centeredPivot;

        /// <summary>
        /// Prefab anchoring captured in Awake, restored when entering with the prefab position.
        /// </summary>
        private Vector2 _defaultAnchorMin;
        private Vector2 _defaultAnchorMax;
        private Vector2 _defaultPivot;

        private bool _isOpen;

        [Inject]
        protected IInputManager _inputManager;

        [Inject]
        protected IClientSettings _clientSettings;

        [Inject]
        private ISoundManager _soundManager;

        public Action OnClosed;

        protected virtual void Awake()
        {
            StorePrefabDefaultPositions();
        }

        protected virtual void Start()
        {
            // Skipped if AnimateEntry already ran before Start, so an early open is not undone.
            if (!_isOpen)
            {
                Close(false, false);
            }
        }

        protected virtual void OnDestroy()
        {
            _inputManager.Unregister(this);
        }

        private void StorePrefabDefaultPositions()
        {
            if (_tweeningTransform == null)
            {
                return;
            }

            _defaultAnchorMin = _tweeningTransform.anchorMin;
            _defaultAnchorMax = _tweeningTransform.anchorMax;
            _defaultPivot = _tweeningTransform.pivot;
        }

        /// <summary>
        /// Subclasses return true to handle UI Cancel themselves, and then AnimateEntry does not
        /// register the gamepad cancel callback.
        /// </summary>
        protected virtual bool ManuallyHandleUICancel()
        {
            return false;
        }

        public void AnimateEntry(bool fromLeft = false, bool usePrefabPosition = true)
        {
            if (_canUseMuliplePositions)
            {
                // The prefab layout is used only with the closeup camera enabled; otherwise the
                // panel is centered.
                if (usePrefabPosition && _clientSettings.EnableCloseupCamera)
                {
                    if (_tweeningTransform != null)
                    {
                        _tweeningTransform.anchorMin = _defaultAnchorMin;
                        _tweeningTransform.anchorMax = _defaultAnchorMax;
                        _tweeningTransform.pivot = _defaultPivot;
                    }
                }
                else if (_tweeningTransform != null)
                {
                    _tweeningTransform.anchorMin = _centeredAnchorMin;
                    _tweeningTransform.anchorMax = _centeredAnchorMax;
                    _tweeningTransform.pivot = _centeredPivot;
                }
                else
                {
                    Debug.LogWarning("Found no container for centered position");
                }
            }

            _isOpen = true;
            // The close button is hidden in gamepad mode, where Cancel closes the menu instead.
            _closeButton.gameObject.SetActive(_canClose && _inputManager.CurrentInputMode != InputMode.Gamepad);
        
            if (_canClose)
            {
                if (_uiBlocker != null)
                {
                    _uiBlocker.OnClicked += HandleCloseClicked;
                }
                _closeButton.OnClicked += HandleCloseClicked;

                _inputManager.AddInputCallback(InputLevel.Low, InputActions.UI.ExitMenu, HandleCloseClicked);

                if (!ManuallyHandleUICancel())
                {
                    _inputManager.AddInputCallback(InputLevel.Low, InputActions.UI.Cancel, HandleCloseGamepad);
                }
            }

            // Killing running tweens first keeps a reopen from mixing with an earlier entry
            // animation.
            _topCanvasGroup.DOKill();
            _tweeningTransform.DOKill();

            _topCanvasGroup.gameObject.SetActive(true);
            _topCanvasGroup.alpha = 0.0f;
            _topCanvasGroup.DOFade(1.0f, 0.2f);

            if (fromLeft)
            {
                // The offset scales with screen height: at 1080 pixels the panel starts 324 units
                // left and tweens its anchored x back to 0.
                _tweeningTransform.transform.localPosition += Vector3.left * (Screen.height * 0.3f);
                _tweeningTransform.DOAnchorPosX(0.0f, 0.2f).SetEase(Ease.OutCubic);
            }
            else
            {
                // Starts 15% of screen height lower (162 at 1080) and rises to 0, or to the
                // large-UI height when the UI size is Large or above.
                _tweeningTransform.localPosition += Vector3.down * (Screen.height * 0.15f);
                float y = _clientSettings.UISize >= UISize.Large ? _largeScaleUIPositionVertical : 0.0f;
                _tweeningTransform.DOAnchorPosY(y, 0.2f).SetEase(Ease.OutCubic);
            }
        }

        private void HandleCloseClicked()
        {
            Close(true);
        }

        private void HandleCloseGamepad()
        {
            // Ignores Cancel unless in gamepad mode; there it plays the click sound and closes,
            // firing OnClosed.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                return;
            }

            _soundManager.PostEvent("Common_ClickGameButton");
            Close(true);
        }

        public virtual void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            _isOpen = false;

            // Handlers are unhooked only when closing is allowed, matching where AnimateEntry
            // hooked them.
            if (_canClose)
            {
                if (_uiBlocker != null)
                {
                    _uiBlocker.OnClicked -= HandleCloseClicked;
                }
                _closeButton.OnClicked -= HandleCloseClicked;
                _inputManager.Unregister(this);
            }

            // Hides the panel without killing its tweens; OnClosed fires only on request, so the
            // silent close from Start does not raise it.
            _topCanvasGroup.gameObject.SetActive(false);

            if (triggerCloseAction)
            {
                OnClosed.SafeInvoke();
            }
        }
    }
}
