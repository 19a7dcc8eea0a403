/*
 * Shows a message popup with an optional cancel button. Cancelling, by button or by the Cancel
 * input, closes the popup and raises OnCancelClicked. The button is subscribed once for the
 * object's lifetime, while the input callback is added on each Show and removed by Close.
 */
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Popup
{
    public class SimpleWaitPopup : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private UIButton _cancelButton;
        [SerializeField] private UITextMesh _text;

        [Inject] private IInputManager _inputManager;
        
        public System.Action OnCancelClicked;

        private void Awake()
        {
            _cancelButton.OnClicked += HandleCancel;
        }

        private void OnDestroy()
        {
            _cancelButton.OnClicked -= HandleCancel;
        }

        public void Show(string localizedText, bool showCancelButton = false)
        {
            _text.Text = localizedText;
            gameObject.SetActive(true);
            _cancelButton.Active = showCancelButton;
            if ( showCancelButton )
            {
                // The Cancel input is registered only when the button is visible, so a wait
                // without a cancel button ignores it.
                _inputManager.AddInputCallback(InputLevel.Popup, InputActions.UI.Cancel, HandleCancel );
            }
            AnimateEntry();
        }

        public void Close()
        {
            _inputManager.Unregister(this);
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Closes first, so listeners find the popup already hidden and its input unregistered.
        /// </summary>
        private void HandleCancel()
        {
            Close();
            OnCancelClicked.SafeInvoke();
        }
        
        private void AnimateEntry()
        {
            // Drops by 15% of the screen height, then slides to anchored Y 0 while fading in over
            // 0.2 seconds.
            RectTransform rectTransform = _canvasGroup.GetComponent<RectTransform>();
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0;
            _canvasGroup.DOFade(1, 0.2f);
            rectTransform.localPosition += Vector3.down * (Screen.height * 0.15f);
            rectTransform.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);
        }
    }
}
