/*
 * Drives the lobby's button bar: the host's Start Game button, the Ready and Not Ready toggles,
 * the game code field and the rich-presence activity. Initialize subscribes to lobby facade events
 * and button clicks, and most handlers only raise a dirty flag that Tick turns into one Refresh
 * per frame. Starting splits by role: the host closes the game and queues a scene-loading
 * operation that sets up a new adventure or loads a saved one. A client reacts to command
 * responses, first switching off command processing and then syncing the adventure state. Dispose
 * removes every subscription and ends the activity.
 */
namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    using Bitwave.Platform;
    using Fennelia.Networking;
    using Fennelia.Networking.Commands;
    using Fennelia.Sound;
    using SongsOfConquest.Client.Adventure.AsyncOperations;
    using SongsOfConquest.Client.Audio;
    using SongsOfConquest.Client.Lobby;
    using SongsOfConquest.Client.Menu;
    using SongsOfConquest.Client.Menu.Main;
    using SongsOfConquest.Client.UI;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Adventure.Lobby;
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Common.Gamestate.Global;
    using SongsOfConquest.Common.Global;
    using SongsOfConquest.Common.Lobby;
    using SongsOfConquest.Common.Utilities;
    using SongsOfConquest.Server.Adventure.Map.Provider;
    using SongsOfConquest.SocialPlatforms;
    using System;
    using System.Linq;
    using UnityEngine;
    using Zenject;

    public class LobbyMenuButtons : IInitializable, IDisposable, ITickable
    {
        [Serializable]
        public class Settings
        {
            public UIButton StartGameButton;
            public UIButton SetNotReadyButton;
            public UIButton SetReadyButton;
            public GameObject ReadButtonContainer;
            public UITransform ReadyArrowDivider;
            public UIImage BufferAnimation;
            public UITextMeshInputField GameCodeInputField;
            public GameObject ChatButton;
        }

        private Settings _settings;
        private IClientLobbyFacade _lobbyFacade;
        private IMenuSystem _menuSystem;
        private IGame _game;
        private NetworkLocation _networkLocation;
        private IActivityManager _activityManager;
        private ISoundManager _soundManager;
        private MainMenuManagerContainer _menuManagerContainer;
        private IServerLobbyCache _serverLobbyCache;

        /// <summary>
        /// Set by event handlers and cleared by Tick, so a burst of team, player, map or handshake
        /// events in one frame costs only one Refresh.
        /// </summary>
        private bool _shouldRefresh = false;

        /// <summary>
        /// serverLobbyCache is optional and stays null when the scene container has no binding for
        /// it; only the saved-game branch of HandleStartGamePressed and PrepareSaveForLoading read
        /// it.
        /// </summary>
        [Inject]
        public LobbyMenuButtons(Settings settings, IClientLobbyFacade lobbyFacade, IMenuSystem menuSystem, IGame game, NetworkLocation networkLocation, IActivityManager activityManager, ISoundManager soundManager, MainMenuManagerContainer menuManagerContainer, [InjectOptional] IServerLobbyCache serverLobbyCache)
        {
            _settings = settings;
            _lobbyFacade = lobbyFacade;
            _menuSystem = menuSystem;
            _game = game;
            _networkLocation = networkLocation;
            _activityManager = activityManager;
            _soundManager = soundManager;
            _menuManagerContainer = menuManagerContainer;
            _serverLobbyCache = serverLobbyCache;
        }

        public void Initialize()
        {
            _settings.BufferAnimation.Active = false;
            _settings.ReadButtonContainer.SetActive(true);

            _lobbyFacade.Commands.OnTeamUpdated += HandleTeamUpdated;
            _lobbyFacade.Commands.OnMapChanged += HandleMapChanged;
            _lobbyFacade.NetworkPlayerManager.OnPlayerConnected += HandlePlayerConnected;

            _lobbyFacade.NetworkTeamManager.OnSynced += HandleNetworkSyncForGameStart;

            _settings.StartGameButton.OnClicked += HandleStartGamePressed;
            _settings.SetReadyButton.OnClicked += HandleSetReadyPressed;
            _settings.SetNotReadyButton.OnClicked += HandleSetNotReadyPressed;
            _lobbyFacade.Commands.OnCommand += HandleResponseExecuted;
            _lobbyFacade.Commands.OnHandshakeStateChanged += HandleHandshakeStateChanged;

            // The game code field appears only online, where it shows the game id; locally it is
            // hidden.
            _settings.GameCodeInputField.Active = _networkLocation == NetworkLocation.Online;
            _settings.GameCodeInputField.InputFieldValue = _game.properties.gameId;
            _settings.GameCodeInputField.Text = _menuSystem.Localization.GetText("Lobby/LobbyButtonsMenu/GameCode");

            // Passing false builds the first state without moving UI focus, while refreshes from
            // Tick pass true.
            Refresh(false);
        }

        public void Dispose()
        {
            _lobbyFacade.Commands.OnTeamUpdated -= HandleTeamUpdated;
            _lobbyFacade.NetworkTeamManager.OnSynced -= HandleNetworkSyncForGameStart;
            _settings.StartGameButton.OnClicked -= HandleStartGamePressed;
            _settings.SetReadyButton.OnClicked -= HandleSetReadyPressed;
            _settings.SetNotReadyButton.OnClicked -= HandleSetNotReadyPressed;
            _lobbyFacade.Commands.OnCommand -= HandleResponseExecuted;
            _lobbyFacade.Commands.OnMapChanged -= HandleMapChanged;
            _lobbyFacade.Commands.OnHandshakeStateChanged -= HandleHandshakeStateChanged;
            _lobbyFacade.NetworkPlayerManager.OnPlayerConnected -= HandlePlayerConnected;

            // Ends the activity that Refresh sets while the lobby is open.
            _activityManager.StopCurrentActivity(ActivityResult.Success);
        }

        private void HandlePlayerConnected(IPlayer obj)
        {
            _shouldRefresh = true;
        }

        /// <summary>
        /// The host returns at once because it starts the game itself. A client that finds isOpen
        /// false after a team sync hides every ready and start control and the back button, and
        /// shows the buffer animation instead.
        /// </summary>
        private void HandleNetworkSyncForGameStart()
        {
            if (_game.isHosting) return;
            
            if (!_game.properties.isOpen)
            {
                _settings.ReadButtonContainer.SetActive(false);
                _settings.SetNotReadyButton.Active = false;
                _settings.SetReadyButton.Active = false;
                _settings.StartGameButton.Active = false;
                _settings.ReadyArrowDivider.Active = false;
                _settings.BufferAnimation.Active = true;
                _menuManagerContainer.CurrentManager.HideBackButton();
            }
        }

        private void HandleTeamUpdated(OnTeamUpdatedPayload payload)
        {
            _shouldRefresh = true;
        }

        private void HandleSetNotReadyPressed()
        {
            _lobbyFacade.Commands.SetReady(_lobbyFacade.LocalClientId, false);
        }

        private void HandleSetReadyPressed()
        {
            _lobbyFacade.Commands.SetReady(_lobbyFacade.LocalClientId, true);
        }

        /// <summary>
        /// Refresh publishes this string as the activity's connect string, so it carries the lobby
        /// id.
        /// </summary>
        private string GetConnectString()
        {
            var connectData = new MultiplayerInvitePayload()
            {
                LobbyId = _game.properties.gameId
            };

            return connectData.ConvertToString();
        }

        /// <summary>
        /// Only the host can start. It first marks the game closed, which is what
        /// HandleNetworkSyncForGameStart checks on clients, and purges clients without a team
        /// before queueing the load.
        /// </summary>
        private void HandleStartGamePressed()
        {
            if (!_game.isHosting)
            {
                return;
            }

            _game.properties.isOpen = false;
            _soundManager.PostEvent("Lobby_StartGame");
            _lobbyFacade.Commands.PurgeUnassignedClients();

            var mapData = _lobbyFacade.CurrentMapProviderData;
            // The lobby's random seed is written into the map data so the adventure uses the seed
            // set in the lobby.
            mapData.seed = _lobbyFacade.MapSettings.RandomSeed;

            _menuSystem.SceneLoader.StartAsyncOperation(container =>
            {
                container.Bind<IGame>().FromInstance(_game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
                
                if (_lobbyFacade.StateType == LobbyStateType.New) // Prevents issues with Loading an adventure save as a multiplayer game
                {
                    container.Bind<MapProviderData>().FromInstance(mapData).AsSingle();
                    container.BindInstance(new LevelStartInfo
                    {
                        Mode = _networkLocation switch
                        {
                            NetworkLocation.Local => AdventureGameMode.LocalMultiplayer,
                            NetworkLocation.Online => AdventureGameMode.OnlineMultiplayer,
                            _ => AdventureGameMode.SinglePlayer,
                        },
                        AppVersion = Application.version,
                        MapProviderData = mapData
                    });

                    // MapSettings is bound only for injection into AOSetupAdventure, so other
                    // types in this container cannot receive it.
                    container.Bind<MapSettings>().FromInstance(_lobbyFacade.MapSettings).AsSingle().WhenInjectedInto<AOSetupAdventure>();
                    container.BindInterfacesAndSelfTo<AOSetupAdventure>().AsSingle();
                }
                else
                {
                    // Lobby choices are merged into the saved teams before the state is bound;
                    // afterwards the cache drops its reference while the container binding still
                    // holds the instance.
                    PrepareSaveForLoading();
                    container.Bind<IAdventureState>().FromInstance(_serverLobbyCache.LoadedState).AsSingle();
                    container.BindInterfacesAndSelfTo<AOLoadAdventureGame>().AsSingle();
                    _serverLobbyCache.LoadedState = null;
                }
            }, true);
        }

        /// <summary>
        /// For each saved team, the lobby team with the same Id supplies AI mode, difficulty and
        /// player settings, so lobby choices override the save; saved teams with no lobby
        /// counterpart keep their saved values.
        /// </summary>
        private void PrepareSaveForLoading()
        {
            foreach (var teamSource in _serverLobbyCache.LoadedState.Teams)
            {
                var teamDest = _lobbyFacade.GetTeamState(teamSource.Id);
                if (teamDest == null) continue;

                teamSource.AiMode = teamDest.AiMode;
                teamSource.AiDifficulty = teamDest.AiDifficulty;
                teamSource.PlayerSettings = teamDest.PlayerSettings;
            }
        }

        /// <summary>
        /// Clients react to two responses: StartGameCommand turns command processing off, and
        /// ServerReadyForSyncCommand begins syncing the adventure state. Both handlers return at
        /// once on the host.
        /// </summary>
        private void HandleResponseExecuted(ICommandResponse r)
        {
            switch (r)
            {
                case StartGameCommand.Response _:
                    PrepareForClientSync();
                    break;

                case ServerReadyForSyncCommand.Response _:
                    StartGameForClient();
                    break;
            }
        }

        private void PrepareForClientSync()
        {
            if (_game.isHosting)
            {
                return;
            }

            _game.client.Commands.SetProcessingMode(CommandProcessingMode.Off);
        }

        private void StartGameForClient()
        {
            if (_game.isHosting)
            {
                return;
            }

            _soundManager.PostEvent("Lobby_StartGame");
            // The local team's FactionIndex picks the faction; when no team state is found the
            // cast uses 100 instead.
            var faction = (FactionTypes)(_lobbyFacade.GetTeamState(_lobbyFacade.LocalTeamIdInControl)?.FactionIndex ?? 100);
            _menuSystem.SyncAdventureState(false, false, _game, _networkLocation, _lobbyFacade.MapSettings, faction);
        }

        /// <summary>
        /// updateSelection decides whether focus may move. For the host, the start button is
        /// enabled only when AllTeamsAreReady and the handshake is Done.
        /// </summary>
        private void Refresh(bool updateSelection)
        {
            if (_lobbyFacade.IsHosting)
            {
                _settings.StartGameButton.Active = true;
                _settings.ReadyArrowDivider.Active = true;
                _settings.StartGameButton.Interactable = AllTeamsAreReady() && _lobbyFacade.HandshakeState == LobbyHandshakeState.Done;
            }
            else
            {
                _settings.StartGameButton.Active = false;
                _settings.ReadyArrowDivider.Active = false;
            }

            // Online, the local client's first team decides which toggle shows: ready shows Not
            // Ready, not ready shows Ready, and either shows only if CanSetReady allows the
            // change. With no team, readyToStart is false.
            if (_networkLocation == NetworkLocation.Online)
            {
                _settings.ReadButtonContainer.SetActive(true);

                var teams = _lobbyFacade.GetForClient(_lobbyFacade.LocalClientId);

                bool readyToStart = teams.Length > 0 && teams[0].IsReadyToStart;

                var prevActiveState = _settings.SetNotReadyButton.Active;
                _settings.SetNotReadyButton.Active =  readyToStart && _lobbyFacade.Commands.CanSetReady(_lobbyFacade.LocalClientId, false).success;
                _settings.SetReadyButton.Active = !readyToStart && _lobbyFacade.Commands.CanSetReady(_lobbyFacade.LocalClientId, true).success;

                // If Not Ready shows it takes focus; if Not Ready was showing before this refresh
                // and Ready replaced it, Ready takes focus, so pressing one toggle leaves focus on
                // its counterpart.
                if (_settings.SetNotReadyButton.Active && updateSelection)
                {
                    _settings.SetNotReadyButton.GetSelectable().Select();
                }
                else if (prevActiveState && _settings.SetReadyButton.Active && updateSelection)
                {
                    _settings.SetReadyButton.GetSelectable().Select();
                }

                // Party size is at least 1 and the maximum never drops below it: playerCount 0
                // with maxPlayers 4 gives 1 of 4, while playerCount 5 with maxPlayers 4 gives 5 of
                // 5.
                var mostPlayers = Mathf.Max(_game.properties.playerCount, 1);
                var activityData = new DynamicActivityData
                {
                    OverrideDetails = new ActivityString(ActivityStringType.Localized, "RichPresence/Details/InOnlineLobby"),
                    ConnectString = GetConnectString(),
                    PartyID = _game.properties.gameId,
                    PartySize = mostPlayers,
                    PartyMaxSize = Mathf.Max(_game.properties.maxPlayers, mostPlayers)
                };

                _activityManager.SetActivity(ActivityName.Skirmish, ref activityData);
            }
            else
            {
                // Local lobbies hide the toggles, divider and chat button, and the activity
                // carries only the skirmish-lobby details without party data.
                _settings.ReadButtonContainer.SetActive(false);
                _settings.SetNotReadyButton.Active = false;
                _settings.SetReadyButton.Active = false;
                _settings.ReadyArrowDivider.Active = false;
                _settings.ChatButton.SetActive(false);

                var activityData = new DynamicActivityData
                {
                    OverrideDetails = new ActivityString(ActivityStringType.Localized, "RichPresence/Details/InSkirmishLobby"),
                };

                _activityManager.SetActivity(ActivityName.Skirmish, ref activityData);
            }
        }

        /// <summary>
        /// Online, a loaded save fails when any living team with AiMode None has no client;
        /// otherwise every team with a client must be ready, and teams without one are ignored. In
        /// both modes the local client must belong to at least one team.
        /// </summary>
        private bool AllTeamsAreReady()
        {
            bool onlineReady;
            if (_networkLocation == NetworkLocation.Online)
            {
                if (_lobbyFacade.StateType == LobbyStateType.Loaded && _lobbyFacade.AllTeams.Any(lobbyTeam => lobbyTeam.IsAlive && lobbyTeam.AiMode == AiMode.None && !_lobbyFacade.HasClient(lobbyTeam.Id)))
                {
                    return false;
                }

                onlineReady = _lobbyFacade.AllTeams.Where(x => _lobbyFacade.HasClient(x.Id)).All(x => x.IsReadyToStart);
            }
            else
            {
                onlineReady = true; //Don't care if they're ready since it's local.
            }

            return _lobbyFacade.AllTeams.Any(x => _lobbyFacade.IsClientInTeam(x.Id, _lobbyFacade.LocalClientId)) && onlineReady;
        }

        public void Tick()
        {
            // The flag is cleared before Refresh, so an event raised during Refresh schedules
            // another refresh on the next Tick.
            if (_shouldRefresh)
            {
                _shouldRefresh = false;
                Refresh(true);
            }
        }

        /// <summary>
        /// Online, focus moves to the Ready button at once, ahead of the deferred Refresh.
        /// </summary>
        private void HandleMapChanged(OnMapChangedPayload obj)
        {
            _shouldRefresh = true;

            if (_networkLocation == NetworkLocation.Online)
            {
                _settings.SetReadyButton.GetSelectable().Select();
            }
        }

        private void HandleHandshakeStateChanged()
        {
            _shouldRefresh = true;
        }
    }
}
