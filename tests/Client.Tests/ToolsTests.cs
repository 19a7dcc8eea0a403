/*
 * Drives the player's debug and playground scenes through console commands and checks the results
 * in the scene dump and in console replies. Each test builds its own Host, optionally naming a
 * scene. It then issues commands with Execute, PlayerLines.Run or DumpAfter, and advances time
 * with Frames or "frames N". It asserts on the dump text, where objects appear one per line with
 * two-space indentation per nesting level. The "Player" collection keeps these tests from running
 * in parallel with each other.
 */
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class ToolsTests
    {
        [Fact]
        public void StatsMonitorFollowsTheConsoleSetting()
        {
            Host host = new Host();

            // The same command toggles the monitor, so the second call below turns it off again.
            // Each toggle gets one frame before the dump is read.
            host.Execute("set-debug-stats-monitor");
            host.Frames(1);
            // The surrounding newlines make the match a whole dump line rather than part of a
            // longer name.
            Assert.Contains("\n_monitorPrefab(Clone)\n", host.Dump());

            host.Execute("set-debug-stats-monitor");
            host.Frames(1);
            Assert.DoesNotContain("_monitorPrefab(Clone)", host.Dump());
        }

        [Fact]
        public void TheRegionDebuggerWindowOpensAndClosesFromTheConsole()
        {
            Host host = new Host("Adventure");
            host.Frames(1);

            // Execute returns the console's reply text, which is compared exactly.
            Assert.Equal("Region debugger was enabled", host.Execute("adv-toggle-region-debugger"));
            // The window is in the dump at once after enabling, while disabling needs a frame
            // before it leaves the dump.
            Assert.Contains("AdventureRegionDebugger(Clone)", host.Dump());

            Assert.Equal("Region debugger was disabled", host.Execute("adv-toggle-region-debugger"));
            host.Frames(1);
            Assert.DoesNotContain("AdventureRegionDebugger(Clone)", host.Dump());
        }

        [Fact]
        public void AudioTesterPostsTheTypedEvent()
        {
            Host host = new Host("AudioTesterPlayground");

            // Run issues the commands in order and returns the console output they produced.
            string console = PlayerLines.Run(host, "type AudioTesterPlayground/_inputField Play_Horn", "click AudioTesterPlayground/_button/_button");

            Assert.Contains("Sound event posted: Play_Horn on AudioTesterPlayground", console);
        }

        [Fact]
        public void EffectPlaygroundSoundButtonMutesAndRestores()
        {
            Host host = new Host("TroopEffectPlayground");
            // The spell menu's start ran through: the default spell's data was there.
            Assert.Contains("_targetName \"Right_Troop\"", host.Dump());

            // Clicking the same button twice brings back the text it had before, which is why the
            // second check only rules out "Sound off".
            host.Execute("click TroopEffectPlaygroundSettings/_soundToggleButton/_button");
            Assert.Contains("_soundToggleText \"Sound off\"", host.Dump());

            host.Execute("click TroopEffectPlaygroundSettings/_soundToggleButton/_button");
            Assert.DoesNotContain("_soundToggleText \"Sound off\"", host.Dump());
        }

        // The cast plays the picked spell's effect on the right troop until it ends; a troop spell aimed at the tile casts nothing and says why.
        [Fact]
        public void EffectPlaygroundCastsThePickedSpellsEffectAndTellsOfAWrongTarget()
        {
            Host host = new Host("TroopEffectPlayground");
            // DumpAfter runs its commands in order and then dumps. Five frames are enough for the
            // effect to be present, and by seventy it has ended.
            Assert.Contains("\nChainLightningEffect(Clone)\n", host.DumpAfter("click _spellRightButton", "click _castButton", "frames 5"));
            // The bare "Effect(Clone)" substring matches any effect clone, not only the chain
            // lightning one.
            Assert.DoesNotContain("Effect(Clone)", host.DumpAfter("frames 70"));

            // Stepping the target right moves it from the troop to the tile, so the cast is
            // refused.
            string dump = host.DumpAfter("click _targetRightButton", "click _castButton", "frames 2");
            Assert.Contains("_targetName \"Tile\"", dump);
            Assert.Contains("_errorText \"Incorrect selection. Spell wants troops but selected target in UI is Tile\"", dump);
            Assert.DoesNotContain("Effect(Clone)", dump);
        }

        // With the loop on, an effect that ends is cast again; turned off, the chain ends with the effect that plays.
        [Fact]
        public void EffectPlaygroundLoopCastsAgainUntilTurnedOff()
        {
            Host host = new Host("TroopEffectPlayground");
            // Seventy frames outlast a single effect, so an effect still present means the loop
            // recast it.
            Assert.Contains("\nBurningFuryEffect(Clone)\n", host.DumpAfter("click _loopToggle", "click _castButton", "frames 70"));
            // Clicking the loop toggle a second time turns it off, and no effect remains after the
            // current one ends.
            Assert.DoesNotContain("Effect(Clone)", host.DumpAfter("click _loopToggle", "frames 70"));
        }

        [Fact]
        public void HostilesPlaygroundPlacesTheFigurePickedForEachSlot()
        {
            Host host = new Host("HostilesPlayground");
            Assert.Contains("_text \"5\"", host.Dump());

            PlayerLines.Run(host, "click DropdownPrefab(Clone)1/_dropdown", "click Item 2: Arleon/Militia/Name", "frames 1");
            // The finally puts slot 1 back to Empty even if an assert fails.
            try
            {
                // Index 1 is the dump text after the first Container line. With no such line, the
                // index throws and the test fails.
                string container = host.Dump().Split("\nContainer\n")[1];
                Assert.StartsWith("  ArleonMilitia(Clone)\n", container);
                // Splitting on the marker yields one more piece than there are matches: four empty
                // slots give five pieces, and 5 - 1 = 4.
                Assert.Equal(4, container.Split("  Empty(Clone)").Length - 1);
            }
            finally
            {
                PlayerLines.Run(host, "click DropdownPrefab(Clone)1/_dropdown", "click Item 0: Empty");
            }
        }

        [Fact]
        public void MapEntityPlaygroundShowsEachCampsViewAndStepsToTheNext()
        {
            Host host = new Host("MapEntityPlayground");
            host.Frames(2);
            string dump = host.Dump();
            Assert.Contains("_categoryText \"MapEntities/Category/Camps\"", dump);
            Assert.Contains("_entityText \"MapEntities/Camp/Name\"", dump);
            Assert.Contains("    Camp View(Clone)", dump);

            // After stepping to the next entity, only the new camp's view should remain.
            host.Execute("click _entityRightButton");

            dump = host.Dump();
            Assert.Contains("_entityText \"MapEntities/Bandit Camp/Name\"", dump);
            Assert.Contains("    Bandit Camp View(Clone)", dump);
            Assert.DoesNotContain("    Camp View(Clone)", dump);
            Assert.Contains("_text \"Start Ambience Sound (Ambience_BanditCamp)\"", dump);
        }

        [Fact]
        public void BattleUITesterShowsItsMenuOverTheBattle()
        {
            Host host = new Host("BattleUITester");
            host.Frames(1);

            Assert.Contains("\nBattleUITesterMenu\n", host.Dump());
        }

        [Fact]
        public void FactionUITesterLaysOutArleonsInterfaceArt()
        {
            Host host = new Host("FactionUITester");
            host.Frames(3);

            string tester = host.Dump();
            // Find returning null means the object is absent from the scene.
            Assert.Null(host.Find("FactionUITester/_instructionText"));
            Assert.Contains("    ButtonFrame\n      _image", tester);
            Assert.Contains("    BannerColorable\n      _image", tester);
        }

        // The installer binds no viewer, so its next button names no troop.
        [Fact]
        public void TroopViewPlaygroundLoadsItsInstallersControlsAndBindsNoViewer()
        {
            string dump = new Host("TroopView").DumpAfter("click TroopViewInstaller/NextButton", "frames 1");
            // Matches reads the pattern as a regex, but it holds no special characters. The _text
            // line is followed directly by NextButton, so it carries no quoted value.
            Assert.Matches("\n  NameText\n    _text\n  NextButton\n", dump);
        }

        [Fact]
        public void CodexPlaygroundOpensTheCodex()
        {
            Host host = new Host("CodexMenuPlayground");
            host.Frames(1);

            Assert.Contains("MainTitle \"Tutorial/CodexCategory/Tutorials\"", host.Dump());
        }

        [Fact]
        public void DebugValueListLeavesOutNoneAndAllAndTrackingAddsTheNamedValue()
        {
            Host host = new Host();

            // The reply lists exactly these three names, in this order.
            Assert.Equal("Options, Considerations, Timings", host.Execute("list-track-debug-values"));
            host.Execute("track-debug-value Timings");
            // Tracking one value leaves the others untracked, and neither has recorded anything
            // yet.
            Assert.Equal("Timings: tracked, 0 values recorded", host.Execute("help-track-debug-values Timings"));
            Assert.Equal("Options: not tracked, 0 values recorded", host.Execute("help-track-debug-values Options"));
        }
    }
}
