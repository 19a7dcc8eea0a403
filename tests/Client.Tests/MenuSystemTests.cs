using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class MenuSystemTests
    {
        [Fact]
        public void EscapePausesASkirmishWithoutRestartAndResumeCloses()
        {
            Host host = new Host("Adventure");
            host.Frames(2);

            host.Execute("key Escape");
            host.Frames(2);
            string pause = host.Dump();
            Assert.Contains("_text \"Pause/Resume\"", pause);
            Assert.Contains("_text \"Pause/SaveGame\"", pause);
            Assert.DoesNotContain("Pause/Restart", pause);
            Assert.NotNull(host.Find("PauseMenuUIBlockerInstaller/Blocker"));

            host.Execute("click PauseMenuInstaller/ResumeButton");
            host.Frames(2);

            Assert.Null(host.Find("PauseMenuUIBlockerInstaller/Blocker"));
        }

        [Fact]
        public void RestartInACampaignMissionStartsTheMissionAgain()
        {
            Host host = MainMenuPagesTests.ArleonCampaignMap();
            MainMenuPagesTests.StartArleonMission(host);

            string console = PlayerLines.Run(host, "key Escape", "frames 5", "click PauseMenuInstaller/RestartButton", "frames 5", "click ConfirmPopup/_yesButton", "frames 300");

            Assert.Contains("[Game log] Adventure/Log/PlayerDisconnected(root)", console);
            Assert.Contains("Setting AI mode of team 1 in campaign to ForceActiveConstant", console);
            Assert.NotNull(host.Find("AdventureSceneInstaller"));
        }

        [Fact]
        public void AGameSavedByNameAndAQuickSaveAreListedForLoadingAndLoadWithoutError()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            PlayerLines.Run(host, "key Escape", "frames 2", "click PauseMenuInstaller/SaveGameButton", "frames 2",
                "type SaveLoadGameMenuInstaller/NameInputField Before the siege", "click SaveLoadGameMenuInstaller/SaveButton", "frames 2", "key F5", "frames 2");

            PlayerLines.Run(host, "key Escape", "frames 2", "click PauseMenuInstaller/LoadGameButton", "frames 3");
            string list = host.Dump();
            Assert.Contains("_text \"Before the siege\"", list);
            Assert.Contains("_text \"QuickSave\"", list);

            string console = PlayerLines.Run(host, "click EntryPrefab(Clone)", "frames 5", "key F9", "frames 5");

            Assert.DoesNotContain("Failed to", console);
            Assert.DoesNotContain("Error", console);
        }
    }
}
