using Fennelia.Utilities;

using System;
using System.IO.Compression;
using UnityEngine;
using Fennelia.BugReporter;
using System.Security.Policy;

namespace SongsOfConquest.Client.Menu.BugReporting
{
    public interface IBugReporter
    {
        Action OnReportAboutToEnd { get; set; }

        // The bug report is in its "creation process" (we are filling in the fields here)
        bool IsCurrentlyReporting { get; }

        // Opens a window with all kinds of info required for the bug report (id, OS, device, etc.)
        Async BeginBugReport();

        /// <summary>
        /// Screenshot attached to the report.
        /// </summary>
        Texture2D Screenshot { get; set; }

        void SetTitle(string title);
        string GetTitle();

        void SetNotesAndReproductionSteps(string description);
        void SetExpectedResult(string expectedResult);
        void SetActualResult(string actualResult);

        void SetOccurrence(BugReportOccurrence occurrence);
        void SetReportStrength(BugReportStrength strength);
        void SetSeverity(BugReportSeverity severity);

        void SetExceptionStackTrace(string stackTrace);
        string GetExceptionStackTrace();

        void SetGitBranch(string gitBranch);

        void SetBetaName(string betaName);

        void SetContactEmail(string contactEmail);

        // Defined by the client
        void SetStoreFront(string storeFront);

        // Defined by the client
        void SetLanguage(string language);

        // Used for setting the game config json, OS, OSVer and player's EOS ID
        void SetReportField(string key, string value);

        void AddAttachment(string fileName, BugReporter.AttachmentType type, byte[] content);

        /// <summary>
        /// Pass true when the user cancelled; OnReportAboutToEnd is raised before the report ends.
        /// </summary>
        Async<EndBugReportPayload> EndBugReport(bool didCancel);
    }
}
