/*
 * Runs the client's modal system popups over one shared popup view and a full-screen blocker. At
 * start-up Initialize hides the popup, raises the blocker and waits for the licence answer,
 * quitting the application on a rejection. AskForInput and ShowMessage both fill the popup through
 * Show, which wires the confirm and cancel clicks to Close. Close reads the input, hides the
 * popup, drops the blocker and completes the Async returned to the caller with the clicked button
 * and the text.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public interface ISystemPopup
    {
        System.Action OnConfirmButtonClicked { get; set; }
        System.Action OnCancelButtonClicked { get; set; }
        void Show();
        void Hide();
        void SetCancelButton(string text);
        void SetConfirmButton(string text);
        void SetHeader(string text);
        void SetMessage(string text);
        void SetInputField(string text = "", InputFieldContentType contentType = InputFieldContentType.Standard);
        string GetInputFieldValue();
        void SetCancelTimeout(float countdownSeconds);
    }

    public interface IEULAPopup
    {
        Async<bool> AcceptEULA();
    }

    public interface ISystemPopupCanvas
    {
    }

    public interface ISystemPopupBlocker
    {
        bool Active { get; set; }
    }

    public interface ISystemPopups
    {
        Async<AsyncResponse> AskForInput(string header, string message, string confirmText, string cancelText, string inputText = "", InputFieldContentType contentType = InputFieldContentType.Standard, InputLevel inputLevel = InputLevel.Popup);
        Async<AsyncResponse> ShowMessage(string header, string message, string confirmText);
    }

    /// <summary>
    /// The canvas that system popups are put under, above every menu.
    /// </summary>
    public class SystemPopupCanvas : MonoBehaviour, ISystemPopupCanvas
    {
    }

    /// <summary>
    /// Blocks the input to everything behind a system popup while it is shown.
    /// </summary>
    public class SystemPopupBlocker : MonoBehaviour, ISystemPopupBlocker
    {
        public bool Active
        {
            // activeSelf is the object's own flag, so Active can read true while a parent object
            // is inactive.
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Shows the system popups one at a time behind the blocker, and asks for the licence
    /// acceptance when the program starts; a rejection quits.
    /// </summary>
    public class SystemPopupManager : ISystemPopups, IInitializable
    {
        private readonly ISystemPopupBlocker _blocker;
        private readonly ISystemPopup _popup;
        private readonly IEULAPopup _eulaPopup;

        public SystemPopupManager(ISystemPopupBlocker blocker, ISystemPopup popup, IEULAPopup eulaPopup)
        {
            _blocker = blocker;
            _popup = popup;
            _eulaPopup = eulaPopup;
        }

        public void Initialize()
        {
            // Starts from a hidden popup with the blocker down, then raises the blocker for the
            // whole time the licence question is open.
            _blocker.Active = false;
            _popup.Hide();
            _blocker.Active = true;
            _eulaPopup.AcceptEULA().Wait(accepted =>
            {
                _blocker.Active = false;
                // Only a rejection quits; the blocker is lowered before this check, so it is down
                // either way.
                if (!accepted)
                {
                    Application.Quit();
                }
            });
        }

        public Async<AsyncResponse> AskForInput(string header, string message, string confirmText, string cancelText, string inputText = "", InputFieldContentType contentType = InputFieldContentType.Standard, InputLevel inputLevel = InputLevel.Popup)
        {
            // Filled before Show so the popup opens with inputText already in the field.
            _popup.SetInputField(inputText, contentType);
            return Show(header, message, confirmText, cancelText);
        }

        public Async<AsyncResponse> ShowMessage(string header, string message, string confirmText)
        {
            return Show(header, message, confirmText, null);
        }

        private Async<AsyncResponse> Show(string header, string message, string confirmText, string cancelText)
        {
            var async = new Async<AsyncResponse>();
            _popup.SetHeader(header);
            _popup.SetMessage(message);
            _popup.SetConfirmButton(confirmText);
            // Only a non-null cancelText sets the cancel button; an empty string still sets it.
            if (cancelText != null)
            {
                _popup.SetCancelButton(cancelText);
            }

            // Each call replaces both callbacks, so the buttons only ever complete the Async of
            // the most recent Show.
            _popup.OnConfirmButtonClicked = () => Close(async, true);
            _popup.OnCancelButtonClicked = () => Close(async, false);
            _blocker.Active = true;
            _popup.Show();
            return async;
        }

        private void Close(Async<AsyncResponse> async, bool success)
        {
            // Read before Hide, while the popup still shows; ShowMessage gets the field's value
            // too.
            string value = _popup.GetInputFieldValue();
            _popup.Hide();
            _blocker.Active = false;
            // Completion comes last, so code continuing from the Async sees the popup hidden and
            // the blocker down and can open the next popup.
            async.Complete(new AsyncResponse(success, value));
        }
    }
}
