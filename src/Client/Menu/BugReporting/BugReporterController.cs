/*
 * Runs the bug reporter menu: it opens and closes it, owns every reporter window and switches
 * between them, and steps through a report from start to submission. Open begins a report through
 * IBugReporter and attaches the last recorded stack trace. CheckIfKnown then picks the first
 * window. One matching known issue gets an automatic vote, several are listed, and none leads to
 * the describe window for automatic opens or the bug-or-feedback choice otherwise. Windows call
 * back through IInternalBugReporterController to move on. Close completes the pending Open,
 * releases input and the selection layer, hides every window and ends any report still in
 * progress.
 */
using System.Collections.Generic;
using System.Linq;
using Analytics.Events;
using Bitwave.Core;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.BugReporting.Windows;
using SongsOfConquest.Client.UI;
using TMPro;
using Fennelia.BugReporter.YouTrack;
using Fennelia.Client.InputManagement;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

#nullable enable

namespace SongsOfConquest.Client.Menu.BugReporting
{
    public class BugReporterController : MonoInstaller<BugReporterController>, IBugReporterController, IInternalBugReporterController
    {
        /// <summary>
        /// Static so it can be set outside this menu; when it holds text at the moment a report has
        /// begun, it is attached to the report. Nothing here clears it.
        /// </summary>
        public static string? LastKnownStacktrace;

        [SerializeField] private Transform _topLevelContainer;
        [SerializeField] private UITransform _menuContainer;
        [SerializeField] private UIButton _closeButton;
        [SerializeField] private UIButton _gamepadCloseButton;
        [SerializeField] private UITextMesh _headerText;

        [SerializeField] private UITransform _background;
        [SerializeField] private UIImage _blocker;

        [SerializeField] private BugReporterLoadingWindow _loadingWindow = null!;
        [SerializeField] private BugReporterErrorWindow _errorWindow = null!;
        [SerializeField] private BugReporterBugOrFeedbackWindow _bugsOrFeedbackWindow = null!;
        [SerializeField] private BugReporterComposeIssueWindow _composeIssueWindow = null!;
        [SerializeField] private BugReporterDescribeIssueWindow _describeIssueWindow = null!;
        [SerializeField] private BugReporterFeedbackWindow _feedbackWindow = null!;
        [SerializeField] private BugReporterListSearchResultWindow _listSearchResultWindow = null!;
        [SerializeField] private BugReporterThankYouWindow _thankYouWindow = null!;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [Inject] private IBugReporter _bugReporter = null!;
        [Inject] private IIssueRetriever _issueRetriever = null!;
        [Inject] private IInputManager _inputManager = null!;
        [Inject] private IApplicationEvents _applicationEvents = null!;
        [Inject] private IUISelectionLayerStack _selectionLayerStack = null!;
        [Inject] private Settings.IClientSettings _clientSettings = null!;

        private Async? _currentOpenAsync;
        private bool _wasAutomatic;

        private AbstractBugReporterWindow? _currentWindow;

        public override void InstallBindings()
        {
            Container.Bind<IMenu>().FromComponentInHierarchy().AsSingle();
            Container.Bind<IBugReporterController>().FromComponentInHierarchy().AsSingle();
        }

        public bool ShowOnStart => false;

        public bool Active
        {
            get => _menuContainer.Active;
            set => _menuContainer.Active = value;
        }

        public void OnOpened() { Active = true; }
        public void OnClosed() { Active = false; }

        /// <summary>
        /// Keyed by exact window type, so ShowWindow&lt;T&gt; works only for the eight types added
        /// in Awake; any other T throws KeyNotFoundException.
        /// </summary>
        private Dictionary<System.Type, AbstractBugReporterWindow> _windowLookup = null!;

