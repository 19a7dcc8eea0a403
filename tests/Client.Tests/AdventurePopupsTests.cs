using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EnginePlayer;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Economy;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventurePopupsTests
    {
        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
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
        public void TheEntityMiniMenuReturnsTheChosenAction()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var miniMenu = Resolve<MapEntityMiniMenu>();
            // The recapture button, as the prefab holds it.
            var button = new GameObject("RecaptureButton").AddComponent<MiniMenuActionButton>();
            button.gameObject.AddComponent<StaticTooltipLocation>();
            button.transform.SetParent(miniMenu.transform);
            typeof(MiniMenuActionButton).GetField("_actionType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, HUDActionType.Recapture);
            var actions = (MiniMenuActions)typeof(MapEntityMiniMenu).GetField("_actions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(miniMenu);
            ((List<MiniMenuActionButton>)typeof(MiniMenuActions).GetField("_buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(actions)).Add(button);

            var chosen = miniMenu.Show(facade.MapEntities.All.First().Id);
            host.Frames(30);
            Assert.True(host.Click("RecaptureButton"));

            Assert.Equal(HUDActionType.Recapture, chosen.Result);
        }

        [Fact]
        public void TheClaimMenuSendsTheChosenClaim()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var commander = facade.Commanders.All.First(x => x.TeamId == facade.Teams.LocalTeamInControlId);
            int entityId = facade.MapEntities.All.First(x => facade.MapEntities.GetOwningTeamId(x.Id) != commander.TeamId).Id;

            var claim = Resolve<IAdventureMenuSystem>().ShowClaimMenu(entityId, commander.Id, new[] { ClaimMapEntityAction.Loot, ClaimMapEntityAction.Raze });
            host.Frames(30);
            Assert.Contains("\"Adventure/ClaimMenu/RazeDescription\"", host.Dump());
            Assert.True(host.Click("LootToggle"));
            host.Frames(2);

            Assert.Contains(facade.CommandsState.SentCommands, x => x == $"SiegeLoot({commander.Id}, {entityId})");
            Assert.True(claim.IsCompleted);
        }
    }
}
