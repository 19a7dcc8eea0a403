using EnginePlayer;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.UI;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class BattleTests
    {
        private const string EndTurnEnabled = "  _endTurnButton\n    _button [button]\n";
        private const string EndTurnDisabled = "  _endTurnButton\n    _button [button, disabled]\n";

        // What the lines print to the console while they run.
        internal static string Console(System.Action run)
        {
            var output = new System.IO.StringWriter();
            System.IO.TextWriter previous = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                run();
            }
            finally
            {
                System.Console.SetOut(previous);
            }
            return output.ToString();
        }

        [Fact]
        public void TheStartPopupAnnouncesTheBattleAndThenReadiesIt()
        {
            Host host = new Host("Battle");
            host.Execute("frames 100");
            string dump = host.Dump();
            Assert.Contains("_titleText \"Battle/Notifications/BeginBattle\"", dump);
            Assert.Contains(EndTurnDisabled, dump);

            host.Execute("frames 60");
            dump = host.Dump();
            Assert.DoesNotContain("Battle/Notifications/BeginBattle", dump);
            Assert.Contains(EndTurnEnabled, dump);
        }

        [Fact]
        public void RightClickedTilesMoveTheTroopAndStrikeAnEnemyInReachAndTheComputerStrikesOnItsTurn()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            host.Execute("tile 4 1 right");
            host.Execute("frames 30");
            host.Execute("click BattleEndTurnHUD/_endTurnButton");
            host.Execute("frames 5");
            Assert.Contains(EndTurnDisabled, host.Dump());
            // The computer's troop walks up next to the troop and strikes: ten damage, three units of three health.
            string log = Console(() => host.Execute("frames 80"));
            Assert.Matches(@"\[Game log\] BattleLog/TroopAttack/Basic\(.*, 10, 3\)", log);
            Assert.Contains(EndTurnEnabled, host.Dump());

            log = Console(() => host.Execute("tile 5 1 right"));
            Assert.Matches(@"\[Game log\] BattleLog/TroopAttack/Basic\(.*, 7, 2\)", log);
        }

        [Fact]
        public void HoveringAnEnemyInspectsItUntilThePointerLeavesIt()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            Assert.Contains("ShowCurrentTroop -> InspectTroop", Console(() => host.Execute("hover 8 1")));
            Assert.Contains("InspectTroop -> ShowCurrentTroop", Console(() => host.Execute("hover 4 4")));
        }

        [Fact]
        public void CommanderHUDShowsTheAttackersLevelAndPortraitAndNoPlayerNameAgainstTheComputer()
        {
            Host host = new Host("Battle");
            string dump = host.Dump();
            Assert.Contains("  _levelText \"1\"\n", dump);
            Assert.Contains("  _wielderPortraitContainer\n", dump);
            Assert.DoesNotContain("_hostileSymbolContainer", dump);
            Assert.DoesNotContain("_playerNameContainer", dump);
        }

        [Fact]
        public void EssenceMakesTheSpellsCastableAndASpellPickedInTheSpellbookOrOnTheQuickbarIsAimed()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            Assert.Contains("SpellAmount \"0\"", host.Dump());

            host.Execute("battle-add-essence 5");
            Assert.Contains("SpellAmount \"1\"", host.Dump());
            host.Execute("click BattleHUDInstaller/SpellbookButton");
            string dump = host.Dump();
            Assert.Contains("BattleSpell5 [button]\n", dump);
            Assert.Contains("BattleSpell10 [button, disabled]\n", dump);

            host.Execute("click BattleSpell5");
            dump = host.Dump();
            Assert.DoesNotContain("BattleSpell5", dump);
            Assert.Contains("CancelSpellButton", dump);

            host.Execute("key Escape");
            Assert.DoesNotContain("CancelSpellButton", host.Dump());
            host.Execute("click Quickbar/Slot0");
            Assert.Contains("CancelSpellButton", host.Dump());

            string log = Console(() => host.Execute("tile 8 1"));
            Assert.Contains("[Game log] BattleLog/SpellsCast/Basic/SingleTroop(", log);
            dump = host.Dump();
            Assert.DoesNotContain("CancelSpellButton", dump);
            Assert.Contains("SpellAmount \"0\"", dump);
        }

        [Fact]
        public void OnASiegeMapTheAmbienceStaysAndSpawnsEffects()
        {
            EnginePlayer.BattleStandInInstaller.MapType = SongsOfConquest.Common.Map.MapType.Siege;
            try
            {
                Host host = new Host("Battle");
                host.Frames(2);
                var effects = UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<SongsOfConquest.Client.View.Effects.SpecialEffectsManager>();
                int spawned = 0;
                effects.OnSpecialEffectComplete += _ => spawned++;
                host.Frames(310);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<BattleSiegeAmbienceManager>());
                Assert.True(spawned > 0);
            }
            finally
            {
                EnginePlayer.BattleStandInInstaller.MapType = SongsOfConquest.Common.Map.MapType.Adventure;
            }
        }

        [Fact]
        public void TheViewMenuStackOpensAndClearsThePopupAndTheTeamListShowsTheBattlesTeams()
        {
            Host host = new Host("Battle");
            host.Frames(2);
            DiContainer container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            var popup = container.Resolve<SongsOfConquest.Client.View.Menu.PopupView>();
            var group = popup.GetComponent<UnityEngine.CanvasGroup>();
            Assert.Equal(0f, group.alpha);

            Assert.Same(popup, container.Resolve<SongsOfConquest.Client.View.Menu.MenuViewManager>().Open<SongsOfConquest.Client.View.Menu.PopupView>());
            Assert.Equal(1f, group.alpha);
            popup.CloseMenu();
            Assert.Equal(1f, group.alpha);
            popup.ClearMenus();
            Assert.Equal(0f, group.alpha);

            var names = System.Linq.Enumerable.Where(host.Find("TeamListView").GetComponentsInChildren<UnityEngine.UI.Text>(), x => x.name == "_nameText");
            Assert.Equal(new[] { ("Attacker", UnityEngine.Color.black), ("Defender", UnityEngine.Color.white) }, System.Linq.Enumerable.Select(names, x => (x.text, x.color)));

            // The view layer's widgets: the menu collection shows its menus on enable, the scaler sizes its canvases, the blinker fades its graphic.
            var menu = host.Find("MenuCollection").GetComponent<SongsOfConquest.Client.View.BaseMenu>();
            Assert.True(menu.IsVisible);
            host.Find("MenuCollection").GetComponent<SongsOfConquest.Client.View.MenuCollection>().HideAll();
            Assert.False(menu.IsVisible);
            Assert.Equal(new UnityEngine.Vector2(3840f, 2160f), host.Find("UIScaler").GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution);
            var blink = host.Find("UIBlinker").GetComponent<UnityEngine.UI.Image>();
            float alpha = blink.color.a;
            host.Frames(20);
            Assert.True(blink.color.a > alpha);
        }

        [Fact]
        public void ATroopDroppedInThePreBattleDeploymentMovesOnlyWithinItsSidesFormation()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            DiContainer container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            var facade = container.Resolve<SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade>();
            var attacker = System.Linq.Enumerable.First(facade.Commanders.All, x => x.TeamId == facade.Teams.LocalTeamInControlId);
            var defender = System.Linq.Enumerable.First(facade.Commanders.All, x => x.TeamId != facade.Teams.LocalTeamInControlId);
            // The battle-preparation tutorial the game's tutorial manifest holds.
            TutorialData.Add(container.Resolve<SongsOfConquest.Client.Menu.ITutorialManifest>(), SongsOfConquest.Client.Menu.TutorialType.Conquest_BattlePrep);
            facade.Commands.Attack(attacker.Id, defender.Id, SongsOfConquest.Common.Gamestate.Facade.AttackCommanderCommand.FightOrFlightHandling.Fight);
            host.Frames(30);
            var view = container.Resolve<SongsOfConquest.Client.Deployment.InMemoryDeploymentUIControllerFactory>().Last;
            var menu = host.Find("BattleMenuPrefab(Clone)/PreBattleMenu").GetComponent<SongsOfConquest.Client.Menu.PreBattleMenu>();
            Assert.Equal(new UnityEngine.Vector2Int(0, 0), menu.AttackerPlacements[0].Position);

            view.Drop(0, 104);
            host.Frames(2);
            Assert.Equal(new UnityEngine.Vector2Int(0, 0), menu.AttackerPlacements[0].Position);

            view.Drop(0, 4);
            host.Frames(2);
            Assert.Equal(new UnityEngine.Vector2Int(0, 8), menu.AttackerPlacements[0].Position);
        }

        [Fact]
        public void TheHostsOptionsPanelBroadcastsASlidersValueAClientsPanelMirrorsItAndTheUiHelpersAnswerTheirPointer()
        {
            Host host = new Host("Battle");
            host.Frames(2);
            DiContainer container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            var net = container.Resolve<Fennelia.Networking.ILavaNetManager>();
            var received = new System.Collections.Generic.List<Fennelia.Networking.NetworkMessage>();
            net.currentGame.client.Context.GetInstance<Fennelia.Networking.INetworkClient>().onMessageReceived += received.Add;
            SongsOfConquest.Client.View.Menu.IOptionsComponent<int> Slider()
            {
                var view = container.InstantiateComponent<SongsOfConquest.Client.View.Menu.OptionsView>(new UnityEngine.GameObject("Options"));
                host.Frames(1);
                return view.AddSlider("Turns", 2, new Fennelia.Utilities.MinMax { min = 0, max = 10 });
            }

            var hosted = Slider();
            Assert.Equal(2, hosted.Value);
            ((UnityEngine.Component)hosted).GetComponentInChildren<UnityEngine.UI.Slider>().value = 7;
            Assert.Equal(("OPT_options", "{\"Values\":[\"7\"]}"), (received[^1].Identifier, received[^1].Data));

            // A client of a joined game mirrors what its host sends.
            net.JoinOnlineRandomOrCreateGame(0);
            net.JoinOnlineLobby(net.currentLobby);
            var mirrored = Slider();
            net.currentGame.server.Context.GetInstance<Fennelia.Networking.INetworkServer>().SendAll(received[^1]);
            Assert.Equal(7, mirrored.Value);

            var dropdown = new UnityEngine.GameObject("Dropdown").AddComponent<SongsOfConquest.Client.View.UI.LeftClickDropdown>();
            UnityEngine.EventSystems.ExecuteEvents.Execute(dropdown.gameObject, new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Assert.False(dropdown.IsExpanded);
            UnityEngine.EventSystems.ExecuteEvents.Execute(dropdown.gameObject, new UnityEngine.EventSystems.PointerEventData(null), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Assert.True(dropdown.IsExpanded);
            var reporter = new UnityEngine.GameObject("Reporter").AddComponent<SongsOfConquest.Client.View.Utilities.OnPointerUpEventReporter>();
            UnityEngine.EventSystems.PointerEventData up = null;
            reporter.OnPointerUpEvent = x => up = x;
            UnityEngine.EventSystems.ExecuteEvents.Execute(reporter.gameObject, new UnityEngine.EventSystems.PointerEventData(null), UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
            Assert.NotNull(up);
        }
    }
}
