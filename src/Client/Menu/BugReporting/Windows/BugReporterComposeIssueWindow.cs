/*
 * Collects the last three parts of a new bug report and sends it. Each time the window is shown,
 * OnShown relabels the fields and empties them, so a reopened window starts blank. The send button
 * pushes the three typed values into the shared bug reporter and then hands off to the base
 * window's SendInReport.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    /// <summary>
    /// Last step of a new bug report: the steps to reproduce, the expected and the actual result
    /// go into the report, which is then sent.
    /// </summary>
    public class BugReporterComposeIssueWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _titleText;
        [SerializeField] private UITextMeshInputField _reproductionStepsField;
        [SerializeField] private UITextMeshInputField _expectedResultField;
        [SerializeField] private UITextMeshInputField _actualResultField;
        [SerializeField] private UIButton _sendButton;

        [Inject] private ILocalizationHandler _localization;
        [Inject] private IBugReporter _bugReporter;

        private void Awake()
        {
            _sendButton.OnClicked += HandleSendClicked;
        }

        private void OnDestroy()
        {
            // Assigning null drops every handler on the button, not only HandleSendClicked.
            _sendButton.OnClicked = null;
        }

        protected override void OnShown()
        {
            SetHeader(_localization.GetText("BugReporter/ComposeIssue/Header"));
            // The title was set from the summary typed in the describe step.
            _titleText.Text = _bugReporter.GetTitle();

            // Text is the field's label, while InputFieldValue, set below, holds what the player
            // types.
            _reproductionStepsField.Text = _localization.GetText("BugReporter/ComposeIssue/ReproductionSteps");
            _expectedResultField.Text = _localization.GetText("BugReporter/ComposeIssue/ExpectedResult");
            _actualResultField.Text = _localization.GetText("BugReporter/ComposeIssue/ActualResult");
            _reproductionStepsField.InputFieldValue = string.Empty;
            _expectedResultField.InputFieldValue = string.Empty;
            _actualResultField.InputFieldValue = string.Empty;

            _sendButton.Text = _localization.GetText("Common/BugReporter/SubmitButton");
        }

        /// <summary>
        /// Nothing here gates sending: empty or whitespace-only fields are passed on untrimmed.
        /// </summary>
        private void HandleSendClicked()
        {
            _bugReporter.SetNotesAndReproductionSteps(_reproductionStepsField.InputFieldValue);
            _bugReporter.SetExpectedResult(_expectedResultField.InputFieldValue);
            _bugReporter.SetActualResult(_actualResultField.InputFieldValue);

            SendInReport();
        }
    }
}
