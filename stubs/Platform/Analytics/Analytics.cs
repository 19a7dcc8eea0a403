// Stand-in for the analytics service: events are recorded in memory (none after opting out, which the player's prefs keep), nothing is sent.
using System.Collections.Generic;
using Fennelia.Analytics;

namespace Fennelia.Analytics
{
    public interface ILavaAnalytics
    {
        bool HasOptedOut { get; }
        string PrivacyURL { get; }

        void OptOut();
    }

    public class LavaAnalytics : ILavaAnalytics
    {
        public LavaAnalytics(string privacyURL = "")
        {
            PrivacyURL = privacyURL;
        }

        private const string OptedOutKey = "Analytics/OptedOut";

        public bool HasOptedOut => UnityEngine.PlayerPrefs.GetInt(OptedOutKey) == 1;

        public string PrivacyURL { get; }

        public void OptOut()
        {
            UnityEngine.PlayerPrefs.SetInt(OptedOutKey, 1);
            UnityEngine.PlayerPrefs.Save();
        }
    }
}

namespace Analytics.Events
{
    public interface IModEvents
    {
        void MapOfTheWeek(string modId, string action);
    }

    public interface IApplicationEvents
    {
        void BugReportError(string message);
        void BugReported(bool automatic);
    }

    public class AnalyticsEventRecorder : IModEvents, IApplicationEvents
    {
        private readonly ILavaAnalytics _analytics;
        private readonly List<string> _events = new List<string>();

        public AnalyticsEventRecorder(ILavaAnalytics analytics = null)
        {
            _analytics = analytics;
        }

        public IReadOnlyList<string> Events => _events;

        public void MapOfTheWeek(string modId, string action) => Record("MapOfTheWeek", "modId=" + modId, "action=" + action);

        public void BugReportError(string message) => Record("BugReportError", "message=" + message);

        public void BugReported(bool automatic) => Record("BugReported", "automatic=" + automatic);

        private void Record(string name, params string[] values)
        {
            if (_analytics != null && _analytics.HasOptedOut)
            {
                return;
            }

            _events.Add(name + " " + string.Join(" ", values));
        }
    }
}
