/*
 * Lets the user choose between reporting a bug and giving feedback. The bug button leads to the
 * describe-issue window and the feedback button to the feedback window, both through the base
 * class's forwarding to the controller. Each time it is shown, it refreshes the header,
 * description, button labels and example texts from localization. It also shows a disclaimer only
 * while an adventure game is running on a map that is not found among the normal levels. Button
 * handlers are added in Awake and cleared in OnDestroy.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    public class BugReporterBugOrFeedbackWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _descriptionText = null!;

        [SerializeField] private UIButton _bugButton = null!;
        [SerializeField] private UITextMesh _bugExample = null!;
        [SerializeField] private UIButton _feedbackButton = null!;
        [SerializeField] private UITextMesh _feedbackExample = null!;
        
        [SerializeField] private UITextMesh _disclaimerText = null!;

        [Inject] private ILocalizationHandler _localization = null!;
        [Inject] private Fennelia.Networking.ILavaNetManager _lavaNetManager = null!;
        [Inject] private InternalLevelSerializer _internalLevelSerializer = null!;

        private void Awake()
        {
            _bugButton.OnClicked += Bug;
            _feedbackButton.OnClicked += Feedback;
        }

        private void OnDestroy()
        {
            _bugButton.OnClicked = null;
            _feedbackButton.OnClicked = null;
        }

        private void Bug()
        {
            ShowWindow<BugReporterDescribeIssueWindow>();
        }

        private void Feedback()
        {
            ShowWindow<BugReporterFeedbackWindow>();
        }

        protected override void OnShown()
        {
            SetHeader(_localization.GetText("BugReporter/BugOrFeedback/Header"));
            _descriptionText.Text = _localization.GetText("BugReporter/BugOrFeedback/Description");

            _bugButton.Text = _localization.GetText("Common/BugReporter/Bug");
            // The examples are wrapped in quotes and italic rich-text tags around the localized
            // text.
            _bugExample.Text = "<i>\"" + _localization.GetText("BugReporter/BugOrFeedback/BugExample") + "\"</i>";
            
            _feedbackButton.Text = _localization.GetText("BugReporter/BugOrFeedback/FeedbackButton");
            _feedbackExample.Text = "<i>\"" + _localization.GetText("BugReporter/BugOrFeedback/FeedbackExample") + "\"</i>";

            if (IsCustomMap())
            {
                _disclaimerText.gameObject.SetActive(true);
                _disclaimerText.Text = _localization.GetText("BugReporter/BugOrFeedback/Disclaimer");
            }
            else
            {
                _disclaimerText.gameObject.SetActive(false);
            }
        }

        private bool IsCustomMap()
        {
            // With no current game, or no adventure facade in its client context, the map is not
            // treated as custom.
            if (_lavaNetManager.currentGame?.client.Context.GetInstance<Client.Gamestate.IClientAdventureFacade>() is null)
                return false;

            // A map counts as custom when its path name is not found among the normal levels known
            // to InternalLevelSerializer.
            return !_internalLevelSerializer.Exists(LevelType.Normal, _lavaNetManager.currentGame.client.Context.GetInstance<Client.Gamestate.IClientAdventureFacade>().Level.GetMap().Metadata.PathName);
        }
    }
}
