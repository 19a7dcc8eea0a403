using System.Linq;
using EnginePlayer;
using SongsOfConquest;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.Menu;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureShopsTests
    {
        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        private static string PathOf(Transform part)
        {
            return part.parent == null ? part.name : PathOf(part.parent) + "/" + part.name;
        }

        // An artifact market on the map with the artifact of that definition (for sale, or in the commander's backpack), open for the first commander of team 0.
        private static ArtifactMarketMenu ShowMarket(Host host, ArtifactDataDefinition definition, bool owned, out ArtifactState artifact)
        {
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.GetForTeam(0)[0];
            ((ArtifactLookup)Resolve<IArtifactLookup>()).Add(definition);
            artifact = new ArtifactState(facade.State.TakeId(), (ArtifactTypes)definition.Id, owned ? commander.Id : -1);
            facade.Artifacts.Add(artifact);
            var market = new MapEntity(facade.State.TakeId(), new MapEntityBlueprint(11, "Adventure/ArtifactMarket", MapEntityCategory.Building), new Vector2Int(3, 3));
            market.AddComponent(new ArtifactMarketComponent { ArtifactsForSale = owned ? new() : new() { artifact.Id } });
            facade.MapEntitiesState.Blueprints[market.BlueprintId] = market.Blueprint;
            facade.MapEntitiesState.AddState(market);
            facade.TeamsState.Find(0).ResourcesState.Gold.Amount = 100;
            Resolve<AdventureMenuSystem>().ShowArtifactMarketMenu(market.Id, commander.Id);
            host.Frames(1);
            return Resolve<ArtifactMarketMenu>();
        }

        [Fact]
        public void BuyingAtTheArtifactMarketPaysItsPriceAndGivesTheCommanderTheArtifact()
        {
            Host host = new Host("Adventure");
            var menu = ShowMarket(host, new ArtifactDataDefinition(900, "Artifacts/Crown", ArtifactSlot.Helm) { MarketCost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 30) }) }, false, out var artifact);

            var entry = menu.GetComponentsInChildren<ArtifactMarketEntry>(true).Single(x => x.ArtifactState == artifact);
            Assert.True(host.Click(PathOf(entry.transform) + "/_button"));
            host.Frames(1);
            Assert.True(host.Click(PathOf(menu.transform) + "/_buyButton/_button"));
            host.Frames(1);

            var facade = Resolve<InMemoryAdventureFacade>();
            Assert.Equal(70, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
            Assert.Equal(facade.Commanders.GetForTeam(0)[0].Id, artifact.OwnerId);
            Assert.DoesNotContain(menu.GetComponentsInChildren<ArtifactMarketEntry>(), x => x.ArtifactState == artifact);
        }

        [Fact]
        public void SellingAtTheArtifactMarketWithTheMouseTakesTheArtifactAndPaysItsValue()
        {
            Host host = new Host("Adventure");
            var menu = ShowMarket(host, new ArtifactDataDefinition(901, "Artifacts/Ring", ArtifactSlot.Helm) { MarketSellValue = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 40) }) }, true, out var artifact);

            // Keyboard-and-mouse mode: a click on the artifact in the inventory picks it for selling.
            var movable = menu.GetComponentsInChildren<SongsOfConquest.Client.Adventure.UI.InventoryArtifactMovable>(true).Single(x => x.State == artifact);
            // The backpack's pooled icons share one name; this one is told apart from the commander's other artifacts.
            movable.name = "Ring";
            Assert.True(host.Click(PathOf(movable.transform) + "/_button"));
            host.Frames(1);
            Assert.True(host.Click(PathOf(menu.transform) + "/_sellButton/_button"));
            host.Frames(1);

            Assert.Equal(140, Resolve<InMemoryAdventureFacade>().TeamsState.Find(0).ResourcesState.Gold.Amount);
            Assert.Equal(-1, artifact.OwnerId);
            Assert.Contains(menu.GetComponentsInChildren<ArtifactMarketEntry>(), x => x.ArtifactState == artifact);
        }

        // A village of that team, made from a claimable blueprint.
        private static MapEntity Village(InMemoryAdventureFacade facade, int teamId)
        {
            var blueprint = new MapEntityBlueprint(60, "MapEntities/Village/Name", MapEntityCategory.Settlement);
            blueprint.AddComponentBlueprint(new ClaimableComponent { IncomeReward = new Income { Resources = new[] { new Resource(ResourceType.Gold, 100) } } });
            facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            var village = (MapEntity)facade.MapEntities.CreateState(new MapEntityFormat(8, 8, blueprint.Id), teamId);
            village.AddComponent(new EntityLevel());
            facade.MapEntities.AddState(village);
            return village;
        }

        [Fact]
        public void OccupyingAnEnemyVillageFromTheClaimMenuSendsTheSiegeAndTheVillageIsOccupied()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.GetForTeam(0)[0];
            var village = Village(facade, 1);

            Resolve<IAdventureMenuSystem>().ShowClaimMenu(village.Id, commander.Id, new[] { ClaimMapEntityAction.Occupy, ClaimMapEntityAction.Raze });
            host.Frames(30);
            // The occupy option shows the village's income.
            Assert.Contains("OccupyDescriptionText \"100 <sprite name=\"Gold\">", host.Dump());
            Assert.True(host.Click("OccupyToggle"));
            host.Frames(2);

            Assert.Contains($"SiegeOccupy({commander.Id}, {village.Id})", facade.CommandsState.SentCommands);
            Assert.Equal(MapEntityClaimState.Occupying, village.GetComponent<IClaimableComponent>().Status);
        }

        [Fact]
        public void HiringACommanderAtAVillageAddsTheCommanderToTheTeamAndPaysThePrice()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            ((WielderLookup)facade.WielderLookup).Add(new CommanderDefinition("Commander02", 0, "Commanders/Commander02/Name"));
            facade.CommandsState.CommanderCost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 500) });
            var village = Village(facade, 0);

            // The hire button of the selected building's HUD.
            Resolve<ISelectionHandler>().Select(village, SelectionSource.Unknown);
            Resolve<IHUDActionSignals>().OnTogglePurchaseWielder();
            host.Frames(30);
            var menu = Resolve<PurchaseWielderMenu>();
            var entry = menu.GetComponentsInChildren<PurchaseWielderEntry>().Single(x => x.CommanderDefinition?.Identifier == "Commander02");
            entry.name = "Commander02";
            Assert.True(host.Click(PathOf(entry.transform)));
            Assert.True(host.Click(PathOf(menu.transform) + "/_wielderDetails/_purchaseButton"));
            host.Frames(2);

            Assert.Contains(facade.Commanders.GetForTeam(0), x => x.Reference.Name == "Commander02" && x.Position == village.Position);
            Assert.Equal(1000, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
        }

        [Fact]
        public void ALevelUpOpensTheLevelUpMenuAndThePickedSkillIsGivenToTheCommander()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = (CommanderState)facade.Commanders.GetForTeam(0)[0];
            var skills = (SkillLookup)Resolve<ISkillLookup>();
            skills.Add(new SkillDefinition(SkillTypes.Newcomer, SkillVariant.Normal));
            skills.Add(new SkillDefinition(SkillTypes.TroopSize, SkillVariant.Normal));

            facade.CommandsState.GainExperience(commander, SongsOfConquest.Common.Gamestate.Commander.CommanderLevelUtility.GetExperienceForLevel(2), XpSource.Unknown);
            host.Frames(30);
            var installer = Object.FindObjectOfType<CommanderLevelUpMenuInstaller>();
            // The two skills take the left and middle choices; the command takes the right one.
            Assert.Contains("Skills/Newcomer", host.Dump());
            Assert.True(host.Click(PathOf(installer.transform) + "/LeftSkill/_button"));
            host.Frames(2);

            Assert.Contains(facade.CommandsState.SentCommands, x => x.StartsWith($"ChooseCommanderSkill({commander.Id},"));
            Assert.Contains(commander.Skills, x => x.Skill == SkillTypes.Newcomer && x.Level == 1);
            Assert.Equal(0, commander.UnspentSkillPoints);
        }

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
