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

        private static DiContainer StartAdventure(out Host host, out InMemoryAdventureFacade facade)
        {
            host = new Host();
            host.Frames(2);
            DiContainer container = Object.FindObjectOfType<SceneContext>().Container.CreateSubContainer();
            facade = new InMemoryAdventureFacade(null, container.Resolve<IFactionLookup>(), container.Resolve<IWielderLookup>());
            facade.LevelState.Map = new SongsOfConquest.Common.Map.MapFormat();
            container.Bind<IClientAdventureFacade>().FromInstance(facade).AsSingle();
            var icons = ScriptableObject.CreateInstance<SongsOfConquest.Client.Menu.MenuIconManifest>();
            container.Bind<IMenuIconFactory>().FromInstance(icons).AsSingle();
            DetailsDrawer.Install(container, ScriptableObject.CreateInstance<DetailsComponentManifest>(), icons, ScriptableObject.CreateInstance<SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionSettings>());
            container.Bind<GamepadTroopManagementMenu>().FromNewComponentOn(new GameObject("GamepadTroopManagementMenu")).AsSingle();
            return container;
        }

        private static CommanderState AddCommander(InMemoryAdventureFacade facade, int teamId, FactionTypes faction)
        {
            facade.TeamsState.Create(teamId, teamId, (int)faction, "Team", null, 5);
            ((WielderLookup)facade.WielderLookup).Add(new CommanderDefinition("Wielder" + teamId, (int)faction, "Wielder" + teamId));
            var commander = new CommanderState(facade.State.TakeId(), new CommanderReference("Wielder" + teamId)) { TeamId = teamId, TeamFactionIndex = (int)faction };
            facade.CommandersState.Add(commander);
            return commander;
        }

        // The menu as its prefab would be: built once inactive (its blank placeholder parts made), then copied and injected whole.
        // Parts the prefab carries: the header's team colour node and the purchase entries.
        private static T Spawn<T>(DiContainer container) where T : MonoBehaviour
        {
            var template = new GameObject(typeof(T).Name);
            template.SetActive(false);
            template.AddComponent<T>();
            foreach (Transform part in template.GetComponentsInChildren<Transform>(true))
            {
                if (part.name == "_customNameContainer")
                {
                    part.gameObject.AddComponent<SongsOfConquest.Client.MapEntities.TeamColorUINode>();
                }
                else if (part.name == "_activeEntryPrefab" || part.name == "_inactiveEntryPrefab")
                {
                    part.gameObject.AddComponent<PurchaseTroopsInactiveEntry>();
                }
            }
            T menu = container.InstantiatePrefabForComponent<T>(template, null);
            menu.gameObject.SetActive(true);
            return menu;
        }

        [Fact]
        public void DwellingMenuShowsTheDwellingForTheCommanderAndClosesFromItsHeader()
        {
            DiContainer container = StartAdventure(out Host host, out InMemoryAdventureFacade facade);
            CommanderState commander = AddCommander(facade, 1, FactionTypes.Loth);
            var blueprint = new MapEntityBlueprint(3, "Adventure/Dwelling/Barracks", MapEntityCategory.Building);
            var dwelling = new Dwelling { MapEntity = new MapEntity(facade.State.TakeId(), blueprint, new Vector2Int(2, 2)) };
            var menu = Spawn<DwellingInteractionMenu>(container);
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

            host.Click("_wielderInteractHeader/_closeButton");
            host.Frames(30);
            Assert.True(closed.IsCompleted);
        }

        [Fact]
        public void DefenceTowerEntryShowsAPillagedTowerWithItsLevelTooltip()
        {
            DiContainer container = StartAdventure(out Host host, out InMemoryAdventureFacade facade);
            AddCommander(facade, 1, FactionTypes.Arleon);
            var blueprint = new MapEntityBlueprint(7, "Adventure/DefenceTower", MapEntityCategory.Building);
            facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            var tower = new MapEntity(facade.State.TakeId(), blueprint, new Vector2Int(4, 4)) { IsPillaged = true };
            var entry = Spawn<DefenceTowerEntry>(container);

            entry.Setup(tower);
            host.Frames(1);

            var details = (DefenceTowerDetails)entry.transform.Find("_tooltipArea").GetComponent<UIImage>().Details;
            Assert.Equal("Adventure/DefenceTower", details.Header);
            Assert.Equal("Adventure/TroopManagementMenu/DefendingTowerLevel1IntroText", details.IntroText);
            Assert.True(details.IsPillaged);
        }
    }
}
