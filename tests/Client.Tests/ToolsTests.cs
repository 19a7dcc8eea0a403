using System.Collections.Generic;
using EnginePlayer;
using Fennelia.Sound;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Debug;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class ToolsTests
    {
        [Fact]
        public void StatsMonitorFollowsTheConsoleSetting()
        {
            Host host = new Host();

            host.Execute("set-debug-stats-monitor");
            host.Frames(1);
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

            Assert.Equal("Region debugger was enabled", host.Execute("adv-toggle-region-debugger"));
            Assert.Contains("AdventureRegionDebugger(Clone)", host.Dump());

            Assert.Equal("Region debugger was disabled", host.Execute("adv-toggle-region-debugger"));
            host.Frames(1);
            Assert.DoesNotContain("AdventureRegionDebugger(Clone)", host.Dump());
        }

        [Fact]
        public void AudioTesterPostsTheTypedEvent()
        {
            Host host = new Host("AudioTesterPlayground");

            string console = PlayerLines.Run(host, "type AudioTesterPlayground/_inputField Play_Horn", "click AudioTesterPlayground/_button/_button");

            Assert.Contains("Sound event posted: Play_Horn on AudioTesterPlayground", console);
        }

        [Fact]
        public void EffectPlaygroundSoundButtonMutesAndRestores()
        {
            Host host = new Host("TroopEffectPlayground");
            SoundManager sound = ProjectContext.Instance.Container.Resolve<SoundManager>();
            // The spell menu's start ran through: the default spell's data was there.
            Assert.Contains("_targetName \"Right_Troop\"", host.Dump());

            host.Click("TroopEffectPlaygroundSettings/_soundToggleButton/_button");
            Assert.Equal(0f, sound.GetMasterVolume());
            Assert.Contains("_soundToggleText \"Sound off\"", host.Dump());

            host.Click("TroopEffectPlaygroundSettings/_soundToggleButton/_button");
            Assert.Equal(80f, sound.GetMasterVolume());
        }

        [Fact]
        public void HostilesPlaygroundPlacesOneFigurePerSlot()
        {
            Host host = new Host("HostilesPlayground");

            Assert.Contains("_text \"5\"", host.Dump());
            Assert.Equal(5, host.Find("Container").transform.childCount);
        }

        [Fact]
        public void MapEntityPlaygroundOpensOnTheCampsWithTheirFirstEntity()
        {
            Host host = new Host("MapEntityPlayground");
            host.Frames(2);

            string dump = host.Dump();
            Assert.Contains("_categoryText \"MapEntities/Category/Camps\"", dump);
            Assert.Contains("_entityText \"MapEntities/Camp/Name\"", dump);
        }

        [Fact]
        public void BattleUITesterShowsItsMenuOverTheBattle()
        {
            Host host = new Host("BattleUITester");
            host.Frames(1);

            var menu = Object.FindObjectOfType<SongsOfConquest.Tools.Battle.UI.BattleUITesterMenu>();
            Assert.True(menu.ShowOnStart && menu.Active);
            Assert.NotNull(typeof(SongsOfConquest.Tools.Battle.UI.BattleUITesterMenu).GetField("_battleFacade", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu));
        }

        [Fact]
        public void FactionUITesterHidesItsInstructionsAtStart()
        {
            Host host = new Host("FactionUITester");

            Assert.NotNull(host.Find("FactionUITester/_originalLine"));
            Assert.Null(host.Find("FactionUITester/_instructionText"));
        }

        [Fact]
        public void TroopViewPlaygroundLoadsItsInstallersControlsAndBindsNoViewer()
        {
            Host host = new Host("TroopView");

            Assert.NotNull(host.Find("TroopViewInstaller/NextButton"));
            Assert.False(Object.FindObjectOfType<SceneContext>().Container.HasBinding<SongsOfConquest.Tools.Troops.ITroopView>());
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

            Assert.Equal("Options, Considerations, Timings", host.Execute("list-track-debug-values"));
            host.Execute("track-debug-value Timings");
            Assert.Equal(DebugTrackValues.DebugStats.Timings, ProjectContext.Instance.Container.Resolve<DebugTrackValues>().Stats);
        }
    }
}
