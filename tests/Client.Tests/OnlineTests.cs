using EnginePlayer;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Common.Lobby;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class OnlineTests
    {
        private static T Project<T>() => ProjectContext.Instance.Container.Resolve<T>();

        [Fact]
        public void LocalGameReachesTheLobbyThroughItsSetup()
        {
            Host host = new Host();
            host.Frames(2);

            Project<MainMenuManagerContainer>().CurrentManager.ChangeScene(MainMenuSceneType.OtherTestsAndStuff);
            host.Frames(30);

            Assert.NotNull(host.Find("LobbyNavigation"));
            Assert.Equal(LobbyStateType.New, Project<ILavaNetManager>().currentGame.client.Context.GetInstance<IClientLobbyFacade>().StateType);
        }
    }
}
