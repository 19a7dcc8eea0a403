/*
 * Shows one row per lobby team, plus a list of connected clients that hold no team, and turns
 * dropdown choices into lobby commands. Initialize spawns a row from a pool for every team,
 * subscribes to lobby, network and dropdown events, and then refreshes. Dispose removes the same
 * subscriptions and returns the rows to the pool. Most events end in RefreshAllActiveEntries,
 * which sorts rows by team id, hides those beyond the current map's player count and rebuilds the
 * unassigned-client list. The dropdown handlers send a command only when a row exists for the
 * given team, except the AI mode case that targets all open teams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.Lobby;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using Fennelia.Networking;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyPlayerMenu : IInitializable, IDisposable
    {
        /// <summary>
        /// Scene references and prefabs supplied through injection. ContentParent holds both the
        /// team rows and the unassigned-client rows, and UnassignedPlayersDivider sits between the
        /// two groups.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public LobbyPlayerEntry PlayerEntryPrefab;
            public IconDropdown IconDropdown;
            public PlatformUserMenu PlatformUserMenu;
            public UITransform ContentParent;
            public UITransform UnassignedPlayersDivider;
            public UITransform UnassignedPlayerEntryPrefab;
            public LobbyPlayerSettingsMenu PlayerSettingsMenu;
        }
  
        private readonly Settings _settings;
        private readonly SongsOfConquest.Common.Lobby.IClientLobbyFacade _lobbyFacade;
        private readonly DiContainer _container;
        private readonly IMenuSystem _menuSystem;
        private readonly IGame _game;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ILavaNetManager _lavaNetManager;
        /// <summary>
        /// Pool of hidden rows. Spawn takes from here before instantiating a new prefab, and
        /// Despawn puts rows back.
        /// </summary>
        private Queue<LobbyPlayerEntry> _inactiveEntries = new Queue<LobbyPlayerEntry>();
        /// <summary>
        /// Rows currently in use. RefreshAllActiveEntries keeps them sorted by TeamId so that each
        /// list index lines up with the map's player slots.
        /// </summary>
        private List<LobbyPlayerEntry> _activeEntries = new List<LobbyPlayerEntry>();
        /// <summary>
        /// These are not pooled: RefreshUnassignedClients destroys and recreates them on every
        /// call.
        /// </summary>
        private List<LobbyUnassignedPlayerEntry> _unassignedPlayerEntries = new List<LobbyUnassignedPlayerEntry>();

        [Inject]
        public LobbyPlayerMenu(
            Settings settings,
            SongsOfConquest.Common.Lobby.IClientLobbyFacade lobbyFacade,
            DiContainer container,
            IMenuSystem menuSystem,
            IGame game,
            ILocalizationHandler localizationHandler,
            ILavaNetManager lavaNetManager)
        {
            _settings = settings;
            _lobbyFacade = lobbyFacade;
            _container = container;
            _menuSystem = menuSystem;
            _game = game;
            _localizationHandler = localizationHandler;
            _lavaNetManager = lavaNetManager;
        }

        public void Initialize()
        {
            // A row is created for every team the lobby knows, even teams the current map cannot
            // use; RefreshAllActiveEntries hides the extra rows.
            foreach (var team in _lobbyFacade.AllTeams)
            {
                var netsyncId = _lobbyFacade.GetNetworkTeam(team.Id);
                var entry = Spawn();
                entry.SetEntry(team, netsyncId, _settings.IconDropdown, _settings.PlatformUserMenu);
            }

            // Each subscription here has a matching removal in Dispose. Adding one without the
            // other leaves this object reachable from the lobby facade after disposal.
            _lobbyFacade.Commands.OnTeamUpdated += HandleTeamUpdated;
            _lobbyFacade.Commands.OnTeamNameChanged += RefreshAllActiveEntries;
            _lobbyFacade.Commands.OnClientKicked += HandleClientKicked;
            _lobbyFacade.Commands.OnMapChanged += HandleMapChanged;
            _lobbyFacade.Commands.OnHandshakeStateChanged += HandleHandshakeStateChanged;
            _lobbyFacade.NetworkTeamManager.OnSynced += RefreshAllActiveEntries;
            _lobbyFacade.NetworkPlayerManager.OnPlayerConnected += HandlePlayerConnected;
            _lobbyFacade.NetworkPlayerManager.OnPlayerDisconnected += HandlePlayerDisconnected;
            _settings.IconDropdown.OnChangeColor += HandleChangeColor;
            _settings.IconDropdown.OnChangeFaction += HandleSetFaction;
            _settings.IconDropdown.OnChangeWielder += HandleSetStartingWielder;
            _settings.IconDropdown.OnChangeAIMode += HandleSetAiMode;
            _settings.IconDropdown.OnChangePartnership += HandleSetPartnership;

            // One full pass so that row visibility and the unassigned list match the state at
            // startup, rather than waiting for the first event.
            RefreshAllActiveEntries();
        }

        private void HandleHandshakeStateChanged()
        {
            RefreshAllActiveEntries();
        }

        public void Dispose()
        {
            _lobbyFacade.Commands.OnTeamUpdated -= HandleTeamUpdated;
            _lobbyFacade.Commands.OnClientKicked -= HandleClientKicked;
            _lobbyFacade.Commands.OnMapChanged -= HandleMapChanged;
            _lobbyFacade.Commands.OnTeamNameChanged -= RefreshAllActiveEntries;
            _lobbyFacade.Commands.OnHandshakeStateChanged -= HandleHandshakeStateChanged;
            _lobbyFacade.NetworkTeamManager.OnSynced -= RefreshAllActiveEntries;
            _lobbyFacade.NetworkPlayerManager.OnPlayerConnected -= HandlePlayerConnected;
            _lobbyFacade.NetworkPlayerManager.OnPlayerDisconnected -= HandlePlayerDisconnected;
            _settings.IconDropdown.OnChangeColor -= HandleChangeColor;
            _settings.IconDropdown.OnChangeFaction -= HandleSetFaction;
            _settings.IconDropdown.OnChangeWielder -= HandleSetStartingWielder;
            _settings.IconDropdown.OnChangeAIMode -= HandleSetAiMode;
            _settings.IconDropdown.OnChangePartnership -= HandleSetPartnership;
            DespawnAll();
        }

        private void HandleClientKicked(OnClientKickedPayload payload)
        {
            // Kicks aimed at other clients are ignored; only the local client reacts.
            if (_lobbyFacade.LocalClientId != payload.ClientId)
            {
                return;
            }

            // Abandon drops the online connection, if one exists, and shows no message. Any other
            // reason builds its title and description keys from the enum name: a reason X reads
            // Lobby/LobbyPlayerMenu/X/Title. After the player confirms, the game returns to the
            // basic main menu.
            if (payload.Reason == KickReason.Abandon)
            {
                if (_lavaNetManager.isConnected)
                {
                    _lavaNetManager.DisconnectOnline();
                }
            }
            else
            {
                _menuSystem
                    .ShowMessage(_localizationHandler.GetText($"Lobby/LobbyPlayerMenu/{payload.Reason}/Title"),
                        _localizationHandler.GetText($"Lobby/LobbyPlayerMenu/{payload.Reason}/Description"),
                        _localizationHandler.GetText("Common/Confirm"))
                    .Wait(x=>
                    {
                        _menuSystem.AbandonGame(_game, MainMenuSceneType.BasicMenu);
                    });
            }
        }

        private void DespawnAll()
        {
            // Walks backwards because Despawn removes the entry from _activeEntries. A forward
            // loop would skip every other row.
            for (int i = _activeEntries.Count - 1; i >= 0; i--)
            {
                Despawn(_activeEntries[i]);
            }
        }

        private void HandleTeamUpdated(OnTeamUpdatedPayload payload)
        {
            // True only for the host, and only when the updated team is one of the local client's
            // own teams. That case refreshes every row; other updates refresh just the one row.
            bool isLocalClientTeam = _lobbyFacade.IsHosting && _lobbyFacade.GetForClient(_lobbyFacade.LocalClientId).FirstOrDefault(x => x.Id == payload.TeamId) != null;
            if (isLocalClientTeam)
            {
                RefreshAllActiveEntries();
                CheckForColorChange(payload.TeamId);
            }
            else
            {
                // Team ids at or above the map's player count have hidden rows, so only the
                // unassigned list is rebuilt for them.
                if(payload.TeamId < _lobbyFacade.CurrentMap.GetTotalPlayerCount())
                {
                    // Passes true to Refresh here, whereas RefreshAllActiveEntries passes the
                    // game's isOpen flag.
                    _activeEntries.FirstOrDefault(x => x.TeamId == payload.TeamId)?.Refresh(true);
                    CheckForColorChange(payload.TeamId);
                }
                RefreshUnassignedClients();
            }
            // Runs after either branch, so every row re-evaluates its partnership against the
            // changed team.
            foreach (var entry in _activeEntries)
            {
                entry.RefreshPartnership(payload.TeamId);
            }
        }

        // Easier than checking for everything that can affect color
        private void CheckForColorChange(int teamId)
        {
            _activeEntries.FirstOrDefault(x => x.TeamId == teamId)?.CheckTeamColor();
        }
        
        private void HandleMapChanged(OnMapChangedPayload payload)
        {
            RefreshAllActiveEntries();
        }
        
        private void RefreshAllActiveEntries()
        {
            // With a four-player map and six rows sorted by TeamId, the rows at indices 4 and 5
            // are deactivated and skipped by Refresh.
            _activeEntries.Sort((a, b) => a.TeamId.CompareTo(b.TeamId));

            for (int i = 0; i < _activeEntries.Count; i++)
            {
                bool entryActive = i < _lobbyFacade.CurrentMap.GetTotalPlayerCount();
                var entry = _activeEntries[i];
                entry.gameObject.SetActive(entryActive);
                if (entryActive)
                {
                    entry.Refresh(_game.properties.isOpen);
                }
            }
            
            RefreshUnassignedClients();
        }

        private LobbyPlayerEntry Spawn()
        {
            LobbyPlayerEntry entry = null;
            // Reuses a pooled row when one is available. Otherwise it instantiates through the
            // container, so the new row receives its injections, parented under ContentParent.
            if (_inactiveEntries.Count > 0)
            {
                entry = _inactiveEntries.Dequeue();
            }
            else
            {
                entry = _container
                    .InstantiatePrefab(_settings.PlayerEntryPrefab, _settings.ContentParent.MonoTransform)
                    .GetComponent<LobbyPlayerEntry>();
            }

            // Subscribed on every spawn and removed in Despawn, so a reused row carries only one
            // handler at a time.
            entry.OnSettingsClicked += HandleSettingsClicked;
            entry.gameObject.SetActive(true);
            // Moves the row to the end of the content list, so rows appear in spawn order.
            entry.transform.SetAsLastSibling();
            _activeEntries.Add(entry);
            return entry;
        }
        
        private void HandlePlayerDisconnected(Fennelia.Networking.IPlayer disconnectedPlayer)
        {
            RefreshAllActiveEntries();
        }

        private void HandlePlayerConnected(IPlayer connectedPlayer)
        {
            RefreshAllActiveEntries();
        }

        private void HandleChangeColor(int colorId, int teamId)
        {
            var entry = _activeEntries.FirstOrDefault(x => x.TeamId == teamId);
            if (entry != null)
            {
                // The row's color is set locally before the command is sent, so the row shows the
                // new color without waiting for the lobby's update.
                entry.ColorController.Color = colorId;
                _lobbyFacade.Commands.SetTeamColor(teamId, colorId);
            }
        }

        private void HandleSetFaction(int factionId, int teamId)
        {
            var entry = _activeEntries.FirstOrDefault(x => x.TeamId == teamId);
            if (entry != null)
            {
                var teamState = _lobbyFacade.GetTeamState(teamId);
                teamState.StartingCommander = CommanderReference.Random; // avoid subtle bug when switching factions to a faction that has only one champion
                entry.FactionController.SetFaction(factionId);
                _lobbyFacade.Commands.SetFaction(teamId, factionId);
                // Sends the Random reference set above as the team's starting wielder, so the
                // lobby command matches the reset local state.
                HandleSetStartingWielder(teamState.StartingCommander, teamId);
            }
        }
        
        private void HandleSetStartingWielder(CommanderReference wielderRef, int teamId)
        {
            var entry = _activeEntries.FirstOrDefault(x => x.TeamId == teamId);
            if (entry != null)
            {
                _lobbyFacade.Commands.SetStartingWielder(teamId, wielderRef);
            }
        }

        private void HandleSetAiMode(AiMode aiMode, AiDifficulty aiDifficulty, int teamId)
        {
            // A team id of -1 applies the choice to every team whose AiMode is Open, without
            // checking whether those teams have rows.
            if (teamId == -1)
            {
                _lobbyFacade.AllTeams
                    .Where(x => x.AiMode == AiMode.Open)
                    .ForEach(x => _lobbyFacade.Commands.SetAiMode(x.Id, aiMode, aiDifficulty));
                return;
            }

            var entry = _activeEntries.FirstOrDefault(x => x.TeamId == teamId);
            if (entry != null)
            {
                _lobbyFacade.Commands.SetAiMode(teamId, aiMode, aiDifficulty);
            }
        }

        private void HandleSetPartnership(int partnershipId, int teamId)
        {
            var entry = _activeEntries.FirstOrDefault(x => x.TeamId == teamId);
            if (entry != null)
            {
                _lobbyFacade.Commands.SetPartnershipIndex(teamId, partnershipId);
            }
        }

        private void Despawn(LobbyPlayerEntry entry)
        {
            // Unsubscribing first stops pooled rows from opening the settings menu and from
            // gaining a second handler when Spawn reuses them.
            entry.OnSettingsClicked -= HandleSettingsClicked;
            _activeEntries.Remove(entry);
            entry.gameObject.SetActive(false);
            entry.transform.SetAsLastSibling();
            entry.name = "Pooled Object";
            _inactiveEntries.Enqueue(entry);
        }

        private void HandleSettingsClicked(LobbyPlayerEntry playerEntry)
        {
            _settings.PlayerSettingsMenu.Show(playerEntry.LobbyTeamState);
        }

        private void RefreshUnassignedClients()
        {
            // Unassigned rows are destroyed and rebuilt from scratch on each call rather than
            // pooled.
            foreach (var unassignedPlayerEntry in _unassignedPlayerEntries)
            {
                UnityEngine.Object.Destroy(unassignedPlayerEntry.gameObject);
            }
            
            _unassignedPlayerEntries.Clear();

            // While disconnected, the divider is hidden and no client rows are created.
            if (_lobbyFacade.HandshakeState == LobbyHandshakeState.Disconnected)
            {
                _settings.UnassignedPlayersDivider.Active = false;
                return;
            }

            var unassignedClients = GetUnassignedClients();
            _settings.UnassignedPlayersDivider.Active = unassignedClients.Length > 0;
            // Moving the divider to the end before appending rows places it after all team rows
            // and above the client rows created below.
            _settings.UnassignedPlayersDivider.MakeLastSibling();
            foreach (var clientId in unassignedClients)
            {
                var entry = _container
                    .InstantiatePrefab(_settings.UnassignedPlayerEntryPrefab, _settings.ContentParent.MonoTransform)
                    .GetComponent<LobbyUnassignedPlayerEntry>();
                entry.transform.SetAsLastSibling();

                // The client's name serves both as the GameObject name and as the row's displayed
                // text.
                var clientName = _lobbyFacade.GetClientName(clientId);
                entry.name = clientName;
                entry.SetEntry(clientName);
                _unassignedPlayerEntries.Add(entry);
            }
        }

        private int[] GetUnassignedClients()
        {
            // A client counts as unassigned when GetForClient returns no teams for it. For clients
            // 1, 2 and 3, where only 2 owns a team, the result is [1, 3].
            var unassignedClients = new List<int>();
            var clientIds = _lobbyFacade.GetAllClients();
            foreach (var clientId in clientIds)
            {
                if (_lobbyFacade.GetForClient(clientId).Length == 0)
                {
                    unassignedClients.Add(clientId);
                }
            }

            return unassignedClients.ToArray();
        }
    }
}
