using System.Linq;
using EnginePlayer;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    // Where a commander's move ends on the map of the Adventure scene: the artifact market (9 8), the
    // other own commander (6 5), the neutral army (12 5) and the enemy town (3 13); and its level-up.
    [Collection("Player")]
    public class AdventureShopsTests
    {
        // Selects the first commander (5 5) and sends it to the tile with a second click there.
        private static Host MoveTo(int x, int y, bool right = false)
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");
            string click = $"tile {x} {y}" + (right ? " right" : "");
            host.Execute(click);
            host.Execute(click);
            host.Frames(30);
            return host;
        }

        [Fact]
        public void TheArtifactMarketSellsItsArtifactToTheVisitingCommander()
        {
            Host host = MoveTo(9, 8);
            Assert.Contains("_headerText \"MapEntities/ArtifactMarket/Name\"", host.Dump());
            const string Entry = "ArtifactMarketMenuPrefab(Clone)/_gridContainer/_artifactEntryPrefab(Clone)/_button";

            Assert.True(host.Click(Entry));
            Assert.Contains("_buyItemTitle \"Artifacts/Ring\"", host.Dump());
            Assert.True(host.Click("ArtifactMarketMenuPrefab(Clone)/_buyButton/_button"));

            // The market's only artifact is sold: its place in the grid is empty.
            Assert.Matches(@"_gridContainer\n\s+_artifactEntryPrefab\(Clone\)\n\s+_button\n\s+_button \[button, disabled\]", host.Dump());
        }

        // The commander's own artifact, picked in its inventory, is sold for its value and stands in the market for buying back.
        [Fact]
        public void TheArtifactMarketBuysTheVisitingCommandersArtifact()
        {
            Host host = MoveTo(9, 8);
            const string Owned = "_artifactParent/_inventoryArtifactPrefab(Clone)/_button";
            // The entry template holds the buyback mark; no entry of the grid does.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(host.Dump(), "_buybackIcon"));

            Assert.True(host.Click(Owned));
            string picked = host.Dump();
            Assert.Contains("_sellItemTitle \"Artifacts/Sword\"", picked);
            Assert.Matches(@"_sellButton\n(\s+_\w+( \[button\])?\n)*\s+_costText ""20 Gold""", picked);
            Assert.True(host.Click("ArtifactMarketMenuPrefab(Clone)/_sellButton/_button"));
            host.Frames(10);

            Assert.Null(host.Find(Owned));
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(host.Dump(), "_buybackIcon").Count);
        }

        [Fact]
        public void MovingOntoAnotherOwnCommanderOpensTheTrade()
        {
            Host host = MoveTo(6, 5, true);

            Assert.Contains("_viewRadiusText \"0\"", host.Dump());
            Assert.NotNull(host.Find("TradingMenuPrefab(Clone)/leftPortrait"));
            Assert.Contains("NameText \"Commanders/Commander00/Name\" [hidden]", host.Dump());
        }

        // The army joins for gold: Yes sends its troops over to the commander, so nothing is left to discard and Done closes the menu.
        [Fact]
        public void AttackingTheWeakNeutralArmyShowsItsOfferToJoinWhichTheCommanderAccepts()
        {
            const string Done = @"DoneButton\n\s*_button \[button\]\n\s*_text ""Common/";
            Host host = MoveTo(12, 5);
            string offer = host.Dump();
            Assert.Contains("TitleText \"Adventure/FightOrFlight/Join/Title\"", offer);
            Assert.Matches(Done + "Discard", offer);

            Assert.True(host.Click("HostileJoinMenuPrefab(Clone)/YesButton"));
            host.Frames(30);
            string joined = host.Dump();
            Assert.Contains("JoinText \"Adventure/FightOrFlight/Join/JoinInformationText\"", joined);
            Assert.Matches(Done + "Close", joined);

            Assert.True(host.Click("HostileJoinMenuPrefab(Clone)/DoneButton"));
            host.Frames(30);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", host.Dump());
        }

        // Each claim of the won town (siege to occupy, raze, loot, convert) is chosen and the menu gives the map back.
        [Theory]
        [InlineData("OccupyToggle")]
        [InlineData("RazeToggle")]
        [InlineData("LootToggle")]
        [InlineData("ConvertToggle")]
        public void MovingIntoTheEnemyTownOpensTheClaimMenuWhoseChoiceIsTaken(string claim)
        {
            Host host = MoveTo(3, 13);
            Assert.Contains("HeaderText \"Adventure/ClaimMenu/HeaderSettlement\"", host.Dump());
            Assert.Contains("NameText \"Commanders/Commander00/Name\" [hidden]", host.Dump());

            Assert.True(host.Click(claim));
            host.Frames(2);

            string dump = host.Dump();
            Assert.Contains(claim + " [toggle on]", dump);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", dump);
        }

        // The experience of a new level opens the level-up menu with three skills; the one picked is the commander's: the next level offers to improve it.
        [Fact]
        public void ALevelUpOffersTheSkillsAndThePickedOneIsOfferedAtTheNextLevelAsAnImprovement()
        {
            Host host = Starts.Adventure("tile 5 5");
            string offer = host.DumpAfter("adv-level-up", "frames 30");
            Assert.Contains("HeaderText \"Adventure/CommanderLevelUp/Header(Commanders/Commander00/Name)\"", offer);
            Assert.Matches("LeftSkill\\n *_headerText \"Skills/Newcomer/Name\"\\n((?! *_headerText).*\\n)*? *_skillLevelText \"1\"", offer);
            Assert.Contains("_headerText \"Skills/TroopSize/Name\"", offer);
            Assert.Contains("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/NewSkillHeader\"", offer);

            string after = host.DumpAfter("click CommanderLevelUpMenuPrefab(Clone)/LeftSkill/_button", "frames 60");
            Assert.DoesNotContain("SkillChoiceHeaders0 \"", after);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", after);

            string next = host.DumpAfter("adv-level-up", "frames 30");
            Assert.Contains("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/ImproveSkillHeader\"", next);
            Assert.Matches("LeftSkill\\n *_headerText \"Skills/Newcomer/Name\"\\n((?! *_headerText).*\\n)*? *_skillLevelText \"2\"", next);
        }

        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        // Nothing in the code calls these details and widgets (README), so the test draws them itself.
        [Fact]
        public void TheLooseTooltipsAndWidgetsShowTheGameStatesValues()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var local = facade.TeamsState.Find(facade.Teams.LocalTeamInControlId);
            var remote = facade.Teams.All.First(x => x.Id != local.Id);
            var commander = facade.CommandersState.Find(facade.Commanders.GetForTeam(local.Id)[0].Id);
            commander.StatsState.Offense = new SongsOfConquest.Common.Gamestate.StatValue(3) { Value = 5 };
            local.Income[ResourceType.Gold] = 15;
            local.ResourcesState.Gold.Amount = 100;
            var tooltip = new GameObject("Tooltip").AddComponent<SongsOfConquest.Client.UI.UITransform>();
            var drawer = Resolve<SongsOfConquest.Common.Details.DetailsDrawer>();
            var loc = Resolve<SongsOfConquest.Common.Localization.ILocalizationHandler>();
            drawer.StartBuild(tooltip, tooltip);
            new SongsOfConquest.Client.Adventure.CommanderStatDetails { Type = SongsOfConquest.Client.Adventure.StatEntryType.Offense, OriginalValue = commander.Stats.Offense.OriginalValue, AdventureFacade = facade,
                Modifiers = { new SongsOfConquest.Common.Bacterias.BacteriaModifier { Type = SongsOfConquest.Common.Bacterias.BacteriaModifierType.CommanderAttackPower, AmountToAdd = commander.Stats.Offense.Value - commander.Stats.Offense.OriginalValue } } }.Draw(drawer, loc);
            new SongsOfConquest.Client.Adventure.ResourceHUDDetails { ResourceType = ResourceType.Gold, TotalIncome = facade.Teams.GetIncome(local.Id, ResourceType.Gold).Amount, IncomeMultiplier = 1.5f,
                ResourceEntries = { new IncomeRegistryEntry { Income = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 10) }) } } }.Draw(drawer, loc);
            new SongsOfConquest.Client.Gamestate.Facade.NonAggressionPactDetails { RemotePlayerName = remote.Name, LocalTeamIsFriendly = true, RemoteTeamIsFriendly = facade.Teams.IsInPartnership(remote.Id, local.Id) }.Draw(drawer, loc);
            var texts = tooltip.GetComponentsInChildren<SongsOfConquest.Client.UI.UITextMesh>(true).Select(x => x.Text).ToList();
            Assert.Contains("Commanders/Details/CommanderStat/Base 3", texts);
            Assert.Contains("Bacterias/Modifiers/CommanderAttackPower(2)", texts);
            Assert.Contains(texts, x => x.Contains("+5</color></b>, Adventure/ResourceHUDDetails/IncomeMultiplier)"));
            Assert.Contains("Adventure/NonAggressionPact/LocalStatusLabel(<color=#7FC46B>Adventure/NonAggressionPact/FriendlyStatus</color>)", texts);
            Assert.Contains($"Adventure/NonAggressionPact/RemoteStatusLabel({remote.Name}, <color=#E05A4F>Adventure/NonAggressionPact/HostileStatus</color>)", texts);
            var animation = new GameObject("Gain").AddComponent<SongsOfConquest.Client.Adventure.AddResourceTextAnimation>();
            animation.StartAnimation(25);
            host.Frames(60);
            Assert.Equal("25", animation.GetComponentInChildren<SongsOfConquest.Client.UI.UITextMesh>().Text);
            Assert.InRange(animation.transform.localPosition.y, 90f, 107f);
            host.Frames(61);
            Assert.True(animation == null);
            var costs = Resolve<DiContainer>().InstantiateComponent<SongsOfConquest.Client.Adventure.LargeCostSection>(new GameObject("Cost"));
            costs.ShowCost(new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 30), new Cost.CostEntry(ResourceType.Stone, 20), new Cost.CostEntry(ResourceType.Wood, 0) }), local.Resources);
            SongsOfConquest.Client.UI.UITextMesh Amount(string name) => costs.transform.Find(name).GetComponent<SongsOfConquest.Client.UI.UITextMesh>();
            Assert.Equal(("30", SongsOfConquest.Client.UI.FontColor.white), (Amount("_goldAmountText").Text, Amount("_goldAmountText").FontColor));
            Assert.Equal(("20", SongsOfConquest.Client.UI.FontColor.red), (Amount("_stoneAmountText").Text, Amount("_stoneAmountText").FontColor));
            Assert.False(costs.transform.Find("_woodCostEntry").gameObject.activeSelf);
            var troop = facade.Troops.GetForCommander(commander.Id).First().Reference;
            var entry = Resolve<DiContainer>().InstantiateComponent<SongsOfConquest.Client.Adventure.NonInteractableTroopMenuEntry>(new GameObject("Troop"));
            entry.SetTroop(troop);
            Assert.Equal(troop.Size.ToString(), entry.transform.Find("_amountText").GetComponent<SongsOfConquest.Client.UI.UITextMesh>().Text);
            Assert.Equal(troop, entry.GetComponentInChildren<SongsOfConquest.Client.Adventure.UI.TroopPortraitBehavior>().Troop);
        }
    }
}
