using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    /// <summary>
    /// Shown while the reporter waits on a search or a send; it has nothing to press.
    /// </summary>
    public class BugReporterLoadingWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _loadingText;

        [Inject] private ILocalizationHandler _localization;

        protected override void OnShown()
        {
            _loadingText.Text = _localization.GetText("BugReporter/Loading/Description");
        }
    }
}
