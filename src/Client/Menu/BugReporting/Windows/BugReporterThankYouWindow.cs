/*
 * Shows a localized thank-you header, description and close button, refreshing the text on each
 * OnShown; the button's Close handler is attached once in Awake.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    public class BugReporterThankYouWindow : AbstractBugReporterWindow
    {
        [Inject]
        private ILocalizationHandler _localization;

        [SerializeField]
        private UITextMesh _descriptionText;
        [SerializeField]
        private UIButton _button;

        private void Awake()
        {
            _button.OnClicked += Close;
        }

        private void OnDestroy()
        {
            // Assigning null removes every handler on the button, not only Close.
            _button.OnClicked = null;
        }

        protected override void OnShown()
        {
            SetHeader(_localization.GetText("BugReporter/ThankYou/Header"));
            _descriptionText.Text = _localization.GetText("BugReporter/ThankYou/Description");
            _button.Text = _localization.GetText("Common/Close");
        }
    }
}
