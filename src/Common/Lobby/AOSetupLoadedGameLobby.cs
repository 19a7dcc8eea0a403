/*
 * Prepares a lobby from a saved adventure, then hands off to lobby synchronisation as the next
 * step in the scene loader's chain of async operations. Start reports initial progress and asks
 * IAOUtils to set up the lobby from the loaded state and metadata. In the follow-up passed to
 * Wait, it queues a scene operation whose container binds AOSyncLobbyState together with the
 * IGame, GameMode and NetworkLocation that its constructor takes.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Lobby;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Lobby
{
    public class AOSetupLoadedGameLobby : IAsyncOperation
    {
        private IMenuSystem _menuSystem;
        private IGame _game;
        private SaveGameMetadata _loadedSaveGameMetadata;
        private AdventureState _loadedState;
        private IAOUtils _aoUtils;

        public AOSetupLoadedGameLobby(IMenuSystem menuSystem, IGame game, SaveGameMetadata loadedSaveGameMetadata, AdventureState loadedState, IAOUtils aoUtils)
        {
            _menuSystem = menuSystem;
            _game = game;
            _loadedSaveGameMetadata = loadedSaveGameMetadata;
            _loadedState = loadedState;
            _aoUtils = aoUtils;
        }
        
        /// <summary>
        /// May be null, since every call goes through the null-conditional SafeInvoke. It is not
        /// passed to the setup call, so the 0.1 report below is this class's only progress update.
        /// </summary>
        public Action<OnProgressPayload> OnProgress { get; set; }
        
        public void Start()
        {
            OnProgress?.SafeInvoke(new OnProgressPayload
            {
                ProgressPercent = 0.1f,
                LoadingText = _menuSystem.Localization.GetText("Lobby/AOSetupLoadedGameLobby/SettingUp"),
                LoadingScreenId = 3
            });

            _aoUtils.SetupLoadedGameLobby(_loadedState, _loadedSaveGameMetadata).Wait(() =>
            {
                _menuSystem.SceneLoader.StartAsyncOperation(container =>
                {
                    container.BindInterfacesAndSelfTo<AOSyncLobbyState>().AsSingle();
                    container.Bind<IGame>().FromInstance(_game).AsSingle();
                    // A loaded game is always bound as LanHostClient, whatever mode the save was
                    // made in.
                    container.BindInstance(GameMode.LanHostClient).AsSingle();
                    
                    // Only a Hotseat save maps to HotseatLanHost; any other start mode becomes
                    // OnlineClient.
                    NetworkLocation networkLocation = _loadedState.LevelState.StartInfo.Mode == AdventureGameMode.Hotseat
                        ? NetworkLocation.HotseatLanHost
                        : NetworkLocation.OnlineClient;
                    
                    container.Bind<NetworkLocation>().FromInstance(networkLocation).AsSingle();
                });
            });
        }
    }
}
