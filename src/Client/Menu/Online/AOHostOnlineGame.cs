/*
 * Hosts an online game through the shared async-operation utilities and, when hosting succeeds,
 * loads the multiplayer adventure map with the hosted game bound as a client-side multiplayer
 * session. OnProgress is handed straight to the hosting call, so it has to be assigned before
 * Start to receive updates. On failure a confirm message shows the error, and dismissing it
 * abandons the game toward the lobby or the main menu, depending on the settings type. The static
 * HostGame is a separate entry point that starts a lobby-setup operation for a game that already
 * exists.
 */
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Utilities;
using Fennelia.Networking;
using Fennelia.Utilities;

using Zenject;
using System;

namespace SongsOfConquest.Client.Menu.Online
{
    public class AOHostOnlineGame : IAsyncOperation
    {
        private IMenuSystem _menuSystem;
        private HostOnlineGameSettings _settings;
        private IAOUtils _aoUtils;
        private IGame _game;
        private bool _isRunning;

        public Action<OnProgressPayload> OnProgress { get; set; }

        public AOHostOnlineGame(IMenuSystem menuSystem, HostOnlineGameSettings settings, IAOUtils aoUtils)
        {
            _menuSystem = menuSystem;
            _settings = settings;
            _aoUtils = aoUtils;
        }

        public void Start()
        {
            // The Wait callback runs once hosting completes, and the result carries both the
            // success flag and, on success, the game to bind.
            _aoUtils.HostGame(_settings, OnProgress).Wait(result =>
            {
                if (result.Success)
                {
                    if (_settings.GameMode == GameMode.MultiPlayer)
                    {
                        // The loading screen is shown but needs no key press to continue, and the
                        // installer binds the hosted game, the multiplayer mode and the client
                        // network location as singles in the new scene's container.
                        _menuSystem.SceneLoader.Load(MainMenuSceneType.MultiplayerAdventureMap, new SceneLoaderOptions() { UseLoadingScreen = true, RequireInputToContinue = false }, x => 
                        {
                            x.Bind<IGame>().FromInstance(result.Game).AsSingle();
                            x.Bind<GameMode>().FromInstance(GameMode.MultiPlayer).AsSingle();
                            x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Client).AsSingle();
                        });
                    }
                    else
                    {
                        // Only multiplayer mode is handled, so any other mode throws from inside
                        // the completion callback instead of loading a scene.
                        throw new NotImplementedException(_settings.GameMode.ToString());
                    }
                }
                else
                {
                    _menuSystem.ShowMessage(string.Empty, result.ErrorMessage, _menuSystem.Localization.GetText("Common/Confirm")).Wait(_ =>
                    {
                        Stop();
                    });
                }
            });
        }

        // Goes on with a game that this client already hosts: its lobby is set up and opened.
        public static void HostGame(IMenuSystem menuSystem, IGame game, HostOnlineGameSettings settings)
        {
            if (settings.Type == HostOnlineGameType.LoadedGame)
            {
                // A continued save sets up its lobby from the loaded state and metadata.
                menuSystem.SceneLoader.StartAsyncOperation(container =>
                {
                    container.BindInterfacesAndSelfTo<SongsOfConquest.Common.Lobby.AOSetupLoadedGameLobby>().AsSingle();
                    container.Bind<IGame>().FromInstance(game).AsSingle();
                    container.BindInstance(settings.LoadedMetadata).AsSingle();
                    container.BindInstance(settings.LoadedState).AsSingle();
                });
                return;
            }

            // Every settings type other than a loaded game sets up a fresh lobby, binding the game
            // mode and the online network location in place of saved metadata and state.
            menuSystem.SceneLoader.StartAsyncOperation(container =>
            {
                container.BindInterfacesAndSelfTo<SongsOfConquest.Common.Lobby.AOSetupNewGameLobby>().AsSingle();
                container.Bind<IGame>().FromInstance(game).AsSingle();
                container.BindInstance(settings.GameMode).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Online).AsSingle();
            });
        }

        private void Stop()
        {
            if (_settings.Type == HostOnlineGameType.AdventureSession)
            {
                // Adventure sessions return to the multiplayer lobby with the game mode bound for
                // that scene, and every other type returns to the main menu with no extra
                // bindings.
                _menuSystem.AbandonGame(_game, MainMenuSceneType.MultiplayerLobby, container => container.BindInstance(_settings.GameMode).AsSingle());
            }
            else
            {
                _menuSystem.AbandonGame(_game, MainMenuSceneType.MainMenu, null);
            }
        }
    }
}
