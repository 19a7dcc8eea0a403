using EnginePlayer;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class BattleCheatsTests
    {
        private static int DefenderSize()
        {
            var battle = Object.FindObjectOfType<SceneContext>().Container.Resolve<InMemoryBattle>();
            return battle.Get(1).Stats.Size;
        }

        [Fact]
        public void DamageTroopCheatKillsUnitsOfThatTroop()
        {
            Host host = new Host("Battle");
            host.Frames(2);

            host.Execute("battle-damage-troop 1 4");

            Assert.Equal(6, DefenderSize());
        }

        [Fact]
        public void DamageTroopCheatWithABadIdPrintsTheErrorAndDamagesNothing()
        {
            Host host = new Host("Battle");
            host.Frames(2);

            string output = host.Execute("battle-damage-troop one 4");

            Assert.Contains("Invalid argument 'one'", output);
            Assert.Equal(10, DefenderSize());
        }
    }
}
