/*
 * Shows an accept/reject prompt until the player accepts once, and reports the choice through an
 * Async<bool>. When acceptance is stored, AcceptEULA returns an already completed true result.
 * Otherwise it activates the object, hooks both buttons and pushes its selection layer. Close then
 * saves acceptance, undoes those steps, completes the pending result and hides the object.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public class EULAPopup : MonoBehaviour, IEULAPopup
    {
        [SerializeField] private UIButton _acceptButton;
        [SerializeField] private UIButton _rejectButton;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private IPlayerPrefs _playerPrefs;

        private Async<bool> _async;

        private const string ACCEPT_EULA_KEY = "AcceptedEULA";

        private void Awake() => gameObject.SetActive(false);

        public Async<bool> AcceptEULA()
        {
            // Once acceptance is stored, no UI is shown and no button handlers are attached.
            if (HasAccepted()) return Async.MakePrecompleted(true);

            gameObject.SetActive(true);
            _async = new Async<bool>();
            _acceptButton.OnClicked += HandleAccept;
            _rejectButton.OnClicked += HandleReject;
            _selectionLayerStack.Push(_selectionLayer);
            return _async;
        }

        private bool HasAccepted() => _playerPrefs.GetBool(ACCEPT_EULA_KEY, false);

        private void Close(bool accept)
        {
            // Only acceptance is saved, so after a rejection the next AcceptEULA call shows the
            // popup again.
            if (accept) _playerPrefs.SetBool(ACCEPT_EULA_KEY, true);

            _selectionLayerStack.Pop(_selectionLayer);
            _acceptButton.OnClicked -= HandleAccept;
            _rejectButton.OnClicked -= HandleReject;
            _async.Complete(accept);
            gameObject.SetActive(false);
            _async = null;
        }
        private void HandleReject() => Close(false);
        private void HandleAccept() => Close(true);
    }
}
