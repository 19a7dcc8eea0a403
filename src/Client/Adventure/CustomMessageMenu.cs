/*
 * Shows one message at a time. Show fills in the texts, sets which buttons are visible, stores
 * both callbacks, opens the container and returns a new Async. Hide closes the container, drops
 * the callbacks and completes that Async. Awake must run before Show, because it hides the
 * container and connects the buttons. Hide does nothing when no message is showing.
 */
using System;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Message with up to two buttons. A button runs its callback and then hides the menu, which
    /// completes the returned Async.
    /// </summary>
    public class CustomMessageMenu : MonoBehaviour, ICustomMessageMenu
    {
        [SerializeField] private UITransform _container;
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _bodyText;
        [SerializeField] private UIButton _negativeButton;
        [SerializeField] private UIButton _positiveButton;

        [Inject] private ISoundManager _soundManager;

        private Async _async;
        private Action _negativeCallback;
        private Action _positiveCallback;

        private void Awake()
        {
            _container.gameObject.SetActive(false);
            // The lambdas read the callback fields when clicked, so callbacks passed to a later
            // Show take effect without connecting the buttons again.
            _negativeButton.OnClicked += () => HandleClicked(_negativeCallback);
            _positiveButton.OnClicked += () => HandleClicked(_positiveCallback);
        }

        public Async Show(string localizedHeader, string localizedBody, string localizedNegativeButton, string localizedPositiveButton, Action negativeButtonCallback, Action rightPositiveCallback, bool leftButtonEnabled, bool rightButtonEnabled)
        {
            _headerText.Text = localizedHeader;
            _bodyText.Text = localizedBody;
            _negativeButton.Text = localizedNegativeButton;
            _positiveButton.Text = localizedPositiveButton;
            _negativeButton.gameObject.SetActive(leftButtonEnabled);
            _positiveButton.gameObject.SetActive(rightButtonEnabled);
            _negativeCallback = negativeButtonCallback;
            _positiveCallback = rightPositiveCallback;
            _container.gameObject.SetActive(true);
            // Calling Show again while a message is open replaces the stored Async, so Hide
            // completes only the latest one.
            _async = new Async();
            return _async;
        }

        private void HandleClicked(Action callback)
        {
            callback?.Invoke();
            // A button click always hides with the click sound.
            Hide(true);
        }

        public void Hide(bool playSound)
        {
            // Makes a second Hide, such as a click after the menu has closed, do nothing.
            if (_async == null)
            {
                return;
            }

            if (playSound)
            {
                _soundManager.PostEvent("Common_DefaultClick");
            }

            _container.gameObject.SetActive(false);
            _negativeCallback = null;
            _positiveCallback = null;
            // The field is cleared before Complete. A continuation that calls Show then gets a
            // fresh Async that is not wiped, and one that calls Hide returns early.
            Async async = _async;
            _async = null;
            async.Complete();
        }
    }
}
