using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    /// <summary>
    /// Shows what went wrong; the Async from ShowMessage completes when the player confirms or the
    /// window is hidden some other way.
    /// </summary>
    public class BugReporterErrorWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _messageText;
        [SerializeField] private UIButton _okButton;

        [Inject] private ILocalizationHandler _localization;

        private Async _messageAsync;

        private void Awake()
        {
            _okButton.OnClicked += HandleOkClicked;
        }

        private void OnDestroy()
        {
            _okButton.OnClicked = null;
        }

        public Async ShowMessage(string message)
        {
            SetHeader(_localization.GetText("BugReporter/Error/Header"));
            _messageText.Text = message;
            _okButton.Text = _localization.GetText("Common/Close");

            _messageAsync = new Async();
            return _messageAsync;
        }

        protected override void OnHidden()
        {
            CompleteMessage();
        }

        private void HandleOkClicked()
        {
            CompleteMessage();
        }

        private void CompleteMessage()
        {
            // Cleared first, so a continuation that closes the reporter, and so hides this
            // window, does not complete it a second time.
            var async = _messageAsync;
            _messageAsync = null;
            async?.Complete();
        }
    }
}
