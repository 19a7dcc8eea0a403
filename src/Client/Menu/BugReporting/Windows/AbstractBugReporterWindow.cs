/*
 * Base for every bug reporter window: it shows or hides the window's object and runs subclass
 * hooks. It implements the same controller interface as the menu and forwards every call to the
 * controller it was given in Show. Windows can therefore move to other windows, show errors or
 * submit without holding a controller of their own. Show stores the controller before activating
 * the object and calling OnShown, so overrides of OnShown can already use the forwarded calls.
 * Hide deactivates first and then calls OnHidden. _controller is set only by Show.
 */
using Fennelia.Utilities;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    public abstract class AbstractBugReporterWindow : MonoBehaviour, IInternalBugReporterController
    {
        [SerializeField] private Selectable _defaultSelectable;

        private IInternalBugReporterController _controller = null!;

        public Selectable DefaultSelectable => _defaultSelectable;

        public void Show(IInternalBugReporterController controller)
        {
            _controller = controller;
            gameObject.SetActive(true);
            OnShown();
        }

        protected virtual void OnShown() { }

        public void Hide()
        {
            gameObject.SetActive(false);
            OnHidden();
        }

        protected virtual void OnHidden() { }

        public void Close()
        {
            _controller.Close();
        }

        public T ShowWindow<T>() where T : AbstractBugReporterWindow
        {
            return _controller.ShowWindow<T>();
        }
        
        public void ShowLoading()
        {
            _controller.ShowLoading();
        }
        
        public Async ShowError(string message)
        {
            return _controller.ShowError(message);
        }
        
        public void SendInReport()
        {
            _controller.SendInReport();
        }
        
        public void CheckDescriptionForSearchResults(string message)
        {
            _controller.CheckDescriptionForSearchResults(message);
        }
        
        public void SetHeader(string text)
        {
            _controller.SetHeader(text);
        }

        public void AutoReportIssue(YouTrackSharp.Issues.Issue issue)
        {
            _controller.AutoReportIssue(issue);
        }
    }
}
