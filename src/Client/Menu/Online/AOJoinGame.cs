/*
 * Joins an online lobby by its unique id, reporting progress along the way, and on success loads
 * the multiplayer adventure map with the network manager's current game bound as a client session.
 * A failed join shows the error in a confirm box, and dismissing it abandons the current game back
 * to the multiplayer lobby. OnProgress is passed into the join call, so it is assigned before
 * Start to receive updates. The static JoinGame is a separate entry point that starts a
 * lobby-state sync operation for a game that has already been joined.
 */
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Multiplayer;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using Fennelia.Networking;
using Fennelia.Utilities;
using System;

using Zenject;

namespace SongsOfConquest.Client.Menu.Online
{
    public class AOJoinGame : IAsyncOperation
    {
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly string _uniqueLobbyId;
        private readonly IAOUtils _aoUtils;
        private readonly ILavaNetManager _lavaNetManager;

        public Action<OnProgressPayload> OnProgress { get; set; }

        /// <summary>
        /// Parameters supplied through the container. The injected constructor takes the lobby id
        /// from here.
        /// </summary>
        public class Settings
        {
            public GameMode GameMode;
            public string UniqueLobbyId;
        }

        /// <summary>
        /// Zenject builds the operation through this constructor, which unpacks the settings and
        /// chains to the explicit constructor so both ways of creating it fill the same fields.
        /// </summary>
        [Inject]
        public AOJoinGame(IMenuSystem menuSystem, ILocalizationHandler localizationHandler, Settings settings, IAOUtils aoUtils, ILavaNetManager lavaNetManager)
            : this(menuSystem, localizationHandler, settings.UniqueLobbyId, aoUtils, lavaNetManager)
        {
        }

        public AOJoinGame(IMenuSystem menuSystem, ILocalizationHandler localizationHandler, string uniqueLobbyId, IAOUtils aoUtils, ILavaNetManager lavaNetManager)
        {
            _menuSystem = menuSystem;
            _localizationHandler = localizationHandler;
            _uniqueLobbyId = uniqueLobbyId;
            _aoUtils = aoUtils;
            _lavaNetManager = lavaNetManager;
        }

        public void Start()
        {
            ConnectOnline();
        }

        private void ConnectOnline()
        {
            // Sends a zero-percent report, whose text is formatted with the lobby id, before the
            // join call starts, so a loading display has text before any network progress arrives.
            OnProgress.SafeInvoke(new OnProgressPayload()
            {
                ProgressPercent = 0f,
                LoadingText = _localizationHandler.GetText("Networking/JoinGame", _uniqueLobbyId),
                LoadingScreenId = 3
            });

            _aoUtils.JoinGame(_uniqueLobbyId, OnProgress).Wait(result =>
            {
                if (result.Success)
                {
                    _menuSystem.SceneLoader.Load(MainMenuSceneType.MultiplayerAdventureMap, new SceneLoaderOptions { UseLoadingScreen = true, RequireInputToContinue = false }, x =>
                    {
                        // The bound game is read from the network manager when the scene installs,
                        // not taken from the join result.
                        x.Bind<IGame>().FromInstance(_lavaNetManager.currentGame).AsSingle();
                        x.Bind<GameMode>().FromInstance(GameMode.MultiPlayer).AsSingle();
                        x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Client).AsSingle();
                    });
                }
                else
                {
                    _menuSystem.ShowMessage(string.Empty, result.ErrorMessage, _localizationHandler.GetText("Common/Confirm")).Wait(confirmResponse =>
                    {
                        Stop();
                    });
                }
            });
        }

        // Goes on with a game that this client has joined: the host's lobby state is synced and the lobby opened.
        public static void JoinGame(IMenuSystem menuSystem, IGame game, GameMode gameMode, string nickname, int addons)
        {
            // Binds the sync operation together with the game, the mode and the online network
            // location as singles, for the container that the scene loader's async operation uses.
            menuSystem.SceneLoader.StartAsyncOperation(container =>
            {
                container.BindInterfacesAndSelfTo<SongsOfConquest.Common.Lobby.AOSyncLobbyState>().AsSingle();
                container.Bind<IGame>().FromInstance(game).AsSingle();
                container.BindInstance(gameMode).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Online).AsSingle();
            });
        }

        private void Stop()
        {
            // Always leaves for the multiplayer lobby whatever the failure was, binding the
            // multiplayer mode into that scene's container.
            _menuSystem.AbandonGame(_lavaNetManager.currentGame, MainMenuSceneType.MultiplayerLobby, container => container.BindInstance(GameMode.MultiPlayer).AsSingle());
        }
    }
}
