using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EnginePlayer;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using Xunit;
using Zenject;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Economy;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureMenusTests
    {
        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        // The tutorial the game's tutorial manifest holds for that step.
        private static void AddTutorial(TutorialType type)
        {
            TutorialData.Add(Resolve<ITutorialManifest>(), type);
        }

        // The local team's first commander wins a battle against the other team's first one.
        private static void ReportLocalWin(Host host, BattleResult result)
        {
            var facade = Resolve<InMemoryAdventureFacade>();
            var attacker = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            var defender = facade.Commanders.All.First(x => x.TeamId != facade.Teams.LocalTeamInControlId);
            result.Statistics.Attacker = new BattleTeamStatistics { TeamId = attacker.TeamId, Outcome = BattleOutcome.Win, Commander = new BattleCommanderStatistics { Id = attacker.Id } };
            result.Statistics.Defender = new BattleTeamStatistics { TeamId = defender.TeamId, Outcome = BattleOutcome.Loss, Commander = new BattleCommanderStatistics { Id = defender.Id } };
            facade.CommandsState.ReportBattleResult(result);
            host.Frames(30);
        }

        [Fact]
        public void NewRoundPopupOpensThroughTheAdventureMenuSystemAndClosesOnConfirm()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Assert.Null(host.Find("NewRoundPopupPrefab(Clone)"));

            Resolve<IAdventureMenuSystem>().ShowNewRoundPopup(true);
            host.Frames(30);
            Assert.NotNull(host.Find("NewRoundPopupPrefab(Clone)"));

            host.Click("NewRoundPopupPrefab(Clone)/_strictConfirmButton");
            Assert.Null(host.Find("NewRoundPopupPrefab(Clone)"));
        }
    
        [Fact]
        public void AHostileOfferingToJoinOpensTheJoinMenuWhichAcceptsTheOffer()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var attacker = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            var hostile = facade.Commanders.All.First(x => x.TeamId != facade.Teams.LocalTeamInControlId);

            facade.CommandsState.RaiseHostileOffersToJoin(new OnHostileOffersToJoinPayload { AttackingCommanderId = attacker.Id, DefendingCommanderId = hostile.Id, Type = HostileJoinType.Dishonorable });
            host.Frames(30);
            Assert.Contains("\"Adventure/FightOrFlight/Join/JoinForFreeText\"", host.Dump());

            host.Click("HostileJoinMenuPrefab(Clone)/YesButton");
            host.Click("HostileJoinMenuPrefab(Clone)/DoneButton");
            host.Frames(5);

            Assert.Equal(new[] { $"AcceptOfferToJoin({attacker.Id}, {hostile.Id})", $"DisbandJoiningHostileCommander({attacker.Id}, {hostile.Id})" },
                facade.CommandsState.SentCommands.Where(x => x.Contains("Join")));
        }

        [Fact]
        public void TheRandomEventsOfTheGameOpenTheRandomEventMenuUntilConfirmedAndAnUnknownOneNone()
        {
            Host host = Starts.Adventure();
            host.Execute("adv-run-a-random-event Nothing");
            Assert.DoesNotContain("TopGameObject", host.Execute("dump"));

            Assert.Equal("All 2 random events have been executed successfully!", host.Execute("adv-run-all-random-events"));
            string dump = host.DumpAfter("frames 30");
            Assert.Contains("HeaderText \"Adventure/RandomEvents/Storm/Name\"", dump);
            Assert.Contains("-5 Resources/Wood", dump);

            Assert.DoesNotContain("TopGameObject", host.DumpAfter("click RandomEventMenuPrefab(Clone)/ConfirmButton", "frames 5"));
        }

        [Fact]
        public void AnAttackOpensThePreBattleMenuWhoseQuickBattleReadiesTheAttacker()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var attacker = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            var defender = facade.Commanders.All.First(x => x.TeamId != facade.Teams.LocalTeamInControlId);

            AddTutorial(TutorialType.Conquest_BattlePrep);

            facade.Commands.Attack(attacker.Id, defender.Id, AttackCommanderCommand.FightOrFlightHandling.Fight);
            host.Frames(30);
            Assert.Contains("\"Adventure/PreBattleMenu/StateAttackerPlaceTroops\"", host.Dump());
            Vector3 figure = Resolve<SongsOfConquest.Client.Adventure.Commander.ICommanderViewManager>().GetViewLookup(attacker.Id).WorldPosition, camera = Resolve<SongsOfConquest.Client.ICameraController>().Position;
            Assert.Equal(new Vector2(figure.x, figure.z + 1), new Vector2(camera.x, camera.z));

            host.Click("BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton");
            host.Frames(90);

            Assert.Contains($"SetAsReadyForBattle({attacker.Id}, True)", facade.CommandsState.SentCommands);
        }

        [Fact]
        public void ABattleWonByTheLocalAttackerShowsItsLootAfterTheBattle()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            ReportLocalWin(host, new BattleResult { Loot = new BattleLoot { Artifacts = new[] { (ArtifactTypes)0, (ArtifactTypes)1 } } });
            Assert.Equal(2, host.Find("BattleMenuPrefab(Clone)/PostBattleMenu/_lootContainer/_entryParent").transform.Cast<Transform>().Count(x => x.gameObject.activeSelf));

            host.Click("BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton");
            host.Frames(5);
            Assert.Null(host.Find("BattleMenuPrefab(Clone)/PostBattleMenu"));
        }

        // Winning opens the victory screen, whose stats button opens the stats screen; losing (another start) opens the defeat screen.
        [Fact]
        public void WinningAndLosingOpenTheVictoryAndDefeatScreens()
        {
            Host host = Starts.Adventure();
            Assert.DoesNotContain("PostAdventureMenuPrefab(Clone)/_descriptionTitle", host.Execute("dump"));
            host.Execute("adv-win");
            host.Execute("frames 30");
            string dump = host.Execute("dump");
            Assert.Contains("_descriptionTitle \"Adventure/PostAdventureMenu/ObjectivesTitleVictory\"", dump);
            Assert.DoesNotMatch("AdventurePostGameMenuPrefab\\(Clone\\)\\n *Container\\n", dump);
            host.Execute("click PostAdventureMenuPrefab(Clone)/_statsButton");
            Assert.Matches("AdventurePostGameMenuPrefab\\(Clone\\)\\n *Container\\n", host.Execute("dump"));

            host = Starts.Adventure("adv-lose", "frames 30");
            Assert.Contains("_descriptionTitle \"Adventure/PostAdventureMenu/ObjectivesTitleDefeat\"", host.Execute("dump"));
        }

        // The dialogue tester's key opens its sample dialogue, which types each line and moves on with the confirm key.
        [Fact]
        public void TheDialogueTesterOpensADialogueWhichTypesItsLinesAndClosesAfterTheLast()
        {
            Host host = new Host();
            Assert.DoesNotContain("DialogueText \"Hejsan! Vad kul att du är här!\"", host.DumpAfter("load DialogueTester", "key O", "frames 3"));
            string dump = host.DumpAfter("frames 200");
            Assert.Contains("NameText \"Dialogue/Persona/Commander\"", dump);
            Assert.Contains("DialogueText \"Hejsan! Vad kul att du är här!\"", dump);

            Assert.Contains("DialogueText \"Det tycker inte vi...\"", host.DumpAfter("key Enter", "frames 200"));
            Assert.DoesNotContain("DialogueMenuInstaller\n  Container", host.DumpAfter("key Enter", "frames 200", "key Enter", "frames 200"));
        }

        [Fact]
        public void WorldPopupsOpenThroughTheAdventureMenuSystemAndReturnTheAnswer()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var menus = Resolve<AdventureMenuSystem>();
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);

            var choice = menus.ShowWorldMenu(facade.MapEntities.All.First().Id, commander, "Choice/Header", "Choice/Body", new List<string> { "A", "B" });
            host.Frames(2);
            host.Click("WorldMenuPrefab(Clone)/_buttonParent/Choice1");
            Assert.Equal((1, 1), choice.Result);

            var confirm = menus.ShowConfirmWorldMenu(0, "Confirm/Header", "Confirm/Body", new Cost());
            host.Frames(2);
            Assert.Contains("\"Confirm/Header\"", host.Dump());
            host.Click("WorldConfirmMenuPrefab(Clone)/_cancelButton");
            Assert.Equal((false, 1), confirm.Result);

            bool positive = false;
            var custom = menus.ShowCustomMessageMenu("Custom/Header", "Custom/Body", "No", "Yes", null, () => positive = true);
            host.Frames(2);
            host.Click("CustomMessageMenuPrefab(Clone)/_positiveButton");
            Assert.True(positive && custom.IsCompleted);

            var lore = menus.ShowWorldNotification(facade.MapEntities.All.First().Id, commander.Id, "Lore/Header", "Lore/Body", "");
            host.Frames(2);
            Assert.Contains("\"Lore/Body\"", host.Dump());
            host.Click("LoreWorldPanelPrefab(Clone)/_closeButton");
            Assert.True(lore.IsCompleted);

            var hint = menus.ShowHintPopup("Hint/Header", "Hint/Body", null, default);
            host.Frames(2);
            Assert.Contains("\"Hint/Body\"", host.Dump());
            host.Click("HintPopupPrefab(Clone)/_closeButton");
            Assert.True(hint.IsCompleted);
        }

        [Fact]
        public void PickingATownInTheTownListOpensItsMiniMenuAndRecaptureKeepsTheHudHidden()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var miniMenu = Resolve<MapEntityMiniMenu>();
            // The recapture button, as the prefab holds it.
            var button = new GameObject("RecaptureButton").AddComponent<MiniMenuActionButton>();
            button.gameObject.AddComponent<StaticTooltipLocation>();
            button.transform.SetParent(miniMenu.transform);
            typeof(MiniMenuActionButton).GetField("_actionType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, HUDActionType.Recapture);
            var actions = (MiniMenuActions)typeof(MapEntityMiniMenu).GetField("_actions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(miniMenu);
            ((List<MiniMenuActionButton>)typeof(MiniMenuActions).GetField("_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(actions)).Add(button);

            // Picking the town in the town list selects it, and the selection opens its mini-menu.
            Assert.True(host.Click("TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button"));
            host.Frames(30);
            Assert.True(host.Click("RecaptureButton"));

            // Recapture keeps the wielder list hidden for the targeting that follows; the selection is cleared.
            host.Frames(30);
            Assert.Equal(0f, host.Find("AdventureHUDInstaller/WielderlistContainer").GetComponent<CanvasGroup>().alpha);
            Assert.Null(Resolve<ISelectionHandler>().SelectedMapEntity);
        }

        [Fact]
        public void TheClaimMenuSendsTheChosenClaim()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            int entityId = facade.MapEntities.All.First(x => facade.MapEntities.GetOwningTeamId(x.Id) != commander.TeamId).Id;

            // The local attacker wins a battle at the entity; the claim menu follows the post-battle menu.
            ReportLocalWin(host, new BattleResult { MapEntityId = entityId, ClaimActions = new[] { ClaimMapEntityAction.Loot, ClaimMapEntityAction.Raze } });
            host.Click("BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton");
            host.Frames(30);
            Assert.Contains("\"Adventure/ClaimMenu/RazeDescription\"", host.Dump());
            Assert.True(host.Click("LootToggle"));
            host.Frames(2);

            Assert.Contains(facade.CommandsState.SentCommands, x => x == $"SiegeLoot({commander.Id}, {entityId})");
            Assert.True(Resolve<IHumanAdventureController>().CanInteract);
        }

        [Fact]
        public void ACancelledAttackOnTheLocalDefenderShowsANotification()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var defender = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            var attacker = facade.Commanders.All.First(x => x.TeamId != facade.Teams.LocalTeamInControlId);

            facade.Commands.CancelAttack(attacker.Id, defender.Id);
            host.Frames(2);
            Assert.Contains("\"Adventure/Notification/BattleRetreat\"", host.Dump());
        }

        // The map names the mill: its label stands over it from the start.
        [Fact]
        public void ANamedEntityHasItsNameLabel()
        {
            Host host = Starts.Adventure();
            Assert.Matches("_parentTransform\\n *_entryPrefab\\(Clone\\)\\n *_text \"MapEntities/Names/Millbrook\"", host.Execute("dump"));
        }

        [Fact]
        public void TheDetailsDrawerOfTheAdventureMenusBuildsACommandersTooltip()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            var drawer = Resolve<SongsOfConquest.Common.Details.DetailsDrawer>();
            var tooltip = new GameObject("Tooltip").AddComponent<SongsOfConquest.Client.UI.UITransform>();

            drawer.StartBuild(tooltip, tooltip);
            facade.Commanders.GetDetails(commander.Id).Draw(drawer, Resolve<SongsOfConquest.Common.Localization.ILocalizationHandler>());

            var texts = tooltip.GetComponentsInChildren<SongsOfConquest.Client.UI.UITextMesh>(true).Select(x => x.Text).ToList();
            Assert.Contains(facade.Commanders.GetName(commander.Id), texts);
            Assert.Contains("Commanders/Tooltip/Level", texts);
        }
    }
}
