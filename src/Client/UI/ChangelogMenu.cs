/*
 * Shows a changelog panel and closes it from the close button, a full-screen blocker click or the
 * UI Cancel input. Open registers the Cancel callback, pushes the panel's selection layer and
 * fades the panel in. HandleClose hides it, calls Unregister on the input manager with this
 * component and pops that layer.
 */
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class ChangelogMenu : MonoBehaviour
    {
        [SerializeField] 
        private GameObject _container;

        [SerializeField]
        private UIButton _uiblocker;

        [SerializeField]
        private UIButton _closeButton;
        
        [SerializeField]
        private CanvasGroup _topCanvasGroup;
        
        [SerializeField]
        private RectTransform _tweeningTransform;

        [SerializeField]
        private UISelectionLayer _selectionLayer;

        [Inject]
        private IInputManager _inputManager;

        [Inject]
        private IUISelectionLayerStack _selectionLayerStack;

        private bool _isOpen;
        
        private void OnEnable()
        {
            _closeButton.OnClicked += HandleClose;
            _uiblocker.OnClicked += HandleClose;
        }

        private void OnDisable()
        {
            _closeButton.OnClicked -= HandleClose;
            _uiblocker.OnClicked -= HandleClose;
        }

        /// <summary>
        /// The callback registration and the layer push run on every call, even when the panel is
        /// already open. Only the fade-in is guarded by _isOpen.
        /// </summary>
        public void Open()
        {
            _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.Cancel, HandleClose);

            _selectionLayerStack.Push(_selectionLayer);

            if (!_isOpen)
            {
                _isOpen = true;
                // Stops running tweens so that the new fade from alpha 0 to 1 over 0.2 seconds is
                // not overridden by an earlier one.
                _topCanvasGroup.DOKill();
                _tweeningTransform.DOKill();

                _uiblocker.gameObject.SetActive(true);
                _container.SetActive(true);
                _topCanvasGroup.alpha = 0;
                _topCanvasGroup.DOFade(1, .2f);
            }
        }

        private void HandleClose()
        {
            _isOpen = false;
            _container.SetActive(false);
            _inputManager.Unregister(this);
            _uiblocker.gameObject.SetActive(false);

            _selectionLayerStack.TryPop(_selectionLayer);
        }
    }
}
