/*
 * Sends player feedback through the same bug reporter as a bug report, without the search for
 * known issues. Both input fields report changes to one handler, which keeps the send button in
 * step with their contents. OnShown empties the fields and disables the button each time the
 * window appears. Sending stores the trimmed title and the untrimmed feedback text, then calls the
 * base window's SendInReport.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    /// <summary>
    /// Feedback goes out as a report of its own, with a title and the feedback text, and skips
    /// the search for known issues.
    /// </summary>
    public class BugReporterFeedbackWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private UITextMeshInputField _titleField;
        [SerializeField] private UITextMeshInputField _feedbackField;
        [SerializeField] private UIButton _sendButton;

        [Inject] private ILocalizationHandler _localization;
        [Inject] private IBugReporter _bugReporter;

        private void Awake()
        {
            _sendButton.OnClicked += HandleSendClicked;
            // Both fields share HandleFieldChanged, which reads both values itself, so it does not
            // use the field passed in.
            _titleField.OnInputFieldChanged += HandleFieldChanged;
            _feedbackField.OnInputFieldChanged += HandleFieldChanged;
        }

        private void OnDestroy()
        {
            _sendButton.OnClicked = null;
            _titleField.OnInputFieldChanged -= HandleFieldChanged;
            _feedbackField.OnInputFieldChanged -= HandleFieldChanged;
        }

        protected override void OnShown()
        {
            SetHeader(_localization.GetText("BugReporter/Feedback/Header"));
            _descriptionText.Text = _localization.GetText("BugReporter/Feedback/Description");
            _titleField.Text = _localization.GetText("BugReporter/Feedback/Title");
            _feedbackField.Text = _localization.GetText("BugReporter/Feedback/Feedback");
            _titleField.InputFieldValue = string.Empty;
            _feedbackField.InputFieldValue = string.Empty;

            _sendButton.Text = _localization.GetText("Common/BugReporter/SubmitButton");
            // Disabled on show to match the emptied fields.
            _sendButton.Interactable = false;
        }

        private void HandleFieldChanged(IUITextMeshInputField field)
        {
            // Both a title and some feedback are needed before it can be sent.
            _sendButton.Interactable = !string.IsNullOrWhiteSpace(_titleField.InputFieldValue)
                                       && !string.IsNullOrWhiteSpace(_feedbackField.InputFieldValue);
        }

        private void HandleSendClicked()
        {
            // Trim never meets a null title here, because the button is enabled only by
            // HandleFieldChanged and only once the title holds non-whitespace text. Only the title
            // is trimmed; the feedback keeps its leading and trailing whitespace.
            _bugReporter.SetTitle(_titleField.InputFieldValue.Trim());
            _bugReporter.SetNotesAndReproductionSteps(_feedbackField.InputFieldValue);

            SendInReport();
        }
    }
}
