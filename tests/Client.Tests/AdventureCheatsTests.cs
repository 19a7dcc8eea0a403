using EnginePlayer;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Economy;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureCheatsTests
    {
        private static int Gold()
        {
            var facade = Object.FindObjectOfType<SceneContext>().Container.Resolve<IClientAdventureFacade>();
            return facade.Teams.LocalTeamInControl.Resources.GetResource(ResourceType.Gold).Amount;
        }

        [Fact]
        public void AddGoldCheatAddsGoldToTheLocalTeam()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            int before = Gold();

            host.Execute("adv-add-gold 300");

            Assert.Equal(before + 300, Gold());
        }

        [Fact]
        public void AddGoldCheatWithABadAmountPrintsTheErrorAndAddsNothing()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            int before = Gold();

            string output = host.Execute("adv-add-gold lots");

            Assert.Contains("Invalid argument 'lots'", output);
            Assert.Equal(before, Gold());
        }
    }
}
