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
        // The main menu's skirmish button makes a local game and opens its lobby.
        private static Host OpenLobby(out IGame game)
        {
            Host host = new Host();
            host.Frames(2);
            host.Click("MainMenuInstaller/SkirmishButton/_button");
            host.Frames(30);
            game = ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame;
            return host;
        }

        [Fact]
        public void MainMenuOpensTheLobbyOnTheMapTypePage()
        {
            Host host = OpenLobby(out IGame game);

            Assert.NotNull(host.Find("LobbyNavigation"));
            Assert.Equal(LobbyStateType.New, game.client.Context.GetInstance<IClientLobbyFacade>().StateType);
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
