/*
 * Takes the one-line summary of a bug report. The next button starts disabled on every show and
 * then follows the summary field as it changes. A click passes the trimmed summary to the base
 * window's CheckDescriptionForSearchResults.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    /// <summary>
    /// First step of a bug report: a one-line summary, which becomes the report title and the
    /// search for issues already known.
    /// </summary>
    public class BugReporterDescribeIssueWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private UITextMeshInputField _summaryField;
        [SerializeField] private UIButton _nextButton;

        [Inject] private ILocalizationHandler _localization;

        private void Awake()
        {
            _nextButton.OnClicked += HandleNextClicked;
            _summaryField.OnInputFieldChanged += HandleSummaryChanged;
        }

        private void OnDestroy()
        {
            _nextButton.OnClicked = null;
            _summaryField.OnInputFieldChanged -= HandleSummaryChanged;
        }

        protected override void OnShown()
        {
            SetHeader(_localization.GetText("BugReporter/DescribeIssue/Header"));
            _descriptionText.Text = _localization.GetText("BugReporter/DescribeIssue/Description");
            _summaryField.Text = _localization.GetText("BugReporter/DescribeIssue/Summary");
            _summaryField.InputFieldValue = string.Empty;
            _nextButton.Text = _localization.GetText("BugReporter/DescribeIssue/Next");
            // Starts disabled to match the emptied field; HandleSummaryChanged enables it once
            // non-blank text is typed.
            _nextButton.Interactable = false;
        }

        private void HandleSummaryChanged(IUITextMeshInputField field)
        {
            _nextButton.Interactable = !string.IsNullOrWhiteSpace(field.InputFieldValue);
        }

        private void HandleNextClicked()
        {
            // The null-conditional keeps a null value from throwing, and the check below repeats
            // the button's rule. A summary of "   " trims to empty and nothing happens, while "
            // crash on load  " is passed on as "crash on load".
            string summary = _summaryField.InputFieldValue?.Trim();
            if (string.IsNullOrEmpty(summary))
                return;

            CheckDescriptionForSearchResults(summary);
        }
    }
}
