using System.Linq;
using EnginePlayer;
using SongsOfConquest;
using SongsOfConquest.Client.Adventure.Menu;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureShopsTests
    {
        private class Market : IArtifactMarketComponent
        {
            public System.Collections.Generic.IEnumerable<int> ArtifactsForSale { get; set; }
        }

        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        private static string PathOf(Transform part)
        {
            return part.parent == null ? part.name : PathOf(part.parent) + "/" + part.name;
        }

        [Fact]
        public void BuyingAtTheArtifactMarketPaysItsPriceAndGivesTheCommanderTheArtifact()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.GetForTeam(0)[0];
            var definition = new ArtifactDataDefinition(900, "Artifacts/Crown", ArtifactSlot.Helm) { MarketCost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 30) }) };
            ((ArtifactLookup)Resolve<IArtifactLookup>()).Add(definition);
            var artifact = new ArtifactState(facade.State.TakeId(), (ArtifactTypes)900, -1);
            facade.Artifacts.Add(artifact);
            var market = new MapEntity(facade.State.TakeId(), new MapEntityBlueprint(11, "Adventure/ArtifactMarket", MapEntityCategory.Building), new Vector2Int(3, 3));
            market.AddComponent(new Market { ArtifactsForSale = new[] { artifact.Id } });
            facade.MapEntitiesState.Blueprints[market.BlueprintId] = market.Blueprint;
            facade.MapEntitiesState.AddState(market);
            facade.TeamsState.Find(0).ResourcesState.Gold.Amount = 100;
            var menu = Resolve<ArtifactMarketMenu>();
            // The inventory's slots are children of the menu prefab's inventory, found when it is injected.
            Transform inventory = menu.transform.Find("_inventoryHUD");
            foreach (InventorySlot slot in System.Enum.GetValues(typeof(InventorySlot)))
            {
                var slotObject = new GameObject(slot.ToString());
                slotObject.transform.SetParent(inventory);
                slotObject.AddComponent<UnityEngine.UI.Image>();
                slotObject.AddComponent<SongsOfConquest.Client.Adventure.UI.InventoryHUDSlot>().Slot = slot;
                Resolve<DiContainer>().Inject(slotObject.GetComponent<SongsOfConquest.Client.Adventure.UI.InventoryHUDSlot>());
            }
            Resolve<DiContainer>().Inject(inventory.GetComponent<SongsOfConquest.Client.Adventure.UI.InventoryHUD>());
            host.Frames(1);

            menu.Show(market.Id, commander.Id);
            host.Frames(1);
            var entry = menu.GetComponentsInChildren<ArtifactMarketEntry>(true).Single(x => x.ArtifactState == artifact);
            Assert.True(host.Click(PathOf(entry.transform) + "/_button"));
            host.Frames(1);
            Assert.True(host.Click(PathOf(menu.transform) + "/_buyButton/_button"));
            host.Frames(1);

            Assert.Equal(70, facade.TeamsState.Find(0).ResourcesState.Gold.Amount);
            Assert.Equal(commander.Id, artifact.OwnerId);
        }
    }
}
