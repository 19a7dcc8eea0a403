/*
 * Synchronises lobby state, then loads the Lobby menu scene. Both setup operations bind this class
 * into a scene container along with the IGame, GameMode and NetworkLocation its constructor takes.
 * Start reports 0 progress and lets IAOUtils.SyncLobbyState report through the same OnProgress
 * callback. The scene load is issued only from the follow-up passed to Wait.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.NetworkCallbacks.Adventure;
using Fennelia.Utilities.JobUtils;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Logging;
using SongsOfConquest.Common.Utilities;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Common.Lobby
{
    public class AOSyncLobbyState : IAsyncOperation
    {
        private readonly IGame _game;
        private readonly GameMode _gameMode;
        private readonly NetworkLocation _networkLocation;
        private readonly IMenuSystem _menuSystem;
        private readonly IAOUtils _aoUtils;

        public AOSyncLobbyState(
            IGame game,
            GameMode gameMode,
            NetworkLocation networkLocation,
            IMenuSystem menuSystem,
            IAOUtils aoUtils
        )
        {
            _game = game;
            _gameMode = gameMode;
            _networkLocation = networkLocation;
            _menuSystem = menuSystem;
            _aoUtils = aoUtils;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }
        
        public void Start()
        {
            var clientTeam = _game.client.Teams.GetAllForPlayer(_game.client.ClientID).FirstOrDefault();
            
            // Starts at 0, below the 0.1 the setup operations reported, and keeps the same loading
            // screen id of 3.
            OnProgress?.SafeInvoke(new OnProgressPayload
            {
                ProgressPercent = 0f,
                LoadingText = _menuSystem.Localization.GetText("Lobby/AOSyncLobbyState/Syncing"),
                LoadingScreenId = 3
            });

            _aoUtils.SyncLobbyState(OnProgress).Wait(() =>
            {
                _menuSystem.SceneLoader.Load(
                    MainMenuSceneType.Lobby,
                    new SceneLoaderOptions
                    {
                        UseLoadingScreen = true,
                        RequireInputToContinue = false,
                    },
                    x =>
                    {
                        // Rebinds the game, mode and network location carried through the chain,
                        // so the Lobby scene's container can resolve them.
                        x.Bind<IGame>().FromInstance(_game).AsSingle();
                        x.Bind<GameMode>().FromInstance(_gameMode).AsSingle();
                        x.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
                    }
                );
            });
        }
    }
}
