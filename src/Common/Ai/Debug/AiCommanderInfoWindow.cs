/*
 * Drives a debug panel that lists the commanders of one non-neutral team, chosen in a dropdown,
 * with counts of total, alive and dead commanders and one AiCommanderInfoEntry row per commander.
 * Initialize fills the dropdown from the server's teams and preselects the client's first current
 * team. Refresh then reads server state and fills the pre-made rows in order. Tick counts down a
 * timer that Refresh resets to 1/RefreshesPerSecond while a server debug container exists, or to
 * 100 seconds when none does, so polling slows when there is nothing to show. Changing the
 * dropdown refreshes at once.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiCommanderInfoWindow : IInitializable, IDisposable, ITickable
    {
        [Serializable]
        public class Settings
        {
            public UITextMeshDropdown TeamsDropdown;
            public UITextMesh AmountOfWieldersText;
            public UITextMesh AliveWieldersText;
            public UITextMesh DeadWieldersText;
            public float RefreshesPerSecond = 5;
            /// <summary>
            /// A fixed set of rows: commanders past this count are not shown.
            /// </summary>
            public List<AiCommanderInfoEntry> CommanderEntries = new List<AiCommanderInfoEntry>();
        }

        Settings _settings;
        IClientAdventureFacade _clientFacade;
        IServerAdventureFacade _serverFacade;
        IPlatformNameManager _platformNameManager;
        /// <summary>
        /// Team ids kept in dropdown order, so the dropdown index maps directly to a team id.
        /// </summary>
        List<int> _teams = new List<int>();
        float _refreshTimeInSeconds;
        float _refreshTimer;

        public AiCommanderInfoWindow(Settings settings, IClientAdventureFacade clientFacade, IServerAdventureFacade serverFacade, IPlatformNameManager platformNameManager)
        {
            _settings = settings;
            _clientFacade = clientFacade;
            _serverFacade = serverFacade;
            _platformNameManager = platformNameManager;

            // For example, 5 refreshes per second gives a 0.2 second interval.
            _refreshTimeInSeconds = 1 / _settings.RefreshesPerSecond;

            // A long first countdown. The Refresh in Initialize replaces it with the real interval
            // once a server container exists.
            _refreshTimer = 100;
        }

        public void Initialize()
        {
            List<UITextMeshDropdown.Option> options = new List<UITextMeshDropdown.Option>();
            foreach (ITeamState t in _serverFacade.Teams.All)
            {
                // Neutral teams are skipped in both the options and _teams, which keeps their
                // indices aligned.
                if (!t.GetIsNeutral())
                {
                    options.Add(new UITextMeshDropdown.Option($"{t.Id}. {_platformNameManager.GetName(t)}"));
                    _teams.Add(t.Id);
                }
            }

            _settings.TeamsDropdown.SetDropdownOptions(options);
            // If the client's first current team is neutral or not listed, IndexOf returns -1 and
            // the first listed team is selected instead.
            int teamIdx = _teams.IndexOf(_clientFacade.Teams.CurrentTeams.First().Id);
            _settings.TeamsDropdown.DropdownValue = teamIdx != -1 ? teamIdx : 0;
            _settings.TeamsDropdown.OnDropdownValueChanged += HandleDropdownChanged;

            Refresh();
        }

        public void Dispose()
        {
            _settings.TeamsDropdown.OnDropdownValueChanged -= HandleDropdownChanged;
        }

        void Refresh()
        {
            // Depends on _teams and the dropdown options sharing the same order.
            int teamId = _teams[_settings.TeamsDropdown.DropdownValue];

            var team = _serverFacade.Teams.Get(teamId);

            // If no team has this id, nothing on the panel changes.
            if (team != null)
            {
                // Without a server-side debug container, every row is hidden and polling drops to
                // once per 100 seconds.
                if (AdventureDebugContainer.ServerInstance != null)
                {
                    List<ICommanderState> wielders = _serverFacade.Commanders.GetForTeam(team.Id).ToList();

                    // Shows the current count against the team's cap, for example "3 out of 4".
                    _settings.AmountOfWieldersText.Text = $"{wielders.Count} out of {team.Stats.CommanderPopulationCap.GetValue()}";
                    _settings.AliveWieldersText.Text = $"{wielders.Count(x => x.IsAlive)}";
                    _settings.DeadWieldersText.Text = $"{wielders.Count(x => !x.IsAlive)}";

                    for (int i = 0; i < _settings.CommanderEntries.Count; i++)
                    {
                        AiCommanderInfoEntry entry = _settings.CommanderEntries[i];
                        if (i < wielders.Count)
                        {
                            entry.gameObject.SetActive(true);

                            ICommanderState commander = wielders[i];
                            // If the same commander is still at this index, only the text needs
                            // updating. Otherwise the row is rebound, which reloads the portrait,
                            // troops and tooltip.
                            if (entry.Commander != null && entry.Commander.Id == commander.Id)
                            {
                                entry.Refresh();
                            }
                            else
                            {
                                entry.SetCommander(commander);
                            }
                        }
                        else
                        {
                            // Rows past the commander count are hidden rather than destroyed, so
                            // they can be reused if the team grows.
                            entry.gameObject.SetActive(false);
                        }
                    }

                    _refreshTimer = _refreshTimeInSeconds;
                }
                else
                {
                    foreach (AiCommanderInfoEntry entry in _settings.CommanderEntries)
                    {
                        entry.gameObject.SetActive(false);
                    }

                    _refreshTimer = 100;
                }
            }
        }

        void HandleDropdownChanged()
        {
            Refresh();
        }

        public void Tick()
        {
            // Counts down only while the timer is non-negative. Each Refresh that finds the team
            // sets the timer back to a positive value.
            if (_refreshTimer >= 0)
            {
                _refreshTimer -= UnityEngine.Time.deltaTime;

                if (_refreshTimer <= 0)
                {
                    Refresh();
                }
            }
        }


    }
}
