using System.Collections.Generic;
using System.Linq;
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

        // The first commander walks onto the enemy's first commander (5 15): the attack opens the pre-battle menu, where the attacker places
        // its troops; its quick battle leaves both sides to the computer in the battle scene, and back in the adventure the post-battle menu
        // names the two commanders and closes on confirm.
        [Fact]
        public void AnAttackOnAnEnemyCommanderGoesThroughThePreBattleMenuAndAQuickBattleToThePostBattleMenu()
        {
            Host host = Starts.Adventure();
            Assert.DoesNotContain("StateAttackerPlaceTroops", host.DumpAfter("tile 5 5", "tile 5 15"));

            string dump = host.DumpAfter("tile 5 15", "frames 60");
            Assert.Contains("_instructionsText \"Adventure/PreBattleMenu/StateAttackerPlaceTroops\"", dump);

            dump = host.DumpAfter("click BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton", "frames 400");
            Assert.Contains("\nBattleHUDInstaller\n", dump);
            Assert.DoesNotContain("AdventureHUDInstaller", dump);

            dump = host.DumpAfter("frames 3000");
            Assert.Contains("AdventureHUDInstaller", dump);
            Assert.Contains("AttackerNameText \"Commanders/Commander00/Name\"", dump);
            Assert.Contains("DefenderNameText \"Commanders/Commander10/Name\"", dump);
            Assert.Matches("PostBattleMenu\\n *_confirmButton", dump);

            Assert.DoesNotContain("PostBattleMenu", host.DumpAfter("click BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton", "frames 5"));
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

        // The first commander reaches the locked magic gate (9 5): the gate is discovered and the lore panel tells so until closed.
        [Fact]
        public void ReachingTheMagicGateShowsItsUnlockedTipInTheLorePanel()
        {
            const string Open = "LoreWorldPanelPrefab\\(Clone\\)\\n *_container\\n *_headerText\\n *_bodyText \"MapEntities/MagicGate/UnlockedTip\"";
            Host host = Starts.Adventure("tile 5 5", "tile 9 5");
            Assert.DoesNotMatch(Open, host.Execute("dump"));

            Assert.Matches(Open, host.DumpAfter("tile 9 5", "frames 60"));

            Assert.DoesNotMatch(Open, host.DumpAfter("click LoreWorldPanelPrefab(Clone)/_closeButton", "frames 30"));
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

            var hint = menus.ShowHintPopup("Hint/Header", "Hint/Body", null, default);
            host.Frames(2);
            Assert.Contains("\"Hint/Body\"", host.Dump());
            host.Click("HintPopupPrefab(Clone)/_closeButton");
            Assert.True(hint.IsCompleted);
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
