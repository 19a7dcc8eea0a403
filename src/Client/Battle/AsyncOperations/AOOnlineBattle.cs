/*
 * Takes a local player from a network connection into a two-player online battle through a chain
 * of asynchronous steps: connect, leave any other lobby, join the OnlineBattle lobby, then join a
 * random game or create one. Each step reports its own progress fraction and localized text
 * through OnProgress. On success a step calls the next one from its completion callback; on
 * failure it reports the error and the chain ends there. The game returned by matchmaking is kept
 * in _game and shared by the host path, the joining path and Stop. The host waits for the other
 * player's army and then starts battle setup, while the joiner sends its army and waits for the
 * server to be ready for sync.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.SocialPlatforms;
using SongsOfConquest.Addons;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Client.View.Menu.ArmyCreator.Commands;
using SongsOfConquest.Client.View.Menu.Online.HostSettings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Global;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.ActionAggregation;
using SongsOfConquest.Server.Battle.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.AsyncOperations
{
    /// <summary>
    /// Loading operation whose only entry point is Start; the steps run one after another only
    /// through network callbacks, so nothing has finished when Start returns.
    /// </summary>
    public class AOOnlineBattle : IAsyncOperation
    {
        private readonly ILavaNetManager _lavaNet;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly ISocialManager _socialManager;
        /// <summary>
        /// The local player's army: the attacker when this client hosts, and the army sent to the
        /// host when it joins.
        /// </summary>
        private readonly ArmyReference _armyReference;
        private readonly IAddonManager _addonManager;
        /// <summary>
        /// Battle level passed to battle setup on the host path; null by default.
        /// </summary>
        private readonly string _level;
        /// <summary>
        /// Set only when matchmaking succeeds in JoinOrCreateGame; until then it stays null, also
        /// when Stop runs earlier.
        /// </summary>
        private IGame _game;

        /// <summary>
        /// Receives every progress update; the fractions rise through 0, 0.25, 0.5, 0.75 and 0.9
        /// across the steps, then 0.95 for the joiner, while the host resets to 0 once the
        /// opponent's army arrives.
        /// </summary>
        public Action<OnProgressPayload> OnProgress { get; set; }

        public AOOnlineBattle(
            ILavaNetManager lavaNet,
            IMenuSystem menuSystem,
            ILocalizationHandler localizationHandler,
            ISocialManager socialManager,
            ArmyReference armyReference,
            IAddonManager addonManager,
            string level = null)
        {
            _lavaNet = lavaNet;
            _menuSystem = menuSystem;
            _localizationHandler = localizationHandler;
            _socialManager = socialManager;
            _armyReference = armyReference;
            _level = level;
            _addonManager = addonManager;
        }

        /// <summary>
        /// Only starts the chain; completion shows up later as another scene operation being
        /// started, not as this method returning.
        /// </summary>
        public void Start()
        {
            Connect();
        }

        private void Connect()
        {
            // The region is fixed, so every connection attempt goes to the same region.
            var region = NetworkRegion.UnitedStates;
            var progress = 0.0f;
            // An existing connection is reused: the connect request and its progress message are
            // skipped.
            if (_lavaNet.isConnected)
            {
                LeaveLobby();
                return;
            }

            OnProgress?.SafeInvoke(
                new OnProgressPayload
                {
                    ProgressPercent = progress,
                    LoadingText = _localizationHandler.GetText("Networking/Connect", region.GetLocalizedNetworkRegion(_localizationHandler), _socialManager.userId)
                });

            // On failure the callback only reports the error with progress still at 0, so the
            // loading screen stays on that message with no retry here.
            _lavaNet.ConnectOnline(_socialManager.userId, region)
                    .Wait(result =>
                     {
                         if (result.success)
                         {
                             LeaveLobby();
                             return;
                         }

                         OnProgress?.SafeInvoke(
                             new OnProgressPayload
                             {
                                 ProgressPercent = progress,
                                 LoadingText = _localizationHandler.GetText("Networking/ConnectFailure", region.GetLocalizedNetworkRegion(_localizationHandler), result.error.GetLocalizedNetworkError(_localizationHandler))
                             });
                     });
        }

        private void LeaveLobby()
        {
            var progress = 0.25f;
            // A lobby is left only when the client is in one whose name is non-empty and differs
            // from the OnlineBattle lobby; being in that lobby already, or in none, goes straight
            // to JoinLobby.
            if (_lavaNet.isInLobby &&
                !string.IsNullOrEmpty(_lavaNet.currentLobby) &&
                _lavaNet.currentLobby != GameMode.OnlineBattle.ToString())
            {
                OnProgress?.SafeInvoke(
                    new OnProgressPayload
                    {
                        ProgressPercent = progress,
                        LoadingText = _localizationHandler.GetText("Networking/LeaveLobby", _lavaNet.currentLobby)
                    });

                // Leaving must succeed before joining: a failure reports the lobby name and error
                // and ends the chain.
                _lavaNet.LeaveOnlineLobby()
                        .Wait(result =>
                         {
                             if (result.success)
                             {
                                 JoinLobby();
                                 return;
                             }

                             OnProgress?.SafeInvoke(
                                 new OnProgressPayload
                                 {
                                     ProgressPercent = progress,
                                     LoadingText = _localizationHandler.GetText("Networking/LeaveLobbyFailure", _lavaNet.currentLobby, result.error.GetLocalizedNetworkError(_localizationHandler))
                                 });
                         });
                // Keeps the direct JoinLobby call below from running as well as the one the
                // callback makes.
                return;
            }

            JoinLobby();
        }

        private void JoinLobby()
        {
            var progress = 0.5f;
            // Same lobby name check as in LeaveLobby, so a client already in the battle lobby does
            // not join it again.
            if (_lavaNet.currentLobby != GameMode.OnlineBattle.ToString())
            {
                var lobbyName = GameMode.OnlineBattle.ToString();
                OnProgress?.SafeInvoke(
                    new OnProgressPayload
                    {
                        ProgressPercent = progress,
                        LoadingText = _localizationHandler.GetText("Networking/JoinLobby", lobbyName)
                    });

                _lavaNet.JoinOnlineLobby(lobbyName)
                        .Wait(result =>
                         {
                             if (result.success)
                             {
                                 JoinOrCreateGame();
                                 return;
                             }

                             OnProgress?.SafeInvoke(
                                 new OnProgressPayload
                                 {
                                     ProgressPercent = progress,
                                     LoadingText = _localizationHandler.GetText("Networking/JoinLobbyFailure", lobbyName, result.error.GetLocalizedNetworkError(_localizationHandler))
                                 });
                         });
                return;
            }

            JoinOrCreateGame();
        }

        private void JoinOrCreateGame()
        {
            var progress = 0.75f;
            OnProgress?.SafeInvoke(
                new OnProgressPayload
                {
                    ProgressPercent = progress,
                    LoadingText = _localizationHandler.GetText("Networking/JoinOrCreateRandomGame")
                });

            // The result's game reports through isHosting which role this client takes: the host
            // path or the joining path.
            _lavaNet.JoinOnlineRandomOrCreateGame(0)
                    .Wait(result =>
                     {
                         if (result.success)
                         {
                             // Stored before branching because both paths and Stop read it.
                             _game = result.value;
                             if (_game.isHosting)
                             {
                                 CreateGame();
                                 return;
                             }

                             JoinGame();
                             return;
                         }

                         OnProgress?.SafeInvoke(
                             new OnProgressPayload
                             {
                                 ProgressPercent = progress,
                                 LoadingText = _localizationHandler.GetText("Networking/JoinOrCreateRandomGameFailure", result.error.GetLocalizedNetworkError(_localizationHandler))
                             });
                     });
        }


        /// <summary>
        /// Host path: announces that it is waiting, sets up team 0, then watches the server's
        /// command stream for the opponent's army declaration before starting battle setup.
        /// </summary>
        private void CreateGame()
        {
            // Local function so it can unsubscribe itself by reference; responses of any other
            // type are ignored and leave it subscribed.
            void HandleResponse(ICommandResponse cmd)
            {
                if (cmd is ArmyCreatorDeclareArmyCommand.Response syncCmd)
                {
                    OnProgress?.SafeInvoke(
                        new OnProgressPayload
                        {
                            ProgressPercent = 0f,
                            LoadingText = _localizationHandler.GetText("Networking/SendingInfoToClient")
                        });

                    // Unsubscribing first means a later declaration cannot start a second battle
                    // setup.
                    _game.server.Commands.OnResponseExecuted -= HandleResponse;

                    // The army in the response becomes the defender, while this host's own army is
                    // the attacker.
                    var defenderArmy = syncCmd.ArmyReference;
                    // Both armies get AiMode.Pause, and Level carries the optional level from the
                    // constructor.
                    var settings = new AOSetupBattle.Settings
                                   {
                                       AttackerArmy = _armyReference,
                                       DefenderArmy = defenderArmy,
                                       AttackerAIMode = AiMode.Pause,
                                       DefenderAIMode = AiMode.Pause,
                                       Level = _level
                                   };
                    // Counts distinct clients across all teams; any count other than two is only
                    // logged, and setup goes on.
                    var clients = _game.server.Teams.All.SelectMany(x => x.Clients).Distinct().ToArray();
                    if (clients.Length != 2)
                    {
                        Debug.LogError($"Some clients are not yet in a team!");
                    }

                    _menuSystem.SceneLoader.StartAsyncOperation(x =>
                                                                {
                                                                    // The seed is the random value scaled by 10000 and
                                                                    // rounded, e.g. 0.4321 gives 4321; it is bound as
                                                                    // the container's single int.
                                                                    x.Bind<int>()
                                                                     .FromInstance(Mathf.RoundToInt(Fennelia.Utilities.Random.Value * 10000f))
                                                                     .AsSingle();
                                                                    x.Bind<IBattleMapGenerator>().To<RandomBattleMapGenerator>()
                                                                     .AsSingle();
                                                                    x.Bind<AOSetupBattle.Settings>().FromInstance(settings).AsSingle();
                                                                    x.BindInterfacesAndSelfTo<AOSetupBattle>().AsSingle();
                                                                    // The next operation gets the same game instance
                                                                    // that matchmaking returned.
                                                                    x.Bind<IGame>().FromInstance(_game).AsSingle();
                                                                    x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Local).AsSingle();
                                                                });
                }
            }

            OnProgress?.SafeInvoke(
                new OnProgressPayload
                 {
                     ProgressPercent = 0.9f,
                     LoadingText = _localizationHandler.GetText("Networking/WaitingForPlayers")
                 });

            // The processing mode and the handler are set before the player and team calls below,
            // so responses that follow those calls are observed.
            _game.client.Commands.SetProcessingMode(CommandProcessingMode.PreProcess);
            _game.server.Commands.OnResponseExecuted += HandleResponse;

            // Registers the nickname and the addon set as an int, then takes team 0 and names it
            // after the player.
            _game.client.Players.Setup(_socialManager.GetNickname(), _addonManager.AllAsInt);
            _game.client.Teams.Join(0, "");
            _game.client.Teams.SetName(0, _socialManager.GetNickname());
            // A new identifier is generated for each game and set as team 0's password.
            _game.client.Teams.SetPassword(0, Fennelia.Utilities.UniqueIdentifier.Generate(8));
        }

        /// <summary>
        /// Joining path: takes team 1, sends its own army to the host, and listens on its client
        /// command stream rather than the server's.
        /// </summary>
        private void JoinGame()
        {
            void HandleResponse(ICommandResponse cmd)
            {
                // A declaration response only moves the bar to 0.95; the handler stays subscribed
                // for the sync signal.
                if (cmd is ArmyCreatorDeclareArmyCommand.Response)
                {
                    Debug.Log("Declare army");
                    OnProgress?.SafeInvoke(
                        new OnProgressPayload
                        {
                            ProgressPercent = 0.95f,
                            LoadingText = _localizationHandler.GetText("Networking/WaitingForPlayers")
                        });
                    return;
                }

                // The server's ready-for-sync response is the signal to move on; the handler
                // removes itself, so this branch acts once.
                if (cmd is ServerReadyForSyncCommand.Response)
                {
                    Debug.Log("ServerReadyForSyncCommand");
                    _game.client.Commands.OnResponseExecuted -= HandleResponse;
                    // Team 1's name and password are set only now, after the server is ready,
                    // unlike the host, which sets team 0's at once.
                    _game.client.Teams.SetName(1, _socialManager.GetNickname());
                    _game.client.Teams.SetPassword(1, Fennelia.Utilities.UniqueIdentifier.Generate(8));
                    // Loads battle state sync instead of battle setup and binds OnlineBattle as
                    // the game mode; only the host builds the battle settings.
                    _menuSystem.SceneLoader.StartAsyncOperation(
                                                                x =>
                                                                {
                                                                    x.BindInterfacesAndSelfTo<AOSyncBattleState>().AsSingle();
                                                                    x.Bind<GameMode>().FromInstance(GameMode.OnlineBattle).AsSingle();
                                                                    x.Bind<IGame>().FromInstance(_game).AsSingle();
                                                                    x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Local).AsSingle();
                                                                });
                }
            }

            Debug.Log("Joining battle game");
            OnProgress?.SafeInvoke(
                new OnProgressPayload
                 {
                     ProgressPercent = 0.9f,
                     LoadingText = _localizationHandler.GetText("Networking/SendingInfoToHost")
                 });

            // The handler is attached before the army request goes out, so the responses to it are
            // observed.
            _game.client.Commands.SetProcessingMode(CommandProcessingMode.PreProcess);
            _game.client.Commands.OnResponseExecuted += HandleResponse;

            Debug.Log("Send in army to server");
            _game.client.Players.Setup(_socialManager.GetNickname(), _addonManager.AllAsInt);
            // Joins team 1 before declaring the army, matching the host's check for two clients in
            // teams when the army arrives.
            _game.client.Teams.Join(1, "");

            _game.client.Commands.SendRequest(new ArmyCreatorDeclareArmyCommand.Request(_armyReference));
        }

        /// <summary>
        /// Abandons _game, which is still null if matchmaking has not succeeded, and returns to the
        /// army creator scene with a local network location bound.
        /// </summary>
        public void Stop()
        {
            _menuSystem.AbandonGame(_game,
                                    SceneType.ArmyCreator,
                                    container => { container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Local).AsSingle(); });
        }
    }
}
