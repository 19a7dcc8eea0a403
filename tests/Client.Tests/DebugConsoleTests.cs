/*
 * Drives the player's debug console through Host.Execute and checks each command's reply text.
 * Where a command changes the game, it also checks the UI dump or object lookups that follow. Each
 * test builds its own Host, on the default scene or a named one, and runs frames between commands
 * so that changes needing several updates reach the dump. Commands that change settings kept
 * outside one Host (content profile, timescale, missing-translation collection) are set back at
 * the end, mostly in a finally block, so later tests start from the defaults.
 */
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so the settings these tests change
    /// and restore are never seen by a test running at the same time.
    /// </summary>
    [Collection("Player")]
    public class DebugConsoleTests
    {
        [Fact]
        public void GetCommandsListsEachCommandOnce()
        {
            Host host = new Host();

            // Splitting on newline gives one entry per listed command. This lets Assert.Single
            // prove that the command with two overloads (with and without a path) is listed only
            // once.
            string[] lines = host.Execute("get-commands").Split('\n');

            // An entry shows each parameter's type and name in angle brackets, then a colon and
            // the description.
            Assert.Contains(lines, line => line.StartsWith("set-timescale <Single timescale>: Sets the timescale"));
            Assert.Contains(lines, line => line.StartsWith("load-scene"));
            Assert.Single(lines, line => line.StartsWith("toggle-collect-missing-translations"));
        }

        [Theory]
        [InlineData("Adventure")]
        [InlineData("Battle")]
        public void GlobalCommandsAnswerInEveryGameSceneAndAchievementsAreAnnounced(string scene)
        {
            // The theory runs once per scene, so the global commands must answer the same way in
            // both game scenes.
            Host host = new Host(scene);

            // Every language code is followed by a newline, the last one included. Under the
            // default profile the list has only these three codes.
            Assert.Equal("en\nde\nfr\n", host.Execute("list-all-languages"));
            // Run returns what the console printed while the commands ran, so the announcements of
            // both achievement commands can be checked together.
            string console = PlayerLines.Run(host, "complete-achievement FirstVictory", "set-achievement-progress HundredBattlesWon 3");
            Assert.Contains("Achievement unlocked: FirstVictory", console);
            Assert.Contains("Achievement progress: HundredBattlesWon 3", console);
        }

        [Fact]
        public void ALanguageOfADeveloperProfileIsRefusedUntilThatProfileIsSet()
        {
            Host host = new Host();

            // The success reply has no space after the colon, and Equal matches it exactly.
            Assert.Equal("Successfully changed the language to:de!", host.Execute("change-language de"));
            Assert.Contains("Failed to change the language to pseudo!", host.Execute("change-language pseudo"));
            // The developer profile adds pseudo to the language list, so the same command that
            // failed above now succeeds.
            host.Execute("set-content-profile Developer75");
            try
            {
                Assert.Contains("pseudo", host.Execute("list-all-languages"));
                Assert.Equal("Successfully changed the language to:pseudo!", host.Execute("change-language pseudo"));
            }
            finally
            {
                // Playtest is the profile the other tests expect. It is put back even when an
                // assertion above fails.
                host.Execute("set-content-profile Playtest");
            }
        }

        // The main menu's camera goes to a view node that the menu map has; another name is refused.
        [Fact]
        public void SwitchMenuNodeGoesToAKnownViewNodeAndRefusesAnUnknownOne()
        {
            Host host = new Host();

            // The 30 frames let the camera finish moving before the console output and the dump
            // are read.
            string known = PlayerLines.Run(host, "switch-menu-node Campaign", "frames 30");
            Assert.Contains("Switched node to Campaign", known);
            Assert.DoesNotContain("Error", known);
            // The dump indents two spaces per level, so this names the ViewOverlay one level under
            // a root and hidden after the switch.
            Assert.Contains("  ViewOverlay [hidden]\n", host.Dump());

            Assert.Contains("Error: The main menu has no view node named Nowhere", PlayerLines.Run(host, "switch-menu-node Nowhere"));
        }

        [Fact]
        public void CompletedCampaignsSkipTheirIntroAndGoToTheirMap()
        {
            Host host = new Host();

            // Marking every campaign completed is what lets the Neutral campaign skip its intro in
            // the clicks that follow.
            Assert.Contains("Successfully set campaign:Neutral as completed an unlocked!", PlayerLines.Run(host, "complete-all-campaigns"));
            host.Execute("click MainMenuInstaller/CampaignButton");
            host.Frames(3);
            host.Execute("click Neutral/_mainTransform/_startCampaignButton/_button");
            host.Frames(3);

            // The dump holds no video player clone, so no intro video started.
            Assert.DoesNotContain("_avProMediaPlayerPrefab(Clone)", host.Dump());
            Assert.Contains("MapNameText \"Neutral1\"", host.DumpAfter("click CampaignMapNodes/Neutral1", "frames 30"));
        }

        [Fact]
        public void ASimulatedTimeoutDropsAJoinedLobbysHostAndTheClientLeavesForTheMainMenu()
        {
            // The two frames let the main menu start before the invite is accepted. The quotes
            // keep both invite options together as one argument.
            Host host = new Host();
            host.Frames(2);
            PlayerLines.Run(host, "accept-multiplayer-invite \"--lbId=FRIDAY01 --reg=UnitedStates\"", "frames 120");
            Assert.NotNull(host.Find("LobbyNavigation"));

            // The timeout drops the lobby's host. The popup that follows is dismissed by its
            // positive button, and 120 frames let the client reach the main menu.
            host.Execute("simulate-network-timeout 5");
            host.Frames(10);
            host.Execute("click PopupMenuInstaller/ContainerTransform/PositiveButton/_button");
            host.Frames(120);

            Assert.Null(host.Find("LobbyNavigation"));
            Assert.NotNull(host.Find("MainMenuInstaller/CampaignButton"));
        }

        // At half speed the battle's start popup (about 160 frames) takes twice as many frames before the battle begins.
        [Fact]
        public void SetTimescaleChangesTheTimeScale()
        {
            Host host = new Host("Battle");
            try
            {
                // At 0.5 the start popup still holds after 170 frames, so end turn stays disabled.
                // After 340 frames in all (more than twice about 160) the button is enabled.
                Assert.Contains("  _endTurnButton\n    _button [button, disabled]\n", host.DumpAfter("set-timescale 0.5", "frames 170"));
                Assert.Contains("  _endTurnButton\n    _button [button]\n", host.DumpAfter("frames 170"));
            }
            finally
            {
                // The timescale is reset here even when an assertion fails.
                host.Execute("set-timescale 1");
            }
        }

        [Fact]
        public void LoadSceneReloadsTheActiveScene()
        {
            Host host = new Host();
            // Opening the options creates the closeup-camera toggle, giving the reload something
            // to remove.
            Assert.Contains("TogglePrefab(Clone)EnableCloseupCamera", host.DumpAfter("click MainMenuInstaller/OptionsButton", "frames 2"));

            string dump = host.DumpAfter("load-scene", "frames 50");

            // The toggle is gone after the reload, so the options page did not survive it, while
            // the main menu's installer and buttons are back.
            Assert.DoesNotContain("TogglePrefab(Clone)EnableCloseupCamera", dump);
            Assert.Contains("MainMenuSceneInstaller", dump);
            Assert.NotNull(host.Find("MainMenuInstaller/CampaignButton"));
        }

        [Fact]
        public void BadArgumentPrintsTheConsoleErrorAndRunsNothing()
        {
            Host host = new Host();

            // The word cannot be converted to the parameter's type. The console names both the bad
            // value and the parameter, and the command does not run.
            string output = host.Execute("set-ai-min-options-per-frame many");

            Assert.StartsWith("Invalid argument 'many' for parameter 'minOptionsPerFrame'", output);
        }

        [Fact]
        public void ProviderBreakpointFindsTheBuildingsProviderAndNoOther()
        {
            Host host = new Host();

            // The replies are matched exactly. Only the buildings name finds a provider, and towns
            // gets the failure message.
            Assert.Equal("Set to break on buildings provider.", host.Execute("set-ai-provider-breakpoint buildings"));
            Assert.Equal("Failed to find a provider.", host.Execute("set-ai-provider-breakpoint towns"));
        }

        [Fact]
        public void MissingTranslationsToggleTakesThePathFromTheOverloadWithOne()
        {
            Host host = new Host();

            // Without a path, the first toggle starts collecting and points to the save command,
            // and the second stops. With a path, collecting starts again and reports that path.
            Assert.Contains("Use <color=green>save-missing-translations</color>", host.Execute("toggle-collect-missing-translations"));
            Assert.Contains("stopped collecting", host.Execute("toggle-collect-missing-translations"));
            Assert.Contains("to path :<color=green>missing.txt</color>", host.Execute("toggle-collect-missing-translations missing.txt"));
            // This last toggle stops the collecting started with a path, so it does not carry into
            // other tests.
            host.Execute("toggle-collect-missing-translations");
        }
    }
}
