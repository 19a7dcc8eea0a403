/*
 * Checks how the player answers keyboard, mouse and gamepad input and keeps preferences, mostly
 * through a Host driven by command lines whose dumps are searched for exact text. Two tests
 * instead run Program.Main over scripted standard input with a fresh temporary preferences folder,
 * so that settings written by a first run must be read back by a second one. Gamepad tests connect
 * a virtual pad with a gamepad line and end with a disconnect line.
 */
using System;
using System.IO;
using System.Linq;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Start replaces process-wide Console streams and an environment variable; the Player
    /// collection keeps these tests from running at the same time as the other player tests.
    /// </summary>
    [Collection("Player")]
    public class PlayerInputTests
    {
        // Runs the player program over the input lines, with its preferences in the given folder; returns what it prints.
        private static string Start(string configFolder, string input)
        {
            // The current streams and variable are saved first so the finally block restores them
            // even when Main throws or the assertion fails; a saved null removes the variable
            // again.
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out;
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            var output = new StringWriter();
            try
            {
                // Pointing XDG_CONFIG_HOME at the test folder makes the run keep its preferences
                // there, apart from the user's own configuration.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configFolder);
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                // Main must return 0 for every scripted run, including one that only rejects the
                // EULA and has no quit line.
                Assert.Equal(0, Program.Main(new string[0]));
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
            return output.ToString();
        }

        [Fact]
        public void AnAcceptedEulaIsNotAskedAgainAtTheNextStartAndARejectedOneIs()
        {
            // A new GUID-named folder holds no stored answer, so the first run always shows the
            // EULA popup.
            string folder = Path.Combine(Path.GetTempPath(), "PlayerInputTests" + Guid.NewGuid().ToString("N"));
            try
            {
                // Rejecting stores nothing, so the second run shows the popup again; after
                // accepting, the third run's dump has none.
                Assert.Contains("_eulaPopup(Clone)", Start(folder, "dump\nclick _eulaPopup(Clone)/_rejectButton\n"));
                Assert.Contains("_eulaPopup(Clone)", Start(folder, "dump\nclick _eulaPopup(Clone)/_acceptButton\nquit\n"));
                Assert.DoesNotContain("_eulaPopup(Clone)", Start(folder, "dump\nquit\n"));
            }
            finally
            {
                // Deleting recursively removes the preference files the runs wrote.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TheVolumeAHotkeyRebindAndTheAnalyticsOptOutAreKeptAcrossARestart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PlayerInputTests" + Guid.NewGuid().ToString("N"));
            try
            {
                // The first run accepts the EULA, sets the master volume to 40, rebinds the
                // control under the #2 button to J, confirms the analytics opt-out, then closes
                // the options menu and quits.
                Start(folder, "click _eulaPopup(Clone)/_acceptButton\nclick MainMenuInstaller/OptionsButton\nclick CleanButton(Clone)Audio/_button\nslide SliderPrefab(Clone)MasterVolume 40\n"
                    + "click CleanButton(Clone)Controls/_button\nclick _buttonPrefab(Clone)#2\nkey J\nclick CleanButton(Clone)Other/_button\n"
                    + "click ButtonPrefab(Clone)Analytics/OptOutButton\nclick ConfirmPopup/_yesButton\nclick OptionsMenuInstaller/ContainerTransform/CloseButton\nquit\n");
                // The second run dumps each options page, then loads Adventure, selects the
                // commander at (5, 5), targets (5, 7) and presses J; the commander reaching (5, 7)
                // shows that J now sends it to the destination.
                string output = Start(folder, "click MainMenuInstaller/OptionsButton\nclick CleanButton(Clone)Audio/_button\ndump\nclick CleanButton(Clone)Controls/_button\ndump\n"
                    + "click CleanButton(Clone)Other/_button\ndump\nload Adventure\nframes 2\ntile 5 5\ntile 5 7\nkey J\nframes 60\ndump\nquit\n");

                Assert.Contains("_slider [slider 40]", output);
                // The text matches only where J sits in the button container nested under the
                // MoveToDestination row, so the rebind is checked against that action and not just
                // anywhere in the dump.
                Assert.Contains("_text \"Adventure/MoveToDestination\"\n        _buttonPrefab\n          _button [button]\n          _text\n          _image\n          _inputIcon\n        _buttonContainer\n          _buttonPrefab(Clone)\n            _button [button]\n            _text \"J\"", output);
                Assert.Contains("Analytics/Body/Off", output);
                Assert.Contains("Commander 4 [at (5.00, 0.00, 7.00)]", output);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WhilePausedAMapClickStopsAtTheBlockerAndOneEscapeClosesThePause()
        {
            // Escape comes between selecting and targeting, so both clicks on (5, 7) hit the pause
            // blocker and the commander stays at (5, 5).
            Host host = Starts.Adventure("tile 5 5", "key Escape", "tile 5 7", "tile 5 7", "frames 60");
            Assert.Contains("Commander 4 [at (5.00, 0.00, 5.00)]", host.Dump());

            host.Execute("key Escape");
            Assert.DoesNotContain("  Blocker", host.Section("PauseMenuUIBlockerInstaller"));
            // The same two clicks made after the pause closes now move the commander.
            Assert.Contains("Commander 4 [at (5.00, 0.00, 7.00)]", host.DumpAfter("tile 5 7", "tile 5 7", "frames 60"));
        }

        [Fact]
        public void TheGamepadMovesTheFocusAndPressesTheFocusedButtonOfThePauseAndOptionsMenus()
        {
            // Start opens the pause menu, D-pad Down moves the focus down one button and Button
            // South presses it, which opens the options menu with focus on its close button.
            Host host = Starts.Adventure("gamepad connect", "frames 2", "key Start", "frames 2", "key Dpad Down", "frames 2", "key Button South", "frames 2");
            Assert.Contains("    CloseButton\n      _button [button] [focus]\n", host.Section("OptionsMenuInstaller"));

            // Pressing the focused close button returns to the pause menu with Resume focused, and
            // pressing again resumes, so the blocker goes away.
            PlayerLines.Run(host, "key Button South", "frames 2");
            Assert.Contains("    ResumeButton\n      _button [button] [focus]\n", host.Section("PauseMenuInstaller"));
            PlayerLines.Run(host, "key Button South", "frames 2", "gamepad disconnect");
            Assert.DoesNotContain("  Blocker", host.Section("PauseMenuUIBlockerInstaller"));
        }

        // A spell dragged from the adventure spellbook is let go over its quickbar's second slot, which keeps it when the book opens again.
        [Fact]
        public void ASpellDraggedOntoTheSpellbooksQuickbarStaysThere()
        {
            // The same three lines open the book with the gamepad; they are run again after Escape
            // closes it, to show the quickbar kept the spell.
            string[] open = { "key Dpad Right", "key Left Trigger", "frames 30" };
            // The gamepad is connected before the spellbook is opened, because gamepad keys sent
            // with no device connected are refused.
            Host host = Starts.Adventure("click EndTurnHUDInstaller/EndTurnButton", "frames 60", "click WielderButton_Commander00", "gamepad connect");
            PlayerLines.Run(host, open);
            PlayerLines.Run(host, "drag Spells/Spark QuickbarSlot1", "frames 30", "key Escape", "frames 5");
            PlayerLines.Run(host, open);
            Assert.Contains("QuickbarSlot0 \"Spells/TownPortal\"\n          QuickbarSlot1 \"Spells/Spark\"\n", host.Dump());
            host.Execute("gamepad disconnect");
        }

        // On the gamepad troop screen of a trade, a mouse click outside the panel lets go of the stack grabbed by the gamepad.
        [Fact]
        public void AClickOutsideTheGamepadTroopScreenLetsGoOfTheGrabbedStack()
        {
            // The two tile 6 5 right lines start the trade, and the 200 frames let its troop
            // screen open before Button South grabs a stack.
            Host host = Starts.Adventure("tile 5 5", "tile 6 5 right", "tile 6 5 right", "frames 200", "gamepad connect", "click leftTroopSelection", "frames 5", "key Button South", "frames 5");
            Assert.Contains("    _grabTroops\n", host.Dump());
            // Tile (1, 1) lies outside the troop panel, so clicking it must drop the grab.
            Assert.DoesNotContain("    _grabTroops\n", host.DumpAfter("tile 1 1", "frames 5", "gamepad disconnect"));
        }

        // With a gamepad, D-pad Down opens the selected commander's gamepad troop screen, its ten troops in focus, over the hidden HUD.
        [Fact]
        public void TheGamepadsDpadDownOpensTheSelectedCommandersTroopScreen()
        {
            Host host = Starts.Adventure("gamepad connect", "click WielderButton_Commander00", "frames 5", "key Dpad Down", "frames 5");
            // The disconnect runs before the asserts so it still happens when one of them fails
            // and throws.
            string dump = host.Dump();
            host.Execute("gamepad disconnect");
            Assert.Contains("    _troopPanels0\n      _movableHudTroop\n      _teamColorController\n      Slot0\n        _container\n        _selectable [button] [focus]\n        _amountText \"10\"\n", dump);
            Assert.Contains("  SelectionHUDContainer [hidden]\n", dump);
        }

        // The left stick pans the camera, and with it the gamepad crosshair in the middle of the screen, whose colour tells what lies under it: the second
        // commander, the enemy's commander unseen in the fog, and the rock that the selected commander finds no way onto.
        [Fact]
        public void TheGamepadCrosshairTakesItsColourFromWhatLiesUnderIt()
        {
            Host host = Starts.Adventure("gamepad connect", "click WielderButton_Commander00", "frames 30");
            // Pan sends the same stick push the given number of times in one batch and returns the
            // dump after them; each call starts where the last left the camera, so the three pans
            // add up.
            string Pan(int pushes, string push) => host.DumpAfter(Enumerable.Repeat("stick Left Stick " + push, pushes).ToArray());
            Assert.Contains("GamepadCrosshair [colour RGBA(1.000, 0.922, 0.016, 1.000)]", Pan(20, "-1 -0.5"));
            Assert.Contains("GamepadCrosshair [colour RGBA(1.000, 1.000, 1.000, 1.000)]", Pan(20, "-0.1 1"));
            Assert.Contains("GamepadCrosshair [colour RGBA(1.000, 0.000, 0.000, 1.000)]", Pan(40, "1 0.5"));
            host.Execute("gamepad disconnect");
        }

        // The crosshair panned onto the second commander shows its name in the HUD tooltip; Left Trigger held (for the frame of its press) shows its full tooltip there.
        [Fact]
        public void TheGamepadCrosshairShowsTheTooltipOfTheCommanderUnderIt()
        {
            Host host = Starts.Adventure("gamepad connect", "click WielderButton_Commander00", "frames 30");
            // These twenty pushes are the same as in the colour test, bringing the second
            // commander under the crosshair; two frames let the HUD tooltip fill in.
            string dump = host.DumpAfter(Enumerable.Repeat("stick Left Stick -1 -0.5", 20).Append("frames 2").ToArray());
            Assert.Matches("_gamepadHUDTooltip\\n *Details\\n *HeaderDividerPrefab\\(Clone\\)\\n *_textMesh \"Commanders/Commander01/Name\"", dump);
            Assert.Matches("ForcedTooltip\\n *HeaderDividerPrefab\\(Clone\\)\\n *_textMesh \"Commanders/Commander01/Name\"", host.DumpAfter("key Left Trigger"));
            // Two more frames with the trigger no longer pressed must remove the forced tooltip.
            Assert.DoesNotContain("ForcedTooltip", host.DumpAfter("frames 2"));
            host.Execute("gamepad disconnect");
        }

        // Button South under the crosshair selects the second commander, then sets its destination two tiles on and, pressed again, sends it there.
        [Fact]
        public void TheGamepadSelectsAndMovesTheCommanderUnderTheCrosshair()
        {
            Host host = Starts.Adventure("gamepad connect", "frames 30");
            // After the twenty pushes and the selecting press, four pushes of 0 1 move the
            // crosshair onto the destination; the next two presses set it and send the commander,
            // which ends at (6, 7).
            PlayerLines.Run(host, Enumerable.Repeat("stick Left Stick -1 -0.5", 20).Append("key Button South").Concat(Enumerable.Repeat("stick Left Stick 0 1", 4)).ToArray());
            Assert.Contains("Commander 7 [at (6.00, 0.00, 7.00)]", host.DumpAfter("key Button South", "frames 5", "key Button South", "frames 120"));
            host.Execute("gamepad disconnect");
        }

        // The left shoulder selects the team's next commander, the right shoulder its next town, whose mini-menu opens.
        [Fact]
        public void TheGamepadShouldersSelectTheNextCommanderAndTown()
        {
            // After two presses of Left Shoulder, the HUD's selected name is Commander01's.
            Host host = Starts.Adventure("gamepad connect", "key Left Shoulder", "frames 5", "key Left Shoulder", "frames 5");
            Assert.Contains("      NameText \"Commanders/Commander01/Name\"\n", host.Section("AdventureHUDInstaller"));
            // The lazy (.*\n)*? lets other lines sit between the mini-menu and its name text while
            // matching the first town name after it.
            Assert.Matches("MapEntityMiniMenuPrefab\\(Clone\\)\n(.*\n)*? *_nameText \"MapEntities/Town/Name\"", host.DumpAfter("key Right Shoulder", "frames 30"));
            host.Execute("gamepad disconnect");
        }

        // Button East takes the camera, panned away by the left stick, back to the selected commander at (5, 5), which then lies under the crosshair in the
        // middle of the screen.
        [Fact]
        public void TheGamepadsButtonEastReturnsTheCameraToTheSelectedCommander()
        {
            Host host = Starts.Adventure("gamepad connect", "key Left Shoulder", "frames 5");
            // Ten pushes of 1 0 move the camera off the commander; Button East and 60 frames bring
            // it back.
            PlayerLines.Run(host, Enumerable.Repeat("stick Left Stick 1 0", 10).Append("key Button East").Append("frames 60").ToArray());
            // With no argument, adv-move-camera-to reports the camera's tile, which must equal the
            // commander's (5, 5).
            Assert.Equal("The camera is located at 5 x 5", host.Execute("adv-move-camera-to"));
            // The expected colour is the one the colour test gets with a commander under the
            // crosshair.
            Assert.Contains("GamepadCrosshair [colour RGBA(1.000, 0.922, 0.016, 1.000)]", host.Dump());
            host.Execute("gamepad disconnect");
        }

        [Fact]
        public void ADropdownItemIsPickedByClickAndKeptInTheSettings()
        {
            Host host = new Host();
            host.Execute("click MainMenuInstaller/OptionsButton");
            host.Execute("click CleanButton(Clone)Video/_button");
            host.Execute("click TextMeshDropdownPrefab(Clone)UISize/_dropdown");
            // Opening the dropdown lists its items with an Item N label, by which the click below
            // addresses the choice.
            Assert.Contains("Item 2: Options/UISize/Large", host.Dump());

            // The click must produce no output, so the item label was found.
            Assert.Equal("", host.Execute("click Item 2: Options/UISize/Large"));
            host.Execute("click OptionsMenuInstaller/ContainerTransform/CloseButton");
            host.Execute("click MainMenuInstaller/OptionsButton");
            host.Execute("click CleanButton(Clone)Video/_button");
            // Closing and reopening the options shows Large in the caption, so the choice was
            // stored and not only displayed.
            Assert.Contains("_captionText \"Options/UISize/Large\"", host.Dump());
        }

        [Fact]
        public void AGamepadThatGoesAwayAsksForItUntilTheKeyboardIsUsed()
        {
            Host host = new Host();
            // With no gamepad connected, a gamepad key is refused with a message.
            Assert.StartsWith("No connected device", host.Execute("key Button South"));
            host.Execute("gamepad connect");
            Assert.DoesNotContain("GamepadDisconnectMenu", host.Dump());

            host.Execute("gamepad disconnect");
            // One frame after the disconnect the blocking gamepad message appears with its UI
            // blocker, and a keyboard Escape dismisses it.
            host.Frames(1);
            Assert.Contains("\"Common/GamepadDisconnectMenu/Title.Gamepad\"", host.Dump());
            Assert.Contains("UIBlocker", host.Section("BlockingSystemMessageMenuInstaller"));

            host.Execute("key Escape");
            host.Frames(1);
            Assert.DoesNotContain("UIBlocker", host.Section("BlockingSystemMessageMenuInstaller"));
        }

        [Fact]
        public void AGameSavedUnderATypedNameIsListedForLoadingAndTheQuickSaveKeySaves()
        {
            Host host = new Host("Adventure");
            host.Frames(5);
            host.Execute("key Escape");
            host.Execute("click PauseMenuInstaller/ContainerTransform/SaveGameButton");
            // type finds the field by its short name here, where the other save test gives the
            // full path.
            Assert.Equal("", host.Execute("type NameInputField My first kingdom"));
            host.Execute("click SaveLoadGameMenuInstaller/ContainerTransform/SaveButton");
            host.Frames(5);
            Assert.Contains("\"Common/GameSaved\"", host.Dump());

            host.Execute("key Escape");
            host.Execute("click PauseMenuInstaller/ContainerTransform/LoadGameButton");
            Assert.Contains("_text \"My first kingdom\"", host.Dump());
            // No quick save exists yet, so only the typed name is listed.
            Assert.DoesNotContain("_text \"QuickSave\"", host.Dump());
            host.Execute("click SaveLoadGameMenuInstaller/ContainerTransform/CloseButton");

            // F5 quick-saves, after which the QuickSave entry appears in the load list.
            host.Execute("key F5");
            host.Frames(5);
            host.Execute("key Escape");
            host.Execute("click PauseMenuInstaller/ContainerTransform/LoadGameButton");
            Assert.Contains("_text \"QuickSave\"", host.Dump());
        }
    }
}