        private void Awake ()
        {
            _windowLookup = new Dictionary<System.Type, AbstractBugReporterWindow>
            {
                { typeof (BugReporterLoadingWindow), _loadingWindow },
                { typeof (BugReporterErrorWindow), _errorWindow },

                { typeof (BugReporterBugOrFeedbackWindow), _bugsOrFeedbackWindow },
                { typeof (BugReporterComposeIssueWindow), _composeIssueWindow },
                { typeof (BugReporterDescribeIssueWindow), _describeIssueWindow },
                { typeof (BugReporterFeedbackWindow), _feedbackWindow },
                { typeof (BugReporterListSearchResultWindow), _listSearchResultWindow },
                { typeof (BugReporterThankYouWindow), _thankYouWindow }
            };

            // Close runs after the lookup is built because it hides every window in it, which
            // starts the menu in its closed state.
            Close();
            
            _closeButton.OnClicked += Close;
            // When one button serves both roles, it is subscribed once, so a click does not call
            // Close twice.
            if (_closeButton != _gamepadCloseButton)
            {
                _gamepadCloseButton.OnClicked += Close;
            }
        }

        private void OnDestroy()
        {
            // Assigning null drops every handler on the buttons, not just Close.
            _closeButton.OnClicked = null;
            _gamepadCloseButton.OnClicked = null;
        }

        /// <summary>
        /// Guards against pushing the selection layer and adding the input callbacks a second time.
        /// </summary>
        private bool _registeredInput = false;
        public Async Open(bool wasAutomatic)
        {
            // Already being opened
            if (_currentOpenAsync != null)
            {
                // A second Open while one is pending gets an already-completed Async, and its
                // wasAutomatic value is ignored.
                return Async.MakePrecompleted();
            }

            _currentOpenAsync = new Async();
            _wasAutomatic = wasAutomatic;

            if (!_registeredInput)
            {
                _selectionLayerStack.Push(_selectionLayer);
                _inputManager.AddInputCallback(InputLevel.System, InputActions.UI.ExitMenu, Close);

                // Cancel closes the menu only when the mode at open time is not gamepad; with a
                // gamepad only ExitMenu closes it.
                if (_inputManager.CurrentInputMode != InputMode.Gamepad)
                {
                    _inputManager.AddInputCallback(InputLevel.System, InputActions.UI.Cancel, Close);
                }

                _registeredInput = true;
            }

            // The stack trace, the backdrop and the known-issue check wait until the report has
            // begun, so CheckIfKnown can read the attached stack trace.
            _bugReporter.BeginBugReport().Wait(() =>
            {
                if (!string.IsNullOrEmpty(LastKnownStacktrace))
                {
                    _bugReporter.SetExceptionStackTrace(LastKnownStacktrace);
                }

                _background.Active = true;
                _blocker.Alpha = 0.75f;

                CheckIfKnown();
            });

            // Moving the container last among its siblings makes it draw above the other UI.
            _topLevelContainer.SetAsLastSibling();

            // Exactly one close button is shown, chosen by the input mode at the time of opening.
            _closeButton.gameObject.SetActive(_inputManager.CurrentInputMode != InputMode.Gamepad);
            _gamepadCloseButton.gameObject.SetActive(_inputManager.CurrentInputMode == InputMode.Gamepad);

            return _currentOpenAsync;
        }

        public void Close()
        {
            // Completing the pending Async lets whoever awaited Open continue once the menu
            // closes.
            _currentOpenAsync?.Complete();
            _currentOpenAsync = null;
            _currentOpenAsync = null;

            if (_registeredInput)
            {
                _selectionLayerStack.Pop(_selectionLayer);
                _inputManager.Unregister(this);

                _registeredInput = false;
            }

            _background.Active = false;
            _blocker.Alpha = 0;

            // Every window is reset to the origin and hidden, not just the current one;
            // _currentWindow is kept, so the next ShowWindow hides it again.
            foreach (var keyValue in _windowLookup)
            {
                keyValue.Value.transform.localPosition = Vector3.zero;
                keyValue.Value.Hide();
            }

            // Closing before submission ends the report in progress with true, whereas
            // SendInReport ends it with false.
            if(_bugReporter.IsCurrentlyReporting)
                _bugReporter.EndBugReport(true);
        }

