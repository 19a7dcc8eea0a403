/*
 * Lets a networked game continue after the host leaves. Initialize subscribes to the client's
 * host-switched event and to executed command responses, and Dispose unsubscribes with null
 * guards. If the host switches during a started, non-standalone game, a blocking message appears.
 * On the next frame, the client picked as new host builds a local server from copies of the client
 * players, teams and adventure state. It then sends an OnHostMigrated request carrying a checksum
 * of that state. When that response executes, clients without a server check their state and
 * resync on mismatch, and the message is hidden. An active battle outside the adventure scene then
 * returns to the adventure scene.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Gamestate;
using Zenject;
using Player = Fennelia.Networking.Games.Players.Player;

namespace SongsOfConquest.Client.Game
{
    public class HostMigrationHandler : IInitializable, System.IDisposable
    {
        /// <summary>
        /// IsInAdventureScene defaults to true; when false, a completed migration ends any active
        /// battle and reloads the adventure scene.
        /// </summary>
        [System.Serializable]
        public class Settings
        {
            public bool IsInAdventureScene = true;
        }
        
        private readonly IGame _game;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly IAsyncTaskProcessor _taskProcessor;
        private readonly Settings _settings;
        private readonly GameMode _gameMode;
        private readonly NetworkLocation _networkLocation;
        private readonly IMenuSystem _menuSystem;
        private readonly IBlockingSystemMessageMenu _blockingMenu;
        private readonly ILocalizationHandler _localizationHandler;
        
        [Inject]
        public HostMigrationHandler(IGame game, IJsonSerializer jsonSerializer, IAsyncTaskProcessor taskProcessor, Settings settings, GameMode gameMode, NetworkLocation networkLocation, IMenuSystem menuSystem, IBlockingSystemMessageMenu blockingMenu, ILocalizationHandler localizationHandler)
        {
            _game = game;
            _jsonSerializer = jsonSerializer;
            _taskProcessor = taskProcessor;
            _settings = settings;
            _gameMode = gameMode;
            _networkLocation = networkLocation;
            _menuSystem = menuSystem;
            _blockingMenu = blockingMenu;
            _localizationHandler = localizationHandler;
        }

        public void Initialize()
        {
            // No null checks here, so the game, its client and the client context must already
            // exist when Initialize runs.
            var client = _game.client.Context.GetInstance<INetworkClient>();
            client.OnHostSwitched += HandleHostSwitched;

            var commands = _game.client.Commands;
            commands.OnResponseExecuted += HandleResponseExecuted;
        }

        private void HandleResponseExecuted(ICommandResponse r)
        {
            if (r is OnHostMigratedCommand.Response response)
            {
                HandleHostMigrationCompleted(response);
            }
        }

        public void Dispose()
        {
            // Each step is guarded so Dispose still works if the client, its context or its
            // commands are already gone.
            if (!ReferenceEquals(_game?.client, null))
            {
                var client = _game.client.Context?.GetInstance<INetworkClient>();
                if (!ReferenceEquals(client, null))
                {
                    client.OnHostSwitched -= HandleHostSwitched;
                }

                if (!ReferenceEquals(_game.client.Commands, null))
                {
                    var commands = _game.client.Commands;
                    commands.OnResponseExecuted -= HandleResponseExecuted;
                }
            }
        }

        private void HandleHostSwitched(INetworkPlayer newHost)
        {
            // The game and client are checked for null but the context is not.
            var client = !ReferenceEquals(_game, null) && !ReferenceEquals(_game.client, null) ? _game.client.Context.GetInstance<IClientAdventureFacade>() : null;
            // Host switches are ignored in standalone mode and before the adventure game has
            // started.
            if (_gameMode != GameMode.Standalone && !ReferenceEquals(client, null) && client.IsGameStarted)
            {
                _blockingMenu.Show(this, _localizationHandler.GetText("Common/HostDisconnectMenu/Title"), _localizationHandler.GetText("Common/HostDisconnectMenu/Description"));
                // Clients other than the new host keep the blocking menu until the migration
                // response hides it.
                _taskProcessor.WaitForNextFrame().Wait(() =>
                {
                    if (_game.client.ClientID == newHost.id)
                    {
                        MigrateHost(newHost);
                    
                        _blockingMenu.Hide(this);
                    }
                });
            }
        }

        /// <summary>
        /// A client with no server compares its state against the checksum from the new host.
        /// </summary>
        private void HandleHostMigrationCompleted(OnHostMigratedCommand.Response response)
        {
            if (_game.server == null)
            {
                var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
                // These steps prepare, serialize and deserialize the state before hashing it,
                // matching the steps MigrateHost runs on the new host. Both sides therefore hash
                // state that went through the same round trip.
                adventureFacade.PrepareStateForHostMigration();
                var serializedState = adventureFacade.Serialize();
                adventureFacade.Deserialize(serializedState);
                
                var localChecksum = adventureFacade.Serialize().ComputeChecksum();
                if (localChecksum != response.AdventureStateChecksum)
                {
                    UnityEngine.Debug.LogWarning($"Mismatch in adventure state after host migration! ServerChecksum:{response.AdventureStateChecksum}. ClientChecksum:{localChecksum}. Trying to resync the state.");
                    // A mismatch is only logged when the game has not started; otherwise the state
                    // is resynced, passing the Spectator faction type.
                    if (adventureFacade.IsGameStarted)
                    {
                        _menuSystem.SyncAdventureState(true, false, _game, _networkLocation, adventureFacade.MapSettings, FactionTypes.Spectator);
                    }
                }
            }

            _blockingMenu.Hide(this);

            if (!_settings.IsInAdventureScene)
            {
                // The battle facade may be absent, so it is checked before use.
                var battleFacade = _game.client.Context.GetInstance<IClientBattleFacade>();
                if (!ReferenceEquals(battleFacade, null) && battleFacade.IsBattleActive)
                {
                    // The battle flag is cleared before the adventure scene load is requested.
                    battleFacade.IsBattleActive = false;
                    ReturnToAdventure(response.NewHostClientId);
                }
            }
        }

        /// <summary>
        /// The new scene container gets the same game, mode and network location. Only the client
        /// whose ID equals newHostId also gets an INewHost binding.
        /// </summary>
        private void ReturnToAdventure(int newHostId)
        {
            _menuSystem.SceneLoader.Load(SceneType.Adventure, new SceneLoaderOptions { UseLoadingScreen = true }, x =>
            {
                x.Bind<IGame>().FromInstance(_game).AsSingle();
                x.Bind<GameMode>().FromInstance(_gameMode).AsSingle();
                x.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();

                if (newHostId == _game.client.ClientID)
                {
                    x.Bind<INewHost>().FromInstance(new NewHost()).AsSingle();
                }
            });
        }

        /// <summary>
        /// Runs only on the client picked as new host. Players and teams are copied through a JSON
        /// round trip, so server objects are separate instances from the client ones. A team whose
        /// client ID matches no current player is given client -1.
        /// </summary>
        private void MigrateHost(INetworkPlayer newHost)
        {
            _game.CreateServer();
            _game.server.Players.RefreshPlayerData(_game.client.Players.All.Select(x => _jsonSerializer.FromJson<Player>(_jsonSerializer.ToJson(x))).ToArray());

            foreach (var team in _game.client.Teams.All)
            {
                var serverTeam = _jsonSerializer.FromJson<Team>(_jsonSerializer.ToJson(team));
                if (!_game.client.Players.All.Any(p => p.ClientID == team.Client))
                {
                    serverTeam.SetClient(-1);
                }
                _game.server.Teams.Add(serverTeam);
            }
            
            var serverAdventureFacade = _game.server.Context.GetInstance<IServerAdventureFacade>();
            var adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
            adventureFacade.PrepareStateForHostMigration();
            var serializedState = adventureFacade.Serialize();
            // The local client is reloaded from the same serialized state that the new server
            // receives, so both start from identical data.
            adventureFacade.Deserialize(serializedState);
            serverAdventureFacade.Deserialize(serializedState);
            
            // The checksum is taken after the round trip, which is the value other clients compare
            // against in HandleHostMigrationCompleted.
            _game.server.Commands.ProcessServerRequest(new OnHostMigratedCommand.Request(newHost.id, adventureFacade.Serialize().ComputeChecksum()));

            // Server setup and the sync-complete event run only after the migration request has
            // been processed.
            serverAdventureFacade.OnSetup?.Invoke(SetupReason.HostMigration);
            serverAdventureFacade.Commands.OnSyncAdventureStateComplete?.Invoke(new OnSyncAdventureStateCompletePayload { ClientId = newHost.id });
        }
    }
}
