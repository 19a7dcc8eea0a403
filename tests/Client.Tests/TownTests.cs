using System.Linq;
using EnginePlayer;
using SongsOfConquest;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class TownTests
    {
        private static InMemoryAdventureFacade StartAdventure(out Host host)
        {
            host = new Host("Adventure");
            host.Frames(2);
            return Resolve<InMemoryAdventureFacade>();
        }

        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        // The start's faction (the local commanders') as the game holds it: three units of 20 at 10 gold, 15 upgraded, with their art; the first commander's troop regular.
        private static ICommanderState Units(InMemoryAdventureFacade facade)
        {
            var faction = (FactionDefinition)Resolve<IFactionLookup>().GetFaction(0);
            var art = new GameObject("UnitPrefab");
            art.SetActive(false);
            art.AddComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>();
            faction.Units.Clear();
            for (int i = 0; i < 3; i++)
            {
                UnitDefinition Unit(int gold) => new UnitDefinition(0, i, "Units/Unit" + i + gold, gold) { Stats = new TroopStats { MaxTroopSize = new StatValue(20) } };
                faction.Units.Add(new FactionUnitEntry { Vanilla = Unit(10), Upgraded = Unit(15), Visuals = new UnitVisualDefinition { Prefab = art } });
            }
            ICommanderState commander = facade.Commanders.GetForTeam(0)[0];
            ((TroopState)facade.Troops.GetForCommander(commander.Id).Single()).Reference = new TroopReference(0, 0, 10, TroopUpgradeType.Regular);
            return commander;
        }

        // The commander enters the entity, which recruits the one troop (4 available), as the game's interaction opens its menu.
        private static string Enter(Host host, ICommanderState commander, IMapEntity entity, RecruitmentPoolComponent pool, TroopReference troop)
        {
            pool.MapEntity = entity;
            pool.AllEntries = new[] { troop };
            (pool as TownRecruitmentPoolComponent ?? new TownRecruitmentPoolComponent()).AllIncomes = pool.AllEntries;
            pool.Available[(0, troop.UnitIndex, troop.UpgradeType)] = 4;
            ((MapEntity)entity).AddComponent(pool);
            Resolve<ISelectionHandler>().Select(commander, SelectionSource.UI);
            Resolve<AdventureMenuSystem>().PurchaseTroopToWielder(pool, commander.Id, TroopParentType.Commander);
            host.Frames(1);
            return PathOf((pool is TownRecruitmentPoolComponent ? Resolve<TownInteractionMenu>() : (Component)Resolve<DwellingInteractionMenu>()).transform);
        }

        private static string PathOf(Transform part)
        {
            return part.parent == null ? part.name : PathOf(part.parent) + "/" + part.name;
        }

        // The part as its prefab would be: built once inactive (its blank placeholder parts made), then copied and injected whole by the scene.
        private static T Spawn<T>(DiContainer container) where T : MonoBehaviour
        {
            var template = new GameObject(typeof(T).Name);
            template.SetActive(false);
            template.AddComponent<T>();
            T menu = container.InstantiatePrefabForComponent<T>(template, null);
            menu.gameObject.SetActive(true);
            return menu;
        }

        [Fact]
        public void DwellingMenuBuysFromTheDwellingAndClosesFromItsHeader()
        {
            InMemoryAdventureFacade facade = StartAdventure(out Host host);
            ICommanderState commander = Units(facade);
            var blueprint = new MapEntityBlueprint(3, "Adventure/Dwelling/Barracks", MapEntityCategory.Building);
            facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            IMapEntity dwelling = facade.MapEntities.CreateState(new MapEntityFormat(2, 2, blueprint.Id), -1);
            facade.MapEntities.AddState(dwelling);
            var pool = new RecruitmentPoolComponent();
            string menu = Enter(host, commander, dwelling, pool, new TroopReference(0, 1, TroopUpgradeType.Regular));
            Assert.Contains("\"Adventure/Dwelling/Barracks\"", host.Dump());

            Assert.True(host.Click(menu + "/_purchaseTroopsSubMenu/_troopContainer/_activeEntryPrefab(Clone)/_purchaseButton/_button"));
            Assert.Equal(1460, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
            Assert.Equal(4, facade.Troops.GetForCommander(commander.Id).Single(x => x.Reference.UnitIndex == 1).Stats.Size);
            Assert.Equal(0, pool.GetAvailableTroops(pool.AllEntries[0]));

            Assert.True(host.Click(menu + "/_wielderInteractHeader/_closeButton"));
            Assert.True(Resolve<IHumanAdventureController>().CanInteract);
        }

        [Fact]
        public void DefenceTowerEntryShowsAPillagedTowerWithItsLevelTooltip()
        {
            InMemoryAdventureFacade facade = StartAdventure(out Host host);
            var blueprint = new MapEntityBlueprint(7, "Adventure/DefenceTower", MapEntityCategory.Building);
            facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            var tower = new MapEntity(facade.State.TakeId(), blueprint, new Vector2Int(4, 4)) { IsPillaged = true };
            var entry = Spawn<DefenceTowerEntry>(Resolve<DiContainer>());

            entry.Setup(tower);
            host.Frames(1);

            var details = (DefenceTowerDetails)entry.transform.Find("_tooltipArea").GetComponent<UIImage>().Details;
            Assert.Equal("Adventure/DefenceTower", details.Header);
            Assert.Equal("Adventure/TroopManagementMenu/DefendingTowerLevel1IntroText", details.IntroText);
            Assert.True(details.IsPillaged);
        }

        [Fact]
        public void BuyingTroopsInTheTownMenuSpendsGoldAndAddsTheTroopToTheCommander()
        {
            InMemoryAdventureFacade facade = StartAdventure(out Host host);
            ICommanderState commander = Units(facade);
            IMapEntity town = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(0, MapEntityCategory.Town).Single();
            string menu = Enter(host, commander, town, new TownRecruitmentPoolComponent(), new TroopReference(0, 1, TroopUpgradeType.Regular));

            Assert.True(host.Click(menu + "/_purchaseTroopsButton/_button"));
            Assert.True(host.Click(menu + "/_purchaseTroopsSubMenu/_troopContainer/_activeEntryPrefab(Clone)/_purchaseButton/_button"));

            Assert.Equal(1460, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
            Assert.Equal(4, facade.Troops.GetForCommander(commander.Id).Single(x => x.Reference.UnitIndex == 1).Stats.Size);
        }

        [Fact]
        public void UpgradingTroopsInTheTownMenuSpendsTheDifferenceAndUpgradesTheCommandersTroop()
        {
            InMemoryAdventureFacade facade = StartAdventure(out Host host);
            ICommanderState commander = Units(facade);
            IMapEntity town = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(0, MapEntityCategory.Town).Single();
            string menu = Enter(host, commander, town, new TownRecruitmentPoolComponent(), new TroopReference(0, 0, TroopUpgradeType.Upgrade));

            Assert.True(host.Click(menu + "/_upgradeTroopsButton/_button"));
            string entry = menu + "/_upgradeTroopsSubMenu/_upgradeTroopsContainer/_upgradeEntryPrefab(Clone)";
            Assert.True(host.Click(entry + "/_targetTroopButton/_button"));
            Assert.True(host.Click(entry + "/_purchaseButton/_button"));

            Assert.Equal(1450, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
            Assert.Equal(TroopUpgradeType.Upgrade, facade.Troops.GetForCommander(commander.Id).Single().Reference.UpgradeType);
        }

        [Fact]
        public void DefenceMenuOfTheSelectedTownMovesTheStoredCommandersTroopsIntoItsDefenceAndDraftsDefenders()
        {
            InMemoryAdventureFacade facade = StartAdventure(out Host host);
            ICommanderState commander = Units(facade);
            IMapEntity town = facade.MapEntities.GetAllOwnedEntitiesWithinCategory(0, MapEntityCategory.Town).Single();
            var pool = new TownRecruitmentPoolComponent { MapEntity = town, AllEntries = new[] { new TroopReference(0, 1, TroopUpgradeType.Regular) } };
            pool.AllIncomes = pool.AllEntries;
            pool.Available[(0, 1, TroopUpgradeType.Regular)] = 4;
            ((MapEntity)town).AddComponent(pool);
            facade.Commands.StoreCommander(commander.Id, town.Id);
            Resolve<ISelectionHandler>().Select(town, SelectionSource.UI);
            Resolve<SongsOfConquest.Common.GameActions.IHUDActionSignals>().OnManageDefence();
            host.Frames(30);

            Assert.True(host.Click(PathOf(Resolve<DefenceMenu>().transform) + "/_defencePanel/_defencePanelTroops/_moveToDefenceButton/_button"));

            Assert.Empty(facade.Troops.GetForCommander(commander.Id));
            Assert.Equal(10, facade.MapEntities.GetStoredTroops(town.Id).Single().Stats.Size);

            // Drafting buys a defender into the town's garrison.
            Assert.True(host.Click(PathOf(Resolve<DefenceMenu>().transform) + "/_purchaseTroopsButton/_button"));
            Assert.True(host.Click(PathOf(Resolve<DefenceMenu>().transform) + "/_purchaseTroopsSubMenu/_troopContainer/_activeEntryPrefab(Clone)/_purchaseButton/_button"));
            Assert.Equal(4, facade.MapEntities.GetStoredTroops(town.Id).Single(x => x.Reference.UnitIndex == 1).Stats.Size);
        }
    }
}
