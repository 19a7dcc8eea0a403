using System;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    // A client in a lobby that loses its host says so and goes back to the main menu.
    public class ClientLobbyDisconnectHandler : IInitializable, IDisposable
    {
        private readonly IGame _game;
        private readonly IClientLobbyFacade _lobbyFacade;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localization;

        public ClientLobbyDisconnectHandler(IGame game, IClientLobbyFacade lobbyFacade, IMenuSystem menuSystem, ILocalizationHandler localization)
        {
            _game = game;
            _lobbyFacade = lobbyFacade;
            _menuSystem = menuSystem;
            _localization = localization;
        }

        public void Initialize()
        {
            _lobbyFacade.NetworkPlayerManager.OnPlayerDisconnected += HandlePlayerDisconnected;
        }

        public void Dispose()
        {
            _lobbyFacade.NetworkPlayerManager.OnPlayerDisconnected -= HandlePlayerDisconnected;
        }

        private void HandlePlayerDisconnected(IPlayer player)
        {
            // The host (the first client, id 0) sees to the teams of leaving clients itself; a client that leaves the game itself
            // hears every player go, the host too, and is left with none.
            if (_lobbyFacade.IsHosting || player.ClientID != 0 || _lobbyFacade.NetworkPlayerManager.All.Length == 0)
            {
                return;
            }

            _menuSystem.ShowMessage(_localization.GetText("Lobby/HostDisconnected/Header"), _localization.GetText("Lobby/HostDisconnected/Message"), _localization.GetText("Common/Confirm"))
                .Wait(_ => _menuSystem.AbandonGame(_game, MainMenuSceneType.MainMenu));
        }
    }

    // When the lobby scene was opened directly, finishes the scene loading that no loading
    // screen will finish.
    public class DebugInstallerWaiter : IInitializable
    {
        private readonly ISceneLoader _sceneLoader;

        public DebugInstallerWaiter([InjectOptional] ISceneLoader sceneLoader)
        {
            _sceneLoader = sceneLoader;
        }

        public void Initialize()
        {
            if (_sceneLoader != null && _sceneLoader.State == SceneLoaderState.NeedFinishingStep)
            {
                _sceneLoader.FinalizeLoading();
            }
        }
    }
}
