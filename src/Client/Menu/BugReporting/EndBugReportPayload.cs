/*
 * Carries a bug report's end result: success, cancellation and an error message.
 */
namespace SongsOfConquest.Client.Menu.BugReporting
{
    public struct EndBugReportPayload
    {
        public bool Success;
        public bool DidCancel;
        public string ErrorMessage;
    }
}
