// Stand-in for the cloud user reporting client: reports are built and kept in memory, and sending one files it with the in-memory issue tracker.
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.BugReporter;
using Fennelia.BugReporter.YouTrack;
using Fennelia.Utilities;
using Unity.Cloud.UserReporting.Client;
using UnityEngine;

namespace Unity.Cloud.UserReporting
{
    public enum UserReportEventLevel
    {
        Warning,
        Error
    }

    public struct UserReportEvent
    {
        public UserReportEventLevel Level;
        public string Message;
    }

    public struct UserReportNamedValue
    {
        public string Name;
        public string Value;
    }

    public struct UserReportScreenshot
    {
        public int Width;
        public int Height;
        public string DataBase64;
    }

    public struct UserReportAttachment
    {
        public UserReportAttachment(string name, string contentType, byte[] data)
        {
            Name = name;
            ContentType = contentType;
            DataBase64 = Convert.ToBase64String(data ?? Array.Empty<byte>());
        }

        public string Name { get; }
        public string ContentType { get; }
        public string DataBase64 { get; }
    }

    public class UserReport
    {
        public string Summary { get; set; }
        public string NotesAndReproductionSteps { get; set; }
        public string ExpectedResult { get; set; }
        public string ActualResult { get; set; }
        public string ExceptionStackTrace { get; set; }
        public BugReportOccurrence Occurrence { get; set; }
        public BugReportStrength ReportStrength { get; set; }
        public BugReportSeverity Severity { get; set; }
        public string GameVersion { get; set; }
        public string GitBranchName { get; set; }
        public string BetaName { get; set; }
        public string ContactEmail { get; set; }
        public string StoreFront { get; set; }
        public string Language { get; set; }
        public UserReportScreenshot Thumbnail { get; set; }
        public List<UserReportScreenshot> Screenshots { get; } = new List<UserReportScreenshot>();
        public List<UserReportNamedValue> Fields { get; } = new List<UserReportNamedValue>();
        public List<UserReportAttachment> Attachments { get; } = new List<UserReportAttachment>();
    }
}

namespace Unity.Cloud.UserReporting.Client
{
    public class UserReportingClientConfiguration
    {
        public int MaximumEventCount { get; set; }
        public int MaximumMeasureCount { get; set; }
        public int FramesPerMeasure { get; set; }
        public int MaximumScreenshotCount { get; set; }
    }

    public class UserReportingClient
    {
        private readonly UserReportingClientConfiguration _configuration;
        private readonly List<UserReportEvent> _events = new List<UserReportEvent>();
        private readonly List<UserReportScreenshot> _screenshots = new List<UserReportScreenshot>();
        private readonly List<(int width, int height, Action<UserReportScreenshot> callback)> _pendingScreenshots = new List<(int, int, Action<UserReportScreenshot>)>();
        private readonly List<UserReport> _sentReports = new List<UserReport>();

        public UserReportingClient(UserReportingClientConfiguration configuration)
        {
            _configuration = configuration ?? new UserReportingClientConfiguration();
            Application.logMessageReceived += HandleLogMessage;
        }

        public bool IsSelfReporting { get; set; }

        // Warnings and errors logged since the client was made, the oldest dropped past MaximumEventCount.
        public IReadOnlyList<UserReportEvent> Events => _events;

        public IReadOnlyList<UserReport> SentReports => _sentReports;

        // Taken at the end of the frame; the engine stand-in renders no pixels, so the image data stays empty.
        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback)
        {
            _pendingScreenshots.Add((maximumWidth, maximumHeight, callback));
        }

        /// <summary>
        /// The report carries only the kept screenshots and never the logged Events; Unity's client
        /// also fills in the report's events, measures and device metadata.
        /// </summary>
        public void CreateUserReport(Action<UserReport> callback)
        {
            var report = new UserReport();
            report.Screenshots.AddRange(_screenshots);
            if (_screenshots.Count > 0)
            {
                report.Thumbnail = _screenshots[_screenshots.Count - 1];
            }

            callback?.Invoke(report);
        }

        /// <summary>
        /// The callback always gets true; Unity's client uploads the report to the cloud user
        /// reporting service and passes false when the upload fails.
        /// </summary>
        public void SendUserReport(UserReport userReport, Action<bool, UserReport> callback, IAsyncTaskProcessor taskProcessor = null)
        {
            _sentReports.Add(userReport);
            YouTrackIssueStore.File(userReport.Summary, userReport.NotesAndReproductionSteps, userReport.ExceptionStackTrace);

            if (taskProcessor == null)
            {
                callback?.Invoke(true, userReport);
                return;
            }

            taskProcessor.WaitForNextFrame().Wait(() => callback?.Invoke(true, userReport));
        }

        public void UpdateOnEndOfFrame()
        {
            if (_pendingScreenshots.Count == 0)
            {
                return;
            }

            var pending = _pendingScreenshots.ToArray();
            _pendingScreenshots.Clear();
            foreach (var (maximumWidth, maximumHeight, callback) in pending)
            {
                float scale = Mathf.Min(1f, Mathf.Min((float)maximumWidth / Screen.width, (float)maximumHeight / Screen.height));
                var screenshot = new UserReportScreenshot
                {
                    Width = Mathf.RoundToInt(Screen.width * scale),
                    Height = Mathf.RoundToInt(Screen.height * scale),
                    DataBase64 = string.Empty
                };

                _screenshots.Add(screenshot);
                while (_screenshots.Count > Mathf.Max(0, _configuration.MaximumScreenshotCount))
                {
                    _screenshots.RemoveAt(0);
                }

                callback?.Invoke(screenshot);
            }
        }

        // A replaced client stops listening to the log.
        internal void Detach()
        {
            Application.logMessageReceived -= HandleLogMessage;
        }

        private void HandleLogMessage(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Log)
            {
                return;
            }

            _events.Add(new UserReportEvent
            {
                Level = type == LogType.Warning ? UserReportEventLevel.Warning : UserReportEventLevel.Error,
                Message = message
            });

            while (_events.Count > Mathf.Max(0, _configuration.MaximumEventCount))
            {
                _events.RemoveAt(0);
            }
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    public static class UnityUserReporting
    {
        private static UserReportingClient currentClient;

        public static UserReportingClient CurrentClient => currentClient ??= new UserReportingClient(new UserReportingClientConfiguration());

        // The build settings arrive encrypted and are never decoded, so they are not kept.
        public static void Configure(UserReportingClientConfiguration configuration, byte[][] buildSettings)
        {
            currentClient?.Detach();
            currentClient = new UserReportingClient(configuration);
        }
    }

    // Drives the current client once per frame: its end-of-frame work runs after the frame's rendering.
    public class UnityUserReportingUpdater : IEnumerator
    {
        private int _step;

        public object Current { get; private set; }

        public bool MoveNext()
        {
            switch (_step++)
            {
                case 0:
                    Current = new WaitForEndOfFrame();
                    return true;
                case 1:
                    UnityUserReporting.CurrentClient.UpdateOnEndOfFrame();
                    Current = null;
                    return false;
                default:
                    return false;
            }
        }

        public void Reset()
        {
            _step = 0;
            Current = null;
        }
    }
}
