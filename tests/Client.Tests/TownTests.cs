using System.Linq;
using EnginePlayer;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class TownTests
    {
        private class Dwelling : IRecruitmentPoolComponent
        {
            public IMapEntity MapEntity { get; set; }
            public bool IsNeutral { get; set; }
            public float UnitCostMultiplier => 1f;
            public TroopReference[] AllEntries { get; set; } = new TroopReference[0];
            public TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex) => TroopUpgradeType.None;
            public bool GetIsProducing(TroopReference troop) => true;
            public int GetAvailableTroops(TroopReference troop) => 0;
            public int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType) => 0;
        }

        private class Town : Dwelling, ITownRecruitmentPoolComponent
        {
            public int Available;
            public TroopReference[] AllIncomes => AllEntries;
            public new int GetAvailableTroops(TroopReference troop) => Available;
            public new TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex) => TroopUpgradeType.Regular;
            public new bool GetIsProducing(TroopReference troop) => AllEntries.Any(x => x.IsSameKind(troop));
        }

        private class Unit : SongsOfConquest.Common.Gamestate.Unit.IUnitDefinition
        {
            public string NameKey => "Units/Arleon/Militia";
            public string NameKeyNoPath => "Militia";
            public int FactionIndex => (int)FactionTypes.Arleon;
            public int UnitIndex => 0;
            public SongsOfConquest.Common.Economy.Cost Cost { get; } = new SongsOfConquest.Common.Economy.Cost(new[] { new SongsOfConquest.Common.Economy.Cost.CostEntry(SongsOfConquest.Common.Economy.ResourceType.Gold, 10) });
            public TroopStats Stats { get; } = new TroopStats { MaxTroopSize = new StatValue(20) };
            public ContentProfileType ContentProfile => default;
            public SongsOfConquest.Client.Menu.Tooltip.TooltipDescription GetTooltip(SongsOfConquest.Common.Localization.ILocalizationHandler localizationHandler) => null;
        }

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

        // The scene's first local commander, of the given faction.
        private static CommanderState LocalCommander(InMemoryAdventureFacade facade, FactionTypes faction)
        {
            var commander = (CommanderState)facade.Commanders.All.First(x => x.TeamId == 0);
            commander.TeamFactionIndex = (int)faction;
            return commander;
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
        public void DwellingMenuShowsTheDwellingForTheCommanderAndClosesFromItsHeader()
        {
            InMemoryAdventureFacade facade = StartAdventure(out Host host);
            CommanderState commander = LocalCommander(facade, FactionTypes.Loth);
            var blueprint = new MapEntityBlueprint(3, "Adventure/Dwelling/Barracks", MapEntityCategory.Building);
            var dwelling = new Dwelling { MapEntity = new MapEntity(facade.State.TakeId(), blueprint, new Vector2Int(2, 2)) };
            var menu = Resolve<DwellingInteractionMenu>();
            // The purchase entries its prefab parts carry.
            foreach (Transform part in menu.GetComponentsInChildren<Transform>(true))
            {
                if ((part.name == "_activeEntryPrefab" || part.name == "_inactiveEntryPrefab") && part.GetComponents<PurchaseTroopsInactiveEntry>().Length == 0)
                {
                    part.gameObject.AddComponent<PurchaseTroopsInactiveEntry>();
                }
            }
            host.Frames(1);

            // The background art of each faction, as the prefab holds it.
            var background = menu.GetComponentInChildren<AdventureMenuBackgroundImage>(true);
            var sprites = new System.Collections.Generic.Dictionary<string, Sprite>();
            foreach (string field in new[] { "_arleonBackgroundSprite", "_lothBackgroundSprite", "_baryaBackgroundSprite", "_ranaBackgroundSprite" })
            {
                sprites[field] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                typeof(AdventureMenuBackgroundImage).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(background, sprites[field]);
            }

            Async closed = menu.Show(dwelling, commander.Id);
            host.Frames(1);
            Assert.Contains("\"Adventure/Dwelling/Barracks\"", host.Dump());
            Assert.Same(sprites["_lothBackgroundSprite"], background.transform.Find("_backgroundImage").GetComponent<UIImage>().Sprite);

            host.Click(PathOf(menu.transform) + "/_wielderInteractHeader/_closeButton");
            host.Frames(30);
            Assert.True(closed.IsCompleted);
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
            CommanderState commander = LocalCommander(facade, FactionTypes.Arleon);
            // The start's Arleon gets its units as its data holds them; the town shows its third unit as the preview.
            var faction = (FactionDefinition)Resolve<IFactionLookup>().GetFaction((int)FactionTypes.Arleon);
            faction.Units.Clear();
            var unitPrefab = new GameObject("UnitPrefab");
            unitPrefab.SetActive(false);
            unitPrefab.AddComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>();
            for (int i = 0; i < 3; i++)
            {
                faction.Units.Add(new FactionUnitEntry { Vanilla = new Unit(), Upgraded = new Unit(), Visuals = new UnitVisualDefinition { Prefab = unitPrefab } });
            }
            facade.TeamsState.Find(0).ResourcesState.Gold.Amount = 100;
            var blueprint = new MapEntityBlueprint(5, "Adventure/Town", MapEntityCategory.Town);
            var reference = new TroopReference((int)FactionTypes.Arleon, 0, TroopUpgradeType.Regular);
            var town = new Town { MapEntity = new MapEntity(facade.State.TakeId(), blueprint, new Vector2Int(2, 2)), AllEntries = new[] { reference }, Available = 4 };
            var menu = Resolve<TownInteractionMenu>();
            // The purchase entries its prefab parts carry (a prefab is not awake).
            foreach (Transform part in menu.GetComponentsInChildren<Transform>(true).Where(x => x.name == "_activeEntryPrefab" || x.name == "_inactiveEntryPrefab"))
            {
                part.gameObject.SetActive(false);
                part.gameObject.AddComponent<UITransform>();
                part.gameObject.AddComponent<PurchaseTroopsEntry>();
            }
            host.Frames(1);

            Resolve<ISelectionHandler>().Select(commander, SelectionSource.UI);
            menu.Show(town, commander.Id);
            host.Frames(1);
            Assert.True(host.Click(PathOf(menu.transform) + "/_purchaseTroopsButton/_button"));
            host.Frames(1);
            Assert.True(host.Click(PathOf(menu.transform) + "/_purchaseTroopsSubMenu/_troopContainer/_activeEntryPrefab(Clone)/_purchaseButton/_button"));
            host.Frames(1);

            Assert.Equal(60, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
            var troop = Assert.Single(facade.GetChildTroops(commander.Id, TroopParentType.Commander), x => x.Reference.IsSameKind(reference));
            Assert.Equal(4, troop.Stats.Size);
        }
    }
}
