/*
 * Drives the player through a Host with scripted input lines and checks the pause, save and load,
 * lobby and tooltip menus by searching the text of its scene dumps. Each test builds its own Host,
 * sends lines such as key, click, type and hover, and runs frames so the UI can settle before
 * Dump, Section or Find reads it.
 */
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Tests in the Player collection run one after another with the other player test classes,
    /// never in parallel with them.
    /// </summary>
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
            // While the Blocker object exists, clicks behind the pause menu are caught; its
            // absence after Resume is how the test knows the menu closed.
            Assert.NotNull(host.Find("PauseMenuUIBlockerInstaller/Blocker"));

            host.Execute("click PauseMenuInstaller/ContainerTransform/ResumeButton");
            host.Frames(2);

            Assert.Null(host.Find("PauseMenuUIBlockerInstaller/Blocker"));
        }

        [Fact]
        public void RestartInACampaignMissionStartsTheMissionAgain()
        {
            Host host = MainMenuPagesTests.ArleonCampaignMap();
            MainMenuPagesTests.StartArleonMission(host);

            // Restart asks for confirmation first, and the 300 frames give the mission time to end
            // the session and load again before the console text is collected.
            string console = PlayerLines.Run(host, "key Escape", "frames 5", "click PauseMenuInstaller/ContainerTransform/RestartButton", "frames 5", "click ConfirmPopup/_yesButton", "frames 300");

            Assert.Contains("[Game log] Adventure/Log/PlayerDisconnected(root)", console);
            Assert.Contains("Setting AI mode of team 1 in campaign to ForceActiveConstant", console);
            Assert.NotNull(host.Find("AdventureSceneInstaller"));
        }

        [Fact]
        public void AGameSavedByNameAndAQuickSaveLoadWithTheirFiguresAndRound()
        {
            // The named save is made before any move. The commander at (5, 5) is then clicked, (8,
            // 5) is clicked twice to send it there, F5 quick-saves, and ending the turn moves the
            // round to 2, so each save can be told apart by position and round.
            Host host = Starts.Adventure("key Escape", "frames 2", "click PauseMenuInstaller/ContainerTransform/SaveGameButton", "frames 2",
                "type SaveLoadGameMenuInstaller/ContainerTransform/NameInputField Before the siege", "click SaveLoadGameMenuInstaller/ContainerTransform/SaveButton", "frames 2",
                "tile 5 5", "tile 8 5", "tile 8 5", "frames 120", "key F5", "frames 2", "click EndTurnHUDInstaller/EndTurnButton", "frames 60");
            Assert.Contains("RoundLabel(<color=#FFFFFF>2</color>)", host.Dump());

            string list = host.DumpAfter("key Escape", "frames 2", "click PauseMenuInstaller/ContainerTransform/LoadGameButton", "frames 3");
            Assert.Contains("_text \"QuickSave\"", list);
            // The entry loaded here holds the named save's figures, the commander back at (5, 5)
            // in round 1; Space dismisses the loading screen, which waits for a key.
            string loaded = host.DumpAfter("click EntryPrefab(Clone)", "frames 60", "key Space", "frames 60");
            Assert.Contains("Commander 4 [at (5.00, 0.00, 5.00)]", loaded);
            Assert.Contains("RoundLabel(<color=#FFFFFF>1</color>)", loaded);
            Assert.Null(host.Find("LoadingScreenInstaller"));

            // F9 loads the quick save, so the commander is back where it stood when F5 was
            // pressed.
            Assert.Contains("Commander 4 [at (8.00, 0.00, 5.00)]", host.DumpAfter("key F9", "frames 60", "key Space", "frames 60"));
        }

        [Fact]
        public void ALobbyRowsNameOpensTheUserMenuWhoseSetNameRenamesTheTeam()
        {
            Host host = new Host();
            string menu = host.DumpAfter("frames 2", "click MainMenuInstaller/SkirmishButton/_button", "frames 30", "click ContentParent/PlayerEntryPrefab(Clone)/_nameButton", "frames 2");
            Assert.Contains("_buttonLabel \"Lobby/LobbyPlayerMenu/SetName\"", menu);

            // SetName opens a popup with an input field, and confirming it must both rename the
            // row's team and close the user menu, leaving no user button entry.
            string lobby = host.DumpAfter("click userButtonEntry(Clone)/_button", "frames 2", "type _popupPrefab(Clone)/_inputField Red Riders", "click _popupPrefab(Clone)/_confirmButton", "frames 2");

            Assert.Contains("_nameText \"Red Riders\"", lobby);
            Assert.Null(host.Find("userButtonEntry(Clone)"));
        }

        [Fact]
        public void HoveringTheNonAggressionPactButtonDrawsItsDetails()
        {
            Host host = Starts.Adventure("click KingdomInformationHUDInstaller/PlayerButton", "frames 10", "hover _nonAggressionPactButton/_button", "frames 2");

            string tooltip = host.Section("WidgetTooltip");
            Assert.Contains("_textMesh \"Adventure/NonAggressionPact/TooltipTitle\"", tooltip);
            Assert.Contains("RemoteStatusLabel(Team 2, <color=#E05A4F>Adventure/NonAggressionPact/HostileStatus</color>)", tooltip);
        }

        [Fact]
        public void HoveringTheLobbysMapSettingsFactionAndCommanderDrawsTheirDetails()
        {
            const string Row = "ContentParent/PlayerEntryPrefab(Clone)/";
            Host host = new Host();
            // Each hover is followed by frames so the shared WidgetTooltip is redrawn before
            // Section reads it.
            host.DumpAfter("frames 2", "click MainMenuInstaller/SkirmishButton/_button", "frames 30", "hover LobbyMapSettings/_changeMapSettingsButton", "frames 2");
            Assert.Contains("Lobby/MapSettings/ResourcesMultiplier/Normal", host.Section("WidgetTooltip"));

            host.DumpAfter("click " + Row + "_factionButton/_button", "click IconDropdown/_itemContainer/Arleon", "hover " + Row + "_factionButton", "frames 2");
            Assert.Contains("_textMesh \"Factions/Arleon\"", host.Section("WidgetTooltip"));

            // The commander tooltip must show the chosen name and the offense stat line.
            host.DumpAfter("click " + Row + "_wielderButton/_button", "click IconDropdown/_itemContainer/Ela", "hover " + Row + "_wielderButton", "frames 2");
            string commander = host.Section("WidgetTooltip");
            Assert.Contains("_textMesh \"Wielders/Ela\"", commander);
            Assert.Contains("Commanders/Details/CommanderStat/Offense", commander);
        }
    }
}
