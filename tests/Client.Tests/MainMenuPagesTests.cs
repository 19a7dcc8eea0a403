/*
 * Drives the client's main menu pages through a Host: each test gets a new Host from Start, which
 * runs two frames before any input is sent. Tests send console lines such as click, key, type,
 * frames and set-gameconfig, then read the UI as an indented text dump, either whole, after
 * further lines through DumpAfter, or cut down to one object's children by the local Section
 * helper. An empty reply from Execute means the click found its target. Tests that change an
 * option, the content profile or the theme flag set it back at the end, the last two in finally
 * blocks. ArleonCampaignMap and StartArleonMission are chained: the first opens Arleon's campaign
 * map, and the second starts its first mission from there and returns the console log.
 */
using System;
using System.Linq;
using EnginePlayer;
using SongsOfConquest.Client.Menu;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The xUnit collection attribute puts these tests in one collection with the other Player
    /// classes, so they run one after another and not in parallel.
    /// </summary>
    [Collection("Player")]
    public class MainMenuPagesTests
    {
        /// <summary>
        /// Reassigning an existing variable through out lets a test start over from a fresh main
        /// menu partway through.
        /// </summary>
        private static void Start(out Host host)
        {
            host = new Host();
            host.Frames(2);
        }

        [Fact]
        public void AnOptionsToggleIsKeptWhenTheOptionsOpenAgain()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/OptionsButton");
            // The pattern leaves out the closing bracket, so it matches "[toggle on]" and any
            // state list that begins with on; it records the starting value, whatever an earlier
            // run left.
            bool before = host.Dump().Contains("TogglePrefab(Clone)EnableCloseupCamera\n        _toggle [toggle on");

            host.Execute("click ContentParent/TogglePrefab(Clone)EnableCloseupCamera/_toggle");
            host.Execute("click OptionsMenuInstaller/ContainerTransform/CloseButton");
            host.Execute("click MainMenuInstaller/OptionsButton");

            // After the page is closed and reopened, the toggle must read the opposite of its
            // starting value, which shows the flip outlived closing the page.
            Assert.Contains("TogglePrefab(Clone)EnableCloseupCamera\n        _toggle [toggle " + (before ? "off" : "on"), host.Dump());
            // Flips the option once more so it ends as it started.
            host.Execute("click ContentParent/TogglePrefab(Clone)EnableCloseupCamera/_toggle");
        }

        [Fact]
        public void EveryOptionsPageOpensFromTheMainMenu()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/OptionsButton");

            // Each of the nine names is matched against the suffix of a tab's CleanButton(Clone)
            // name.
            foreach (string page in new[] { "Gameplay", "Video", "Audio", "Controls", "LevelEditor", "Other", "BlockedPlayers", "Trailer", "Tutorials" })
            {
                // An empty reply means the tab button was found; Section returns an empty string
                // for an object with no children, so NotEmpty shows the page put content under
                // ContentParent.
                Assert.Equal("", host.Execute("click OptionsMenuInstaller/ContainerTransform/TabParent/CleanButton(Clone)" + page + "/_button"));
                Assert.NotEmpty(Section(host.Dump(), "OptionsMenuInstaller", "    ContentParent"));
            }
            // The loop ends on Tutorials, so Other is opened again before its analytics opt-out
            // button is checked.
            host.Execute("click OptionsMenuInstaller/ContainerTransform/TabParent/CleanButton(Clone)Other/_button");
            Assert.Contains("_text \"Analytics/OptOutButton\"", host.Dump());
        }

        [Fact]
        public void CodexListsTwoEntriesOfEachCategoryAndDrawsThePickedOne()
        {
            Start(out Host host);
            host.Execute("show-codex");
            host.Frames(30);

            // Every provider, in the installer's order: tutorials, wielders, units, skills, artifacts, spells, buildings, research; the second entry of each.
            string[] entries = { "Tutorial/BattleUnitOrder/Header", "Wielders/Rowan", "Arleon/Archer/Name", "Skills/Command/Name", "Artifacts/Circlet", "Spells/Frost", "MapEntities/Library/Name", "Research/Lore/Name" };
            // Tabs are counted from 1, as the #n suffix picks the nth matching object, so
            // entries[tab - 1] is the expected text: tab 3 expects "Arleon/Archer/Name".
            for (int tab = 1; tab <= entries.Length; tab++)
            {
                Assert.Equal("", host.Execute("click CategoryTabParent/CategoryTabPrefab(Clone)/_button/_button#" + tab));
                // #2 clicks the second entry button of the open category, whose name must then
                // appear under the codex's ContentParent.
                Assert.Equal("", host.Execute("click _buttonPrefab(Clone)/_button/_button#2"));

                Assert.Contains(entries[tab - 1], Section(host.Dump(), "CodexMenuInstaller", "    ContentParent"));
            }
        }

        // The lines of the dump under the first object of that indented name below that root.
        private static string Section(string dump, string root, string line)
        {
            // Splitting on '\n' keeps each dump line's leading spaces, which give its depth in the
            // tree.
            string[] lines = dump.Split('\n');
            // The search for line starts at the first line equal to root, so a same-named object
            // under an earlier root is skipped; root must be a whole line, because a missing one
            // makes IndexOf return -1 and FindIndex throw ArgumentOutOfRangeException.
            int start = Array.FindIndex(lines, Array.IndexOf(lines, root), x => x == line);
            // depth is the count of leading spaces in line: "    ContentParent" gives 4.
            int depth = line.Length - line.TrimStart().Length;
            // Keeps the lines after the match while they are indented deeper than depth, and stops
            // at the first line at depth or shallower, such as a sibling or an empty line; with
            // depth 4, a six-space line is kept and a four-space line ends the section.
            return string.Join("\n", lines.Skip(start + 1).TakeWhile(x => x.Length - x.TrimStart().Length > depth));
        }

        [Fact]
        public void CodexOpensFromItsButtonAndFromTheConsole()
        {
            Start(out Host host);
            // Before any click the codex window is not in the tree, so Find returns null.
            Assert.Null(host.Find("CodexMenuInstaller/WindowTransform"));

            host.Click("MainMenuInstaller/CodexButton");
            host.Frames(1);
            Assert.NotNull(host.Find("CodexMenuInstaller/WindowTransform"));

            // A second fresh host checks the console path starting from a main menu whose codex
            // was never opened.
            Start(out host);
            host.Execute("show-codex");
            host.Frames(1);
            Assert.NotNull(host.Find("CodexMenuInstaller/WindowTransform"));
        }

        [Fact]
        public void EveryTutorialOpensFromTheOptionsTutorialsPageAndItsOkButtonClosesIt()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/OptionsButton");
            host.Execute("click OptionsMenuInstaller/ContainerTransform/TabParent/CleanButton(Clone)Tutorials/_button");

            // Enum.GetValues walks every TutorialType; in string concatenation each value becomes
            // its enum name, which both the button name and the text key use.
            foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
            {
                Assert.Equal("", host.Execute("click ButtonPrefab(Clone)Tutorial " + type));
                Assert.Contains("_text \"Tutorial/" + type + "/Text\"", host.Dump());
                // Each popup is closed before the next tutorial opens, and the DoesNotContain
                // check confirms that its text has left the dump.
                host.Execute("click _simplePopup/_okButton");
                Assert.DoesNotContain("Tutorial/" + type + "/Text", host.Dump());
            }
        }

        // The main menu's campaign select, Arleon's campaign: its map.
        internal static Host ArleonCampaignMap()
        {
            Start(out Host host);
            // Three frames after each click let the campaign list, and then Arleon's map, be built
            // before the host is returned.
            PlayerLines.Run(host, "click MainMenuInstaller/CampaignButton", "frames 3", "click Arleon/_mainTransform/_startCampaignButton/_button", "frames 3");
            return host;
        }

        // The first mission of Arleon's campaign, started from its node on the campaign map; returns the console's log.
        internal static string StartArleonMission(Host host)
        {
            // Waits 300 frames for loading, then presses Enter to pass the loading screen; callers
            // search the returned log for the campaign AI line.
            return PlayerLines.Run(host, "click CampaignMapNodes/Arleon1", "frames 30", "click StartGameButton", "frames 300", "key Enter", "frames 60");
        }

        [Fact]
        public void ACampaignsMapShowsItsOpenMissionOnItsNodeAndStartsItAsACampaignGame()
        {
            Start(out Host host);
            string page = host.DumpAfter("click MainMenuInstaller/CampaignButton", "frames 3");
            Assert.Contains("_campaignNameText \"Campaign/Neutral/Title\"", page);
            Assert.Contains("_campaignNameText \"Campaign/Arleon/Title\"", page);

            // The first mission is open, the second one locked until the first is won.
            string map = host.DumpAfter("click Arleon/_mainTransform/_startCampaignButton/_button", "frames 3");
            // Only the first mission's button is enabled, and no path line is drawn yet, because
            // no mission has been won.
            Assert.Contains("  Arleon1\n    _button [button]\n", map);
            Assert.Contains("  Arleon2\n    _button [button, disabled]\n", map);
            Assert.DoesNotContain("_linePrefab(Clone)", map);

            string panel = host.DumpAfter("click CampaignMapNodes/Arleon1", "frames 30");
            Assert.Contains("MapNameText \"Arleon1\"", panel);
            // The difficulty caption is a format key that takes the prefix and difficulty keys as
            // arguments; a fresh campaign shows Normal.
            Assert.Contains("_captionText \"Campaign/Difficulty/Label(Campaign/Difficulty/Prefix, Campaign/Difficulty/Normal)\"", panel);
            Assert.DoesNotContain("ReplayOutroButton", panel);

            // The start log must record the AI mode set for team 1 in the campaign, which shows
            // the mission started as a campaign game.
            Assert.Contains("Setting AI mode of team 1 in campaign to ForceActiveConstant", StartArleonMission(host));
            // A campaign game offers its mission's restart in the pause menu.
            Assert.Contains("_text \"Pause/Restart\"", host.DumpAfter("key Escape", "frames 5"));
        }

        [Fact]
        public void AHardDifficultyPickedInTheMissionPanelShowsTheMissionsHardMap()
        {
            Host host = ArleonCampaignMap();

            // Item 1 of the difficulty dropdown is the Hard label; picking it switches the panel
            // to the mission's Hard map, named Arleon1Hard.
            string panel = host.DumpAfter("click CampaignMapNodes/Arleon1", "frames 30", "click DifficultyDropdown/_dropdown",
                "click Item 1: Campaign/Difficulty/Label(Campaign/Difficulty/Prefix, Campaign/Difficulty/Hard)", "frames 2");

            Assert.Contains("MapNameText \"Arleon1Hard\"", panel);
        }

        // The won mission's continue plays its outro and leads back to the campaign's map, which shows the mission's record and the path to the next, now open.
        [Fact]
        public void AWonMissionIsRecordedOpensThePathToTheNextAndReplaysItsOutro()
        {
            Host host = ArleonCampaignMap();
            StartArleonMission(host);
            // adv-win wins the mission from the console; after the continue button, the outro's
            // media player is in the tree.
            Assert.Contains("_avProMediaPlayerPrefab(Clone)", host.DumpAfter("adv-win", "frames 120", "click _continueCampaignButton", "frames 5"));

            // Four hundred frames pass so the outro ends before Arleon1 is picked on the campaign
            // map it leads back to.
            string map = host.DumpAfter("frames 400", "click CampaignMapNodes/Arleon1", "frames 30");
            Assert.Contains("  Arleon2\n    _button [button]\n", map);
            // The dot prefab draws the path to Arleon2, now enabled, and the completed text names
            // the difficulty won on and the count 1.
            Assert.Contains("_dotContainer\n      _dotPrefab(Clone)", map);
            Assert.Contains("CompletedText \"Campaign/MapSelect/CompletedStatus(<color=#F2D16B>Campaign/Difficulty/Normal</color>, 1)\"", map);

            Assert.Contains("_avProMediaPlayerPrefab(Clone)", host.DumpAfter("click ReplayOutroButton", "frames 3"));
        }

        [Fact]
        public void TheNextMissionsPanelShowsNoRecordOfTheWonMissionPickedBeforeIt()
        {
            Host host = ArleonCampaignMap();
            StartArleonMission(host);
            // Same win as the test above, with 405 frames matching its 400 plus 5; Arleon1's panel
            // is opened first, so Arleon2's panel replaces one that showed a record.
            PlayerLines.Run(host, "adv-win", "frames 120", "click _continueCampaignButton", "frames 405", "click CampaignMapNodes/Arleon1", "frames 30");

            string panel = host.DumpAfter("click CampaignMapNodes/Arleon2", "frames 30");

            Assert.Contains("MapNameText \"Arleon2\"", panel);
            // No CompletedStatus text may carry over from Arleon1's panel.
            Assert.DoesNotContain("CompletedStatus", panel);
        }

        [Fact]
        public void ACampaignWithAnIntroPlaysItsVideoAndThenOpensItsMap()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/CampaignButton");
            host.Frames(3);
            // Starting the Neutral campaign puts a media player in the tree instead of opening its
            // map straight away.
            Assert.Contains("_avProMediaPlayerPrefab(Clone)", host.DumpAfter("click Neutral/_mainTransform/_startCampaignButton/_button", "frames 3"));

            // After 360 frames the cutscene installer must be gone and the Neutral1 node must be
            // clickable.
            host.Frames(60 * 6);

            Assert.Null(host.Find("CutsceneSceneInstaller"));
            Assert.Contains("MapNameText \"Neutral1\"", host.DumpAfter("click CampaignMapNodes/Neutral1", "frames 30"));
        }

        [Fact]
        public void TheDebugMapsProfileOffersTheCustomCampaignsWhoseButtonStartsOne()
        {
            Start(out Host host);
            // The DebugMaps content profile is what brings the custom campaign entry into the
            // campaign list.
            host.Execute("set-content-profile DebugMaps");
            try
            {
                host.Execute("click MainMenuInstaller/CampaignButton");
                host.Frames(3);
                host.Execute("click CustomCampaignEntry/_mainTransform/_startCampaignButton/_button");
                host.Frames(3);
                Assert.Contains("_titleText \"Campaign/Custom1/Title\"", host.Dump());

                host.Execute("click EntryPrefab(Clone)/_button");
                host.Frames(3);

                Assert.Contains("MapNameText \"Custom1Map\"", host.DumpAfter("click CampaignMapNodes/Custom1Map", "frames 30"));
            }
            finally
            {
                // The finally block sets the profile back to Playtest even when an assertion
                // fails, so later tests do not see the custom campaigns.
                host.Execute("set-content-profile Playtest");
            }
        }

        [Fact]
        public void CreditsFadeInWithTheTeamsAndFadeOutAtTheEndOfTheList()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/CreditsButton");
            host.Frames(5);
            // Five frames in, the scroll area is still hidden while the credits fade in.
            Assert.Contains("  ScrollArea [hidden]", host.Dump());

            // At 245 frames in all, it is shown with the team headers and the closing thanks.
            host.Frames(60 * 4);
            string credits = host.Dump();
            Assert.Contains("  ScrollArea\n", credits);
            Assert.Contains("headerText \"Credits/Team/Programming/Header\"", credits);
            Assert.Contains("thankYouText \"Credits/ThankYouForPlaying\"", credits);

            // 510 more frames, 755 in all, reach the end of the list, where the area is hidden
            // again; 180 frames after that, 935 in all, it is shown once more.
            host.Frames(60 * 8 + 30);
            Assert.Contains("  ScrollArea [hidden]", host.Dump());
            host.Frames(60 * 3);
            Assert.Contains("  ScrollArea\n", host.Dump());
        }

        [Fact]
        public void ChangelogPageTurnsIntoRichText()
        {
            Start(out Host host);

            // The changelog text appears with its markup turned into rich text tags for the
            // heading, the indented bullet and bold.
            Assert.Contains("webText \"<hl>Changelog 0.0</hl><br>• <indent=3%>The client builds and runs on its <b>stand-ins</b><indent=0><br><br><br>\"", host.Dump());
        }

        [Fact]
        public void MainMenuShowsThePlatformLoginAndTheThemeThatTheConfigNames()
        {
            Start(out Host host);
            string page = host.Dump();
            // The login line is checked only up to the platform key's prefix, so it holds for
            // whichever platform is named.
            Assert.Contains("_mainSocialPlatformText \"Common/SocialPlatform/LoggedInto({ platformName = Common/SocialPlatform/", page);
            Assert.Contains("_classicThemeAnimation", page);
            Assert.DoesNotContain("_winter2022ThemeAnimation", page);

            // The winter theme flag is checked after the main menu is shown again, here by a round
            // trip through the credits.
            host.Execute("set-gameconfig mainmenu.theme.winter2022 true");
            try
            {
                host.Execute("click MainMenuInstaller/CreditsButton");
                host.Frames(5);
                host.Execute("click CreditsInstaller/backButton/_button");
                host.Frames(5);

                page = host.Dump();
                Assert.Contains("_winter2022ThemeAnimation", page);
                Assert.DoesNotContain("_classicThemeAnimation", page);
            }
            finally
            {
                // The flag is reset in finally so the classic theme comes back for later tests.
                host.Execute("set-gameconfig mainmenu.theme.winter2022 false");
            }
        }

        [Fact]
        public void TheMapOfTheWeekThatTheConfigNamesShowsAndAsksToSignInToDownloadIt()
        {
            Start(out Host host);
            // The config key carries the ISO week number of the local date, so the map id set for
            // that key is the one shown today.
            int week = System.Globalization.ISOWeek.GetWeekOfYear(DateTime.Now);
            // minCompletedGames 0 removes any needed count of finished games; id 1001 is the map
            // whose name and author the dump then shows.
            PlayerLines.Run(host, "set-gameconfig modding.mapOfTheWeek.visible true", "set-gameconfig modding.mapOfTheWeek.minCompletedGames 0", "set-gameconfig modding.mapOfTheWeek." + week + " 1001", "frames 2");
            Assert.Contains("_name \"Frozen Isles\"", host.Dump());
            Assert.Contains("_authorName \"Mapmaker\"", host.Dump());

            // Clicking the entry's _fakeButton without being signed in brings up the
            // authentication warning.
            host.Execute("click MapOfTheWeek/_fakeButton");
            host.Frames(2);

            Assert.Contains("_title \"Modding/AuthenticationWarning/Header\"", host.Dump());
        }

        [Fact]
        public void TheMoreFoldoutOpensTheBattlegrounds()
        {
            Start(out Host host);
            // The battlegrounds button exists only inside the More foldout, so it is absent before
            // the foldout opens.
            Assert.Null(host.Find("BattlegroundsButton"));

            host.Execute("click MainMenuInstaller/MoreButton");
            host.Frames(10);
            host.Execute("click MainMenuFoldoutPrefab(Clone)/BattlegroundsButton");
            host.Frames(5);

            Assert.Contains("BattleOnlyQuickPlayMenu", host.Dump());
        }

        [Fact]
        public void ABugReportTypedAfterBBBIsSentAndAnotherReportFindsIt()
        {
            Start(out Host host);
            // Three B presses make the bug reporter's shortcut, which the console log records; the
            // bug button then starts a bug report.
            string console = PlayerLines.Run(host, "key B", "key B", "key B", "frames 2", "click _bugsOrFeedbackWindow/_bugButton", "frames 5");
            Assert.Contains("Bug Reporting Shortcut Pressed (b+b+b)", console);
            host.Execute("type _summaryField The army vanishes after a battle");
            host.Execute("click _describeIssueWindow/_nextButton");
            host.Frames(30);
            // The summary typed on the describe page becomes the title of the compose page.
            Assert.Contains("_titleText \"The army vanishes after a battle\"", host.Dump());
            PlayerLines.Run(host, "type _reproductionStepsField Win a battle", "click _composeIssueWindow/_sendButton", "frames 60");
            Assert.Contains("_headerText \"BugReporter/ThankYou/Header\"", host.Dump());

            // A second report, searched by part of the first summary, finds the sent report under
            // its full subject.
            PlayerLines.Run(host, "click _thankYouWindow/_button", "frames 5", "key B", "key B", "key B", "frames 2", "click _bugsOrFeedbackWindow/_bugButton", "frames 5",
                "type _summaryField army vanishes", "click _describeIssueWindow/_nextButton", "frames 30");

            Assert.Contains("_subjectText \"The army vanishes after a battle\"", host.Dump());
        }

        [Fact]
        public void AnExceptionInAFrameShowsTheExceptionPopup()
        {
            Start(out Host host);
            // throw-exception raises an exception from the console; two frames later the exception
            // detector's popup header is in the dump.
            host.Execute("throw-exception");
            host.Frames(2);

            Assert.Contains("HeaderText \"Debug/ExceptionDetector/Header\"", host.Dump());
        }

        [Fact]
        public void GamepadControlsHelpShowsThePadsControlsAndSwitchesTabsByTheShoulderButtons()
        {
            Host host = new Host("Adventure");
            // Start opens the pause menu, whose gamepad controls button shows the help on its
            // Adventure tab, with sprite tags before the button labels.
            PlayerLines.Run(host, "frames 2", "gamepad connect", "frames 2", "key Start", "frames 2", "click PauseMenuInstaller/ContainerTransform/GamepadControlsButton", "frames 2");
            Assert.Contains("_tabTitleLabel \"GamepadControls/Category/Adventure.Gamepad\"", host.Dump());
            Assert.Contains("StartButtonLabel \"<sprite name=\"Gamepad_Start\"> GamepadControls/Common/TogglePause.Gamepad\"", host.Dump());

            // The right shoulder moves on to the Battle tab, which has labels of its own.
            PlayerLines.Run(host, "key Right Shoulder", "frames 2");
            Assert.Contains("_tabTitleLabel \"GamepadControls/Category/Battle.Gamepad\"", host.Dump());
            Assert.Contains("Gamepad_ButtonWest\"> GamepadControls/Battle/UseAbility.Gamepad", host.Dump());
            // Like the other gamepad tests, this one ends by disconnecting, so the gamepad is not
            // left connected for a later test.
            host.Execute("gamepad disconnect");
        }

        // With a gamepad the main menu focuses its first button; the D-pad moves down the column to Options, which the confirm button opens.
        [Fact]
        public void TheGamepadMovesDownTheMainMenuAndOpensTheOptions()
        {
            Start(out Host host);
            // Focus starts on the menu's first button, so five D-pad downs reach the sixth,
            // Options.
            PlayerLines.Run(host, "gamepad connect", "frames 2", "key Dpad Down", "key Dpad Down", "key Dpad Down", "key Dpad Down", "key Dpad Down", "frames 2");
            Assert.Contains("  OptionsButton\n    _button [button] [focus]\n", host.Section("MainMenuInstaller"));
            // Button South confirms, and the options that open put the focus on their CloseButton.
            Assert.Contains("    CloseButton\n      _button [button] [focus]\n", host.DumpAfter("key Button South", "frames 2"));
            host.Execute("gamepad disconnect");
        }

        // Button East (the gamepad's cancel) closes the options opened from the main menu; the focus comes back to the Options button.
        [Fact]
        public void TheGamepadsButtonEastClosesTheOptions()
        {
            Start(out Host host);
            // The same route opens the options, and then Button East cancels.
            PlayerLines.Run(host, "gamepad connect", "frames 2", "key Dpad Down", "key Dpad Down", "key Dpad Down", "key Dpad Down", "key Dpad Down", "key Button South", "frames 2", "key Button East", "frames 2");
            Assert.DoesNotContain("CloseButton", host.Section("OptionsMenuInstaller"));
            // Closing hands the focus back to the button that opened the page.
            Assert.Contains("  OptionsButton\n    _button [button] [focus]\n", host.Section("MainMenuInstaller"));
            host.Execute("gamepad disconnect");
        }

        // The gamepad's right shoulder opens the options' next tab, the left shoulder the one before.
        [Fact]
        public void TheGamepadsShouldersSwitchTheOptionsTabs()
        {
            Start(out Host host);
            PlayerLines.Run(host, "click MainMenuInstaller/OptionsButton", "gamepad connect", "key Right Shoulder", "frames 2");
            // The open tab's button shows as disabled: one right shoulder from Gameplay gives
            // Video, and the left shoulder goes back to Gameplay.
            Assert.Contains("CleanButton(Clone)Video\n        _button [button, disabled]", host.Dump());
            Assert.Contains("CleanButton(Clone)Gameplay\n        _button [button, disabled]", host.DumpAfter("key Left Shoulder", "frames 2"));
            host.Execute("gamepad disconnect");
        }

        [Fact]
        public void GamepadDisconnectShowsTheBlockingPopupUntilAGamepadIsBack()
        {
            Start(out Host host);
            PlayerLines.Run(host, "gamepad connect", "frames 2", "key Button South", "frames 2");
            // While the gamepad stays connected there is no blocking popup.
            Assert.Null(host.Find("BlockingSystemMessageMenuInstaller/ContainerCanvasGroup"));

            PlayerLines.Run(host, "gamepad disconnect", "frames 2");
            // Disconnecting shows the blocking system message with the gamepad-disconnect title;
            // reconnecting removes it.
            Assert.NotNull(host.Find("BlockingSystemMessageMenuInstaller/ContainerCanvasGroup"));
            Assert.Contains("HeaderText \"Common/GamepadDisconnectMenu/Title.Gamepad\"", host.Dump());

            PlayerLines.Run(host, "gamepad connect", "frames 2");
            Assert.Null(host.Find("BlockingSystemMessageMenuInstaller/ContainerCanvasGroup"));
            host.Execute("gamepad disconnect");
        }

        [Fact]
        public void LobbyModsButtonLeavesTheLobbyForTheModsScene()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/SkirmishButton/_button");
            host.Frames(30);

            // The log names the scene that was loaded, and neither the lobby nor the main menu
            // remains in the tree.
            Assert.Contains("Scene 'ModsScene'", PlayerLines.Run(host, "click ModsIoButton/_button/_button", "frames 5"));
            Assert.Null(host.Find("LobbyNavigation"));
            Assert.Null(host.Find("MainMenuInstaller/CampaignButton"));

            // The mods scene's back button returns to the main menu, where the campaign button is
            // found again.
            PlayerLines.Run(host, "click MainMenuSceneInstaller/BackButton/_button", "frames 5");
            Assert.NotNull(host.Find("MainMenuInstaller/CampaignButton"));
        }
    }
}
