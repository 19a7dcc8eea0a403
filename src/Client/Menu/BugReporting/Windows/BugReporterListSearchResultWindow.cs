/*
 * Shows the known issues found for a report as a pooled list of entries. ListResults relabels the
 * window and fills the list, reusing entries from a pool created on its first call. Both a click
 * and a submit on an entry go to the base window's AutoReportIssue. The pool unhooks entries from
 * those events whenever it despawns them, which happens when the list is refilled, when the window
 * hides and when it is destroyed.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using YouTrackSharp.Issues;
using Zenject;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    /// <summary>
    /// Lists the known issues that match the report. Picking one adds the player's vote to it;
    /// the other button goes on to a new report.
    /// </summary>
    public class BugReporterListSearchResultWindow : AbstractBugReporterWindow
    {
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private BugReporterSearchResultEntry _entryPrefab;
        [SerializeField] private Transform _entryParent;
        [SerializeField] private UIButton _newReportButton;

        [Inject] private ILocalizationHandler _localization;
        [Inject] private DiContainer _container;

        private SimpleGameObjectPool<BugReporterSearchResultEntry> _entryPool;

        private void Awake()
        {
            _newReportButton.OnClicked += HandleNewReportClicked;
        }

        private void OnDestroy()
        {
            _newReportButton.OnClicked = null;
            if (_entryPool != null)
            {
                // DespawnAll runs before the despawn handler is removed, so every live entry is
                // still unhooked from AutoReportIssue.
                _entryPool.DespawnAll();
                _entryPool.OnDespawned -= HandleEntryDespawned;
            }
        }

        public void ListResults(ICollection<Issue> issues)
        {
            SetHeader(_localization.GetText("BugReporter/SearchResults/Header"));
            _descriptionText.Text = _localization.GetText("BugReporter/SearchResults/Description");
            _newReportButton.Text = _localization.GetText("BugReporter/SearchResults/NewReport");

            // Made on first use: the container is injected after the scene objects wake.
            if (_entryPool == null)
            {
                _entryPool = new SimpleGameObjectPool<BugReporterSearchResultEntry>(_entryPrefab, _entryParent, _container);
                _entryPool.OnDespawned += HandleEntryDespawned;
            }

            // Despawning first empties the previous list. An empty collection leaves only the new
            // report button.
            _entryPool.DespawnAll();
            foreach (Issue issue in issues)
            {
                BugReporterSearchResultEntry entry = _entryPool.Spawn();
                entry.SetIssue(issue);
                // Pooled entries are reused. Without the unhooking in HandleEntryDespawned, a
                // respawned entry would call AutoReportIssue once for each time it had been shown.
                entry.OnClicked += AutoReportIssue;
                entry.OnSubmitted += AutoReportIssue;
            }
        }

        protected override void OnHidden()
        {
            _entryPool?.DespawnAll();
        }

        private void HandleEntryDespawned(BugReporterSearchResultEntry entry)
        {
            entry.OnClicked -= AutoReportIssue;
            entry.OnSubmitted -= AutoReportIssue;
        }

        private void HandleNewReportClicked()
        {
            ShowWindow<BugReporterComposeIssueWindow>();
        }
    }
}
