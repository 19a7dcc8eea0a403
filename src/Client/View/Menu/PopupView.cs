/*
 * A popup with three modes: a message with one button, a two-button question, and a question with
 * a text field. Each mode creates a new Async<AsyncResponse> and returns it. That Async is
 * completed by the button handlers with true or false and the current input text. Only the latest
 * request is kept: each call replaces _async, and hiding the popup clears it.
 */
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.View.Menu
{
    public class PopupView : AbstractMenuView
    {
        [SerializeField] private Text _message;
        [SerializeField] private Button _positiveButton;
        [SerializeField] private Button _negativeButton;
        [SerializeField] private InputField _input;
        /// <summary>
        /// The request the buttons will complete. It is set by the three Show/Ask methods and
        /// cleared in OnHidden.
        /// </summary>
        private Async<AsyncResponse> _async;

        /// <summary>
        /// Hides the negative button and the input field. The empty input means the response text
        /// is "".
        /// </summary>
        public Async<AsyncResponse> ShowMessage(string message, string button)
        {
            _async = new Async<AsyncResponse>();
            _message.text = message;
            _positiveButton.gameObject.SetActive(true);
            _positiveButton.GetComponentInChildren<Text>().text = button;
            _negativeButton.gameObject.SetActive(false);
            // Clearing the field stops a previous answer from carrying into this response.
            _input.text = string.Empty;
            _input.gameObject.SetActive(false);
            return _async;
        }

        public Async<AsyncResponse> AskQuestion(string message, string positiveButton, string negativeButton)
        {
            _async = new Async<AsyncResponse>();
            _message.text = message;
            _positiveButton.gameObject.SetActive(true);
            _positiveButton.GetComponentInChildren<Text>().text = positiveButton;
            _negativeButton.gameObject.SetActive(true);
            _negativeButton.GetComponentInChildren<Text>().text = negativeButton;
            _input.text = string.Empty;
            _input.gameObject.SetActive(false);
            return _async;
        }

        public Async<AsyncResponse> AskForInput(string message, string positiveButton, string negativeButton)
        {
            _async = new Async<AsyncResponse>();
            _message.text = message;
            _positiveButton.gameObject.SetActive(true);
            _positiveButton.GetComponentInChildren<Text>().text = positiveButton;
            _negativeButton.gameObject.SetActive(true);
            _negativeButton.GetComponentInChildren<Text>().text = negativeButton;
            _input.text = string.Empty;
            // AskForInput is the only mode that shows the text field, so only its response can
            // carry typed text.
            _input.gameObject.SetActive(true);
            return _async;
        }


        public override void OnShown()
        {
            
        }

        public override void OnHidden()
        {
            // Drops the pending request; a new ShowMessage, AskQuestion or AskForInput call is
            // needed before the buttons complete anything.
            _async = null;
        }

        /// <summary>
        /// Completes the current request with true and the input text, which is empty unless
        /// AskForInput was used.
        /// </summary>
        public void OnPositiveButton()
        {
            _async.Complete(new AsyncResponse(true, _input.text));
        }

        public void OnNegativeButton()
        {
            // Completes the current request with false, and still passes along whatever was typed.
            _async.Complete(new AsyncResponse(false, _input.text));
        }
    }

}
