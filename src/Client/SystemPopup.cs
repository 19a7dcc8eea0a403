/*
 * A reusable modal dialog whose header, message, input field, and confirm and cancel buttons are
 * each switched on only when a caller sets them. Callers configure it through the Set methods.
 * Show then activates it, focuses the input field if enabled, and pushes its selection layer. Hide
 * turns every part off, clears the countdown and pops the layer if present. Button clicks forward
 * to the OnConfirmButtonClicked and OnCancelButtonClicked actions assigned by the caller, and an
 * optional countdown invokes the cancel action when it runs out.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public class SystemPopup : MonoBehaviour, ISystemPopup
    {
        [SerializeField] private GameObject _headerTextContainer;
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _messageText;
        [SerializeField] private UITextMeshInputField _inputField;
        [SerializeField] private UIButton _confirmButton;
        [SerializeField] private UIButton _cancelButton;
        [SerializeField] private UISelectionLayer _selectionLayer;
        [Inject] private IUISelectionLayerStack _selectionLayerStack;

        private float _countdown = 0f;
        private string _cancelText;

        public Action OnConfirmButtonClicked { get; set; }

        public Action OnCancelButtonClicked { get; set; }

        /// <summary>
        /// Because Awake hides, every part starts inactive and only the parts the caller sets
        /// before Show appear.
        /// </summary>
        private void Awake() => Hide();

        private void OnEnable()
        {
            // The lambdas read the action properties at click time, so handlers can be reassigned
            // while the popup is shown.
            _confirmButton.OnClicked += () => OnConfirmButtonClicked?.Invoke();
            _cancelButton.OnClicked += () => OnCancelButtonClicked?.Invoke();
        }

        private void OnDisable()
        {
            // Assigning null drops every subscriber, including the lambdas added in OnEnable, so
            // toggling the object does not stack duplicate handlers.
            _confirmButton.OnClicked = null;
            _cancelButton.OnClicked = null;
        }

        public void Show()
        {
            gameObject.SetActive(true);

            if (_inputField.Active)
            {
                _inputField.ActivateInputField();
            }

            _selectionLayerStack.Push(_selectionLayer);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            _headerText.Active = false;
            _messageText.Active = false;
            _confirmButton.Active = false;
            _cancelButton.Active = false;
            _inputField.Active = false;
            _countdown = 0f;

            // The null check lets Hide run even when no stack has been injected.
            if (_selectionLayerStack != null && _selectionLayerStack.IsLayerOnStack(_selectionLayer))
            {
                _selectionLayerStack.Pop(_selectionLayer);
            }
        }

        public void SetCancelButton(string text)
        {
            var localization = _cancelButton.GetComponentInChildren<UITextMeshLocalization>();
            if (localization != null)
            {
                // A non-empty text disables the child localization component so it cannot replace
                // the given text; an empty text leaves it enabled.
                localization.enabled = string.IsNullOrEmpty(text);
            }
            _cancelButton.Active = true;
            _cancelButton.Text = text;
            // Stored so the countdown can append the remaining seconds to the base label each
            // frame.
            _cancelText = text;
        }

        public void SetConfirmButton(string text)
        {
            var localization = _confirmButton.GetComponentInChildren<UITextMeshLocalization>();
            if (localization != null)
            {
                localization.enabled = string.IsNullOrEmpty(text);
            }
            _confirmButton.Active = true;
            _confirmButton.Text = text;
        }

        public void SetHeader(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                _headerTextContainer.SetActive(false);
                return;
            }

            _headerTextContainer.SetActive(true);
            _headerText.Active = true;
            _headerText.Text = text;
        }

        public void SetMessage(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                _messageText.Active = false;
                return;
            }

            _messageText.Active = true;
            _messageText.Text = text;
        }

        public void SetInputField(string text = "", InputFieldContentType contentType = InputFieldContentType.Standard)
        {
            _inputField.Active = true;
            _inputField.InputFieldValue = text;
            _inputField.SetContentType(contentType);
            _selectionLayer.DefaultSelectable = _inputField.GetSelectable();
        }

        public string GetInputFieldValue() => _inputField.InputFieldValue;

        public void SetCancelTimeout(float countdownSeconds) => _countdown = countdownSeconds;

        private void Update()
        {
            if (_countdown > 0f)
            {
                _countdown -= UnityEngine.Time.deltaTime;
                // Example: with 2.3 seconds left the label shows the cancel text plus a
                // highlighted " (3)". Ceiling keeps the shown number at 1 until the countdown
                // reaches zero.
                _cancelButton.Text = _cancelText + $" ({Math.Ceiling(_countdown).ToString()})".Highlight();
                if (_countdown <= 0f)
                {
                    // This fires once, because the next frame finds _countdown at or below zero
                    // and skips the block.
                    OnCancelButtonClicked?.Invoke();
                }
            }
        }
    }
}
