/*
 * Checks the loading screen between scenes: going back from the campaign selection first shows the
 * loading text, after 60 frames asks for a key, and stays until Space is pressed, after which the
 * main menu and its campaign button return.
 */
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class SceneLoaderTests
    {
        [Fact]
        public void TheLoadingScreenShowsItsTextsAndWaitsForAKeyBeforeTheMainMenu()
        {
            Host host = new Host();
            host.Frames(2);
            host.Execute("click MainMenuInstaller/CampaignButton");
            host.Frames(3);

            host.Execute("click CampaignSelectMenuInstaller/BackButton");
            Assert.Contains("LoadingText \"Common/LoadingMenu/LoadingScene\"", host.Dump());
            host.Frames(60);
            Assert.Contains("_loadingText \"Common/LoadingMenu/PressAnyKeyToContinue\"", host.Dump());
            Assert.NotNull(host.Find("LoadingScreenInstaller"));

            host.Execute("key Space");
            host.Frames(60);

            Assert.Null(host.Find("LoadingScreenInstaller"));
            Assert.NotNull(host.Find("MainMenuInstaller/CampaignButton"));
        }
    }
}
