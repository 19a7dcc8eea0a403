using EnginePlayer;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class MainMenuTests
    {
        [Fact]
        public void StartReachesTheMainMenuPage()
        {
            Host host = new Host();
            host.Frames(2);

            Assert.NotNull(host.Find("MainMenuInstaller/QuitButton"));
            Assert.Contains("MainMenuContentScene", UnityEngine.SceneManagement.SceneManager.GetSceneAt(1).name);
        }

        [Fact]
        public void QuitAsksForConfirmationAndOnlyYesQuits()
        {
            Host host = new Host();
            host.Frames(2);

            host.Click("MainMenuInstaller/QuitButton");
            Assert.NotNull(host.Find("QuitToDesktopPopupInstaller/ContainerTransform"));
            host.Click("QuitToDesktopPopupInstaller/CancelButton");
            Assert.False(Application.QuitRequested);
            Assert.Null(host.Find("QuitToDesktopPopupInstaller/ContainerTransform"));

            host.Click("MainMenuInstaller/QuitButton");
            host.Click("QuitToDesktopPopupInstaller/ConfirmButton");
            Assert.True(Application.QuitRequested);
        }
    }
}