        public T ShowWindow<T>() where T : AbstractBugReporterWindow
        {
            if (_currentWindow != null)
            {
                _currentWindow.Hide();
            }

            var type = typeof(T);
            _currentWindow = _windowLookup[type];

            _currentWindow.Show(this);

            // The window's default control becomes the layer's default and is selected at once, so
            // gamepad navigation starts on it.
            if (_currentWindow.DefaultSelectable != null)
            {
                _selectionLayer.DefaultSelectable = _currentWindow.DefaultSelectable;
                _currentWindow.DefaultSelectable.Select();
            }

            return _currentWindow as T;
        }

        public void ShowLoading()
        {
            ShowWindow<BugReporterLoadingWindow>();
        }

        public Async ShowError(string message)
        {
            // The analytics error event is sent before the window is shown; the returned Async
            // comes from the error window.
            _applicationEvents.BugReportError(message);
            return ShowWindow<BugReporterErrorWindow>().ShowMessage(message);
        }

        public void SendInReport()
        {
            ShowWindow<BugReporterLoadingWindow>();

            // On success the thank-you window is shown and BugReported(false) is sent; on failure
            // the error is shown, and the menu closes once that error's Async completes.
            _bugReporter.EndBugReport(false).Wait((payload) =>
            {
                if (payload.Success)
                {
                    ShowWindow<BugReporterThankYouWindow>();
                    _applicationEvents.BugReported(false);
                }
                else
                {
                    ShowError(payload.ErrorMessage).Wait(Close);
                }
            });
        }

        /// <summary>
        /// Open ignores the returned Async; it completes after the first window for the report has
        /// been chosen.
        /// </summary>
        private Async CheckIfKnown()
        {
            var async = new Async();

            ShowLoading();

            var stackTrace = _bugReporter.GetExceptionStackTrace();
            if (string.IsNullOrEmpty(stackTrace))
            {
                NoExceptionShow();
                async.Complete();
                return async;
            }

            _issueRetriever.GetIssuesFromStackTrace(stackTrace).Wait(collection =>
            {
                // For example, one matching issue is voted on at once, three are listed for the
                // user, and zero falls back to the same windows as a report with no stack trace.
                if (collection.Count == 1)
                {
                    AutoReportIssue(collection.First());
                }
                else if (collection.Count > 0)
                {
                    ShowWindow<BugReporterListSearchResultWindow>().ListResults(collection);
                }
                else
                {
                    NoExceptionShow();
                }
                
                async.Complete();
            });

            return async;

            void NoExceptionShow()
            {
                if (_wasAutomatic)
                {
                    ShowWindow<BugReporterDescribeIssueWindow>();
                }
                else
                {
                    ShowWindow<BugReporterBugOrFeedbackWindow>();
                }
            }
        }

        public void AutoReportIssue(YouTrackSharp.Issues.Issue issue)
        {
            // The thank-you window and BugReported(true) follow whatever the vote result is.
            _issueRetriever.VoteOnIssue(issue).Wait(success =>
            {
                ShowWindow<BugReporterThankYouWindow>();
                _applicationEvents.BugReported(true);
            });
        }

        /// <summary>
        /// The text becomes the report title, and then it is used as the search query for existing
        /// issues.
        /// </summary>
        public void CheckDescriptionForSearchResults(string message)
        {
            ShowLoading();

            _bugReporter.SetTitle(message);

            _issueRetriever.GetIssues(message).Wait(collection =>
            {
                // Any match is listed first so the user can pick an existing issue; with no match
                // the user goes on to compose a new one.
                if (collection.Count > 0)
                {
                    ShowWindow<BugReporterListSearchResultWindow>().ListResults(collection);
                }
                else
                {
                    ShowWindow<BugReporterComposeIssueWindow>();
                }
            });
        }

        public void SetHeader(string text)
        {
            _headerText.text = text;
        }
    }
}
