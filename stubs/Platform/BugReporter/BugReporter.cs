// Stand-in for the bug reporter's issue tracker: issues live in memory, where search, votes and sent reports all work; encrypted settings are never decoded.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using YouTrackSharp.Issues;

namespace Fennelia.BugReporter
{
    public enum BugReportOccurrence
    {
    }

    public enum BugReportStrength
    {
    }

    public enum BugReportSeverity
    {
    }
}

namespace Fennelia.BugReporter.YouTrack
{
    public interface IIssueRetriever
    {
        Async<ICollection<Issue>> GetIssues(string searchText);
        Async<ICollection<Issue>> GetIssuesFromStackTrace(string stackTrace);
        Async<bool> VoteOnIssue(Issue issue);
    }

    // The tracker itself: every issue filed in this process.
    public static class YouTrackIssueStore
    {
        private static readonly List<Issue> issues = new List<Issue>();

        public static IReadOnlyList<Issue> Issues => issues;

        public static Issue File(string summary, string description, string stackTrace)
        {
            var issue = new Issue { Id = "ISSUE-" + (issues.Count + 1), Summary = summary, Description = description };
            issue.SetField("State", "Submitted");
            issue.SetField("Upvotes", 1);
            if (!string.IsNullOrEmpty(stackTrace))
            {
                issue.SetField("Stack trace", stackTrace);
            }

            issues.Add(issue);
            return issue;
        }
    }

    public class YouTrackIssueRetriever : IIssueRetriever
    {
        // An issue matches when its summary or description holds every word of the search text.
        public Async<ICollection<Issue>> GetIssues(string searchText)
        {
            string[] words = (searchText ?? string.Empty).ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            ICollection<Issue> found = words.Length == 0
                ? new List<Issue>()
                : YouTrackIssueStore.Issues.Where(issue => words.All((issue.Summary + " " + issue.Description).ToLowerInvariant().Contains)).ToList();
            return Async<ICollection<Issue>>.MakePrecompleted(found);
        }

        // An issue matches when its stack trace holds the first line of the given one.
        public Async<ICollection<Issue>> GetIssuesFromStackTrace(string stackTrace)
        {
            string firstLine = (stackTrace ?? string.Empty).Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line.Length > 0);
            ICollection<Issue> found = firstLine == null
                ? new List<Issue>()
                : YouTrackIssueStore.Issues.Where(issue => issue.GetField("Stack trace")?.AsString().Contains(firstLine) == true).ToList();
            return Async<ICollection<Issue>>.MakePrecompleted(found);
        }

        public Async<bool> VoteOnIssue(Issue issue)
        {
            if (issue == null || !YouTrackIssueStore.Issues.Contains(issue))
            {
                return Async<bool>.MakePrecompleted(false);
            }

            Field upvotes = issue.GetField("Upvotes");
            issue.SetField("Upvotes", (upvotes == null ? 0 : upvotes.AsInt32()) + 1);
            return Async<bool>.MakePrecompleted(true);
        }

        public class SemverVersion
        {
            private readonly int[] _parts = new int[3];

            // Reads "major.minor.patch"; missing or non-numeric parts count as 0 and a "-suffix" is ignored.
            public SemverVersion(string version)
            {
                string[] parts = (version ?? string.Empty).Split('-', '+')[0].Split('.');
                for (int i = 0; i < _parts.Length && i < parts.Length; i++)
                {
                    string digits = new string(parts[i].Trim().TakeWhile(char.IsDigit).ToArray());
                    int.TryParse(digits, out _parts[i]);
                }
            }

            public bool IsGreaterThan(SemverVersion other) => CompareTo(other) > 0;

            public bool IsLesserThan(SemverVersion other) => CompareTo(other) < 0;

            private int CompareTo(SemverVersion other)
            {
                for (int i = 0; i < _parts.Length; i++)
                {
                    int comparison = _parts[i].CompareTo(other._parts[i]);
                    if (comparison != 0)
                    {
                        return comparison;
                    }
                }

                return 0;
            }
        }
    }

    [Serializable]
    public class SerializedYouTrackSettings
    {
        public string ServerURL;
        public string Token;
    }

    public static class CryptoUtilities
    {
        // The build's encrypted settings are never decoded here.
        public static string DecryptFromBytes(byte[] cipherText, byte[] key, byte[] initializationVector)
        {
            throw new NotSupportedException("Encrypted build settings are not decoded in this build.");
        }
    }
}
