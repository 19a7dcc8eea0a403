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
    }
}
