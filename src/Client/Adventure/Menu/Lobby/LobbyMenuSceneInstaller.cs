/*
 * Binds the lobby scene's services by taking existing instances from the current game's client
 * context, and from its server context when there is one, rather than creating new ones. The scene
 * therefore shares the lobby facade, AI difficulty settings and chat system with the networking
 * layer.
 */
namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    using Fennelia.Networking;
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Client.Lobby;
    using SongsOfConquest.Common.Chat;
    using SongsOfConquest.Common.Lobby;
    using Zenject;

    public class LobbyMenuSceneInstaller : MonoInstaller<LobbyMenuSceneInstaller>
    {
        [Inject] private ILavaNetManager _lavaNetManager;

        public override void InstallBindings()
        {
            var lobbyFacade = _lavaNetManager.currentGame.client.Context.GetInstance<IClientLobbyFacade>();
            Container.Bind(typeof(ICommonLobbyFacade), typeof(IClientLobbyFacade)).FromInstance(lobbyFacade).AsSingle();

            var aiAdventureDifficultySettings = _lavaNetManager.currentGame.client.Context.GetInstance<IAiAdventureDifficultySettings>();
            Container.Bind(typeof(IAiAdventureDifficultySettings)).FromInstance(aiAdventureDifficultySettings).AsSingle();

            // The server lobby cache is bound only when a server exists and already provides one,
            // so on a pure client IServerLobbyCache stays unbound.
            if (_lavaNetManager.currentGame.server != null && _lavaNetManager.currentGame.server.Context.HasInstance<IServerLobbyCache>())
            {
                var serverCache = _lavaNetManager.currentGame.server.Context.GetInstance<IServerLobbyCache>();
                Container.Bind(typeof(IServerLobbyCache)).FromInstance(serverCache).AsSingle();
            }

            // NonLazy creates both disconnect handlers when the scene is installed instead of
            // waiting for something to request them.
            Container.BindInterfacesAndSelfTo<ServerLobbyDisconnectHandler>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ClientLobbyDisconnectHandler>().AsSingle().NonLazy();

            Container.Bind<IClientChatSystem>().FromInstance(_lavaNetManager.currentGame.client.Context.GetInstance<IClientChatSystem>()).AsSingle();
        }
    }
}
