using EnginePlayer;
using Fennelia.Networking;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class LobbyTests
    {
        // From the main menu a local game is made and its lobby opened, with the bindings the lobby sync gives it.
        private static Host OpenLobby(out IGame game)
        {
            Host host = new Host();
            host.Frames(2);
            DiContainer project = ProjectContext.Instance.Container;
            project.Resolve<IAOUtils>().LocalAdventure(NetworkLocation.Local);
            IGame localGame = game = project.Resolve<ILavaNetManager>().currentGame;
            project.Resolve<ISceneLoader>().Load(MainMenuSceneType.AdventureLobby, new SceneLoaderOptions { UseLoadingScreen = false }, x =>
            {
                x.Bind<IGame>().FromInstance(localGame).AsSingle();
                x.Bind<GameMode>().FromInstance(GameMode.Adventure).AsSingle();
                x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Local).AsSingle();
            });
            host.Frames(10);
            return host;
        }

        [Fact]
        public void MainMenuOpensTheLobbyOnTheMapTypePage()
        {
            Host host = OpenLobby(out _);

            Assert.NotNull(host.Find("LobbyNavigation"));
            Assert.Equal("Lobby/MapTypeMenu/Title", host.Find("MainMenuSceneInstaller/TitleText").GetComponent<UITextMesh>().Text);
            Assert.Equal("Common/BackToMainMenu", host.Find("LobbyNavigation/_commonBackButton/_text").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void HostChangesMatchRulesOnlyWhenApplied()
        {
            Host host = OpenLobby(out IGame game);
            IClientLobbyFacade lobby = game.client.Context.GetInstance<IClientLobbyFacade>();

            host.Click("LobbyMapSettings/_changeMapSettingsButton/_button");
            host.Click("_lobbyMapSettingsMenu/_contentContainer/TogglePrefab(Clone)DisableRandomEvents/_toggle");
            host.Click("_lobbyMapSettingsMenu/_cancelButton/_button");
            Assert.False(lobby.MapSettings.DisableRandomEvents);

            host.Click("LobbyMapSettings/_changeMapSettingsButton/_button");
            host.Click("_lobbyMapSettingsMenu/_contentContainer/TogglePrefab(Clone)DisableRandomEvents/_toggle");
            host.Click("_lobbyMapSettingsMenu/_applyButton/_button");
            Assert.True(lobby.MapSettings.DisableRandomEvents);
        }
    }
}
