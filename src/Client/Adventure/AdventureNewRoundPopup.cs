/*
 * Shows a popup when the local player's turn starts, and holds an Async with the command waiter
 * until the popup closes. Show picks one of two layouts. In the confirm layout, the button or the
 * Confirm/Cancel input closes it. In the timed layout, it closes itself after two realtime
 * seconds. Every path ends in Hide, which completes and clears the Async.
 */
using System.Collections;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Localization;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureNewRoundPopup : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private UIButton _strictConfirmButton;
        [SerializeField]
        private GameObject _strictContainer;
        [SerializeField]
        private GameObject _simTurnsContainer;

        [Inject] private IInputManager _inputManager;
        [Inject] private ISoundManager _soundManager;
        [Inject] private ICommandWaiter _commandWaiter;
        
        private Async _async;
        private RectTransform _rectTransform;

        private void Awake()
        {
            // Starts hidden; Show activates it.
            gameObject.SetActive(false);
        }

        public void Show(bool requireConfirm)
        {
            // A second Show before Hide closes the earlier popup first. Its Async is completed
            // rather than left pending, and the button handler is not subscribed twice.
            if (_async != null)
            {
                Hide();
            }
            
            _async = new Async();
            // A float.MaxValue timeout means this wait has no practical time limit; the Async is
            // completed in Hide.
            _commandWaiter.Wait(_async, name, float.MaxValue);
            
            gameObject.SetActive(true);
            _soundManager.PostEvent("Adventure_LocalPlayerTurn");

            // The button is hooked up in both modes, even though its container is only visible in
            // confirm mode; Hide unsubscribes it.
            _strictConfirmButton.OnClicked += Hide;
            if (requireConfirm)
            {
                _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.UI.Confirm, Hide);
                _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.UI.Cancel, Hide);
            }
            _rectTransform = transform.GetComponent<RectTransform>();
            _strictContainer.SetActive(requireConfirm);
            _simTurnsContainer.SetActive(!requireConfirm);
            
            StartCoroutine(AnimateIn());
            if (!requireConfirm)
            {
                StartCoroutine(WaitHideRoutine());
            }
        }

        private IEnumerator WaitHideRoutine()
        {
            // Uses realtime, so Time.timeScale does not stretch or freeze the two-second delay.
            yield return new WaitForSecondsRealtime(2f);
            Hide();
        }

        private IEnumerator AnimateIn()
        {
            // Stops tweens on this transform, so a repeated Show does not fight a slide that is
            // still running.
            transform.DOKill();
            _canvasGroup.alpha = 0f;
            yield return new WaitForSecondsRealtime(0.2f);

            _canvasGroup.DOFade(1f, 0.2f);
            // Drops the panel by 15% of the screen height before sliding its anchored Y back to 0.
            // At 1080 pixels high, that is 162 units.
            _rectTransform.localPosition += Vector3.down * (Screen.height * 0.15f);
            _rectTransform.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);
        }

        public void Hide()
        {
            _strictConfirmButton.OnClicked -= Hide;
            // The input callbacks were added with this object's Hide, so unregistering this object
            // drops them.
            _inputManager.Unregister(this);
            // Hide can run when nothing is pending, for example when it is called twice, so the
            // Async may be null.
            _async?.Complete();
            _async = null;
            gameObject.SetActive(false);
        }
    }
}
