/*
 * Prepares a lobby for a new game at a given network location, then queues lobby synchronisation.
 * Start reports 0.1 progress and passes the same OnProgress callback into
 * IAOUtils.SetupNewGameLobby so that setup can report further progress. In the follow-up given to
 * Wait, it starts a scene operation that binds AOSyncLobbyState with the caller's IGame, GameMode
 * and NetworkLocation.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Lobby
{
    public class AOSetupNewGameLobby : IAsyncOperation
    {
        private IMenuSystem _menuSystem;
        private IGame _game;
        private NetworkLocation _networkLocation;
        private GameMode _mode;
        private IAOUtils _aoUtils;

        public AOSetupNewGameLobby(IMenuSystem menuSystem, IGame game, NetworkLocation networkLocation, GameMode mode, IAOUtils aoUtils)
        {
            _menuSystem = menuSystem;
            _game = game;
            _networkLocation = networkLocation;
            _mode = mode;
            _aoUtils = aoUtils;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            OnProgress?.SafeInvoke(new OnProgressPayload
            {
                ProgressPercent = 0.1f,
                LoadingText = _menuSystem.Localization.GetText("Lobby/AOSetupNewGameLobby/SettingUp"),
                LoadingScreenId = 3
            });

            _aoUtils.SetupNewGameLobby(_networkLocation, OnProgress).Wait(() =>
            {
                _menuSystem.SceneLoader.StartAsyncOperation(container =>
                {
                    container.BindInterfacesAndSelfTo<AOSyncLobbyState>().AsSingle();
                    container.Bind<IGame>().FromInstance(_game).AsSingle();
                    // Unlike the loaded-game path, the mode and network location are not derived
                    // from saved state; they come straight from the constructor arguments.
                    container.BindInstance(_mode).AsSingle();
                    container.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
                });
            });
        }
    }
}
