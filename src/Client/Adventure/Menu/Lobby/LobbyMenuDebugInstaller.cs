/*
 * Prepares a working lobby when the lobby scene is the first scene loaded, which matters because
 * no menu flow has filled in lobby data. Both lobby facades are first reset to an empty
 * LobbyState, the local player and every team receive generated names, and a lobby state built
 * from the current game is then deserialized into both facades. A DebugInstallerWaiter is bound to
 * the container last.
 */
namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    using Fennelia.Networking;
    using Fennelia.Utilities;
    using SongsOfConquest.Addons;
    using SongsOfConquest.Client.Adventure.Debugging;
    using SongsOfConquest.Client.Menu.Utils;
    using SongsOfConquest.Common.Chat;
    using SongsOfConquest.Common.Lobby;
    using SongsOfConquest.Common.Localization;
    using SongsOfConquest.Common.Utilities;
    using Zenject;

    public class LobbyMenuDebugInstaller : AbstractDebugMonoInstaller
    {
        [InjectOptional] private IGame _game;
        [Inject] private IJsonSerializer _jsonSerializer;
        [Inject] private ILocalizationHandler _localization;
        [Inject] private ILobbyStateFactory _lobbyStateFactory;
        [Inject] private ILavaNetManager _lavaNet;
        [Inject] private IAddonManager _addonManager;

        public override void InstallIfInitialScene()
        {
            var serverFacade = _game.server.Context.GetInstance<IServerLobbyFacade>();
            var clientFacade = _game.client.Context.GetInstance<IClientLobbyFacade>();

            // An empty state is loaded first so both facades hold valid data before teams and
            // players are set up.
            serverFacade.Deserialize(_jsonSerializer.ToJson(new LobbyState()));
            clientFacade.Deserialize(_jsonSerializer.ToJson(new LobbyState()));

            _game.client.Players.Setup(
                NameGenerator.GetTeamName(_localization),
                _addonManager.AllAsInt);

            foreach (var team in _game.server.Teams.All)
            {
                // Each team gets one generated name, applied to server and client alike so both
                // sides agree.
                var teamName = NameGenerator.GetTeamName(_localization);
                _game.server.Teams.SetName(team.TeamID, teamName);
                _game.client.Teams.SetName(team.TeamID, teamName);
            }

            _game.client.Commands.SetProcessingMode(Fennelia.Networking.Commands.CommandProcessingMode.Off); // No sync is needed since this runs locally

            // Async loading is switched off so Create completes during Wait; the flag is restored
            // inside the callback before the finished state is copied to both facades.
            LobbyStateFactory.DisableAsyncLoading = true;
            _lobbyStateFactory.Create(_game, null, _ => { })
                .Wait(lobbyState =>
                {
                    LobbyStateFactory.DisableAsyncLoading = false;

                    serverFacade.Deserialize(_jsonSerializer.ToJson(lobbyState));
                    clientFacade.Deserialize(_jsonSerializer.ToJson(lobbyState));
                });

            Container.BindInterfacesAndSelfTo<DebugInstallerWaiter>().AsSingle().NonLazy();
        }

        public override void InstallIfUnityEditor()
        {
        }
    }
}
