/*
 * Declares a poolable bug reporter menu opened with a flag for automatic opening. A second
 * interface offers closing, showing a window of an AbstractBugReporterWindow type, showing loading
 * or errors, sending the report, checking description text for search results, setting the header
 * and auto-reporting an issue.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using YouTrackSharp.Issues;

namespace SongsOfConquest.Client.Menu.BugReporting
{
    public interface IBugReporterController : IMenu, IPoolable
    {
        Async Open(bool wasAutomatic);
    }

    public interface IInternalBugReporterController
    {
        void Close();

        T ShowWindow<T>() where T : Windows.AbstractBugReporterWindow;

        void ShowLoading();
        Async ShowError(string message);

        void SendInReport();
        void CheckDescriptionForSearchResults(string message);

        void SetHeader(string text);

        void AutoReportIssue(Issue issue);
    }
}
