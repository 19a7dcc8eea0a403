using System.Linq;
using EnginePlayer;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Xunit;
using Zenject;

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
        public void TheLocalTeamLostInTheGameOpensTheDefeatScreen()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Assert.Null(host.Find("PostAdventureMenuPrefab(Clone)"));
            // The defeat art of each faction, as the prefab holds it.
            var sprites = Enumerable.Range(0, 4).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            typeof(PostAdventureMenu).GetField("_defeatImages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(Resolve<IPostAdventureMenu>(), sprites);

            Resolve<IClientAdventureFacade>().Commands.MakeDisconnectedTeamDecision(0, DisconnectedTeamDecisionType.KillTeam);
            host.Frames(30);

            Assert.NotNull(host.Find("PostAdventureMenuPrefab(Clone)"));
            Assert.Contains("\"Adventure/PostAdventureMenu/ObjectivesTitleDefeat\"", host.Dump());
        }
    }
}
