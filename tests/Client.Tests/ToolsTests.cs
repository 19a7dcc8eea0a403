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
        private static GameObjectContext WindowPrefab<TInstaller>(string name) where TInstaller : MonoInstaller
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var window = new GameObject(name);
            window.transform.SetParent(prefabs.transform);
            window.AddComponent<TInstaller>();
            return window.AddComponent<GameObjectContext>();
        }

        // The adventure scene's debugger window manager, with these windows added to its settings.
        private static ISceneDebuggerWindowManager WindowManager(params SceneDebuggerWindowManager.Window[] windows)
        {
            var installer = Object.FindObjectOfType<SceneDebuggerWindowManagerInstaller>();
            ((SceneDebuggerWindowManager.Settings)typeof(SceneDebuggerWindowManagerInstaller)
                .GetField("_settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(installer)).Windows.AddRange(windows);
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<ISceneDebuggerWindowManager>();
        }

        [Fact]
        public void StatsMonitorFollowsTheConsoleSetting()
        {
            Host host = new Host();

            host.Execute("set-debug-stats-monitor");
            host.Frames(1);
            Assert.Single(Object.FindObjectsOfType<UnityTransform>(), x => x.name == "_monitorPrefab(Clone)");

            host.Execute("set-debug-stats-monitor");
            host.Frames(1);
            Assert.DoesNotContain(Object.FindObjectsOfType<UnityTransform>(), x => x.name == "_monitorPrefab(Clone)");
        }

        [Fact]
        public void BattleAiDebuggerWindowOpensTheLogWindowFromItsToggle()
        {
            Host host = new Host("Adventure");
            host.Frames(1);
            ISceneDebuggerWindowManager manager = WindowManager(
                new SceneDebuggerWindowManager.Window { Type = SceneDebuggerWindowType.BattleAIDebuggerManager, Prefab = WindowPrefab<BattleAiDebuggerManagerInstaller>("BattleAiDebugger") },
                new SceneDebuggerWindowManager.Window { Type = SceneDebuggerWindowType.AiLog, Prefab = WindowPrefab<AiLogWindowInstaller>("AiLog") });
            AiDebugLogger.ClearLog();
            AiDebugLogger.Log("commander 3 chose to attack");

            manager.OpenWindow(SceneDebuggerWindowType.BattleAIDebuggerManager);
            host.Frames(1);
            host.Click("BattleAiDebugger(Clone)/AiLogToggle/_toggle");

            Assert.True(manager.IsWindowOpen(SceneDebuggerWindowType.AiLog));
            Assert.Contains("commander 3 chose to attack", host.Dump());
        }

        [Fact]
        public void AdventureAiDebuggerFogToggleTurnsTheFogOff()
        {
            Host host = new Host("Adventure");
            host.Frames(1);
            ISceneDebuggerWindowManager manager = WindowManager(new SceneDebuggerWindowManager.Window { Type = SceneDebuggerWindowType.AdventureAIDebuggerManager, Prefab = WindowPrefab<AdventureAiDebuggerManagerInstaller>("AdventureAiDebugger") });
            IFogManager fog = Object.FindObjectOfType<SceneContext>().Container.Resolve<IFogManager>();
            Assert.Equal(FogManagerState.Enabled, fog.State);

            manager.OpenWindow(SceneDebuggerWindowType.AdventureAIDebuggerManager);
            host.Frames(1);
            host.Click("AdventureAiDebugger(Clone)/AdventureFogToggle/_toggle");

            Assert.Equal(FogManagerState.Disabled, fog.State);
            Assert.False(fog.Visible);
        }

        [Fact]
        public void AiDebuggerButtonIsHiddenAndTogglesItsWindow()
        {
            Host host = new Host("Adventure");
            host.Frames(1);
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var window = new GameObject("AdventureAiDebugger");
            window.transform.SetParent(prefabs.transform);
            ISceneDebuggerWindowManager manager = WindowManager(new SceneDebuggerWindowManager.Window { Type = SceneDebuggerWindowType.AdventureAIDebuggerManager, Prefab = window.AddComponent<GameObjectContext>() });
            UIButton button = Object.FindObjectOfType<SongsOfConquest.Client.Debugging.AIDebuggerButtonInstaller>(true).GetComponent<UIButton>();
            Assert.False(button.gameObject.activeSelf);

            button.OnClicked();
            Assert.True(manager.IsWindowOpen(SceneDebuggerWindowType.AdventureAIDebuggerManager));

            button.OnClicked();
            Assert.False(manager.IsWindowOpen(SceneDebuggerWindowType.AdventureAIDebuggerManager));
        }

        [Fact]
        public void AudioTesterPostsTheTypedEvent()
        {
            Host host = new Host("AudioTesterPlayground");
            host.Find("AudioTesterPlayground/_inputField").GetComponent<UITextMeshInputField>().InputFieldValue = "Play_Horn";

            host.Click("AudioTesterPlayground/_button/_button");

            SoundManager sound = ProjectContext.Instance.Container.Resolve<SoundManager>();
            Assert.Equal("Play_Horn", sound.PostedEvents[sound.PostedEvents.Count - 1].Key);
            Assert.True(SoundManager.IsWwiseLoggingEnabled);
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
