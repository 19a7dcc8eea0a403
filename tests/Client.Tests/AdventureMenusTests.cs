using EnginePlayer;
using SongsOfConquest.Client.Adventure;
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
    }
}
