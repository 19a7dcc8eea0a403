using EnginePlayer;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.UI;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class BattleTests
    {
        [Fact]
        public void SceneLoadsWithTheViewInstallerAndCreatesTheHumanController()
        {
            Host host = new Host("Battle");
            host.Frames(2);
            DiContainer container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            Assert.NotNull(host.Find("BattleViewInstaller"));
            Assert.NotNull(container.Resolve<SongsOfConquest.Client.Battle.Controller.HumanBattleController>());
        }

        [Fact]
        public void EndTurnButtonFollowsTheBattleAndEndsTheLocalTurn()
        {
            Host host = new Host("Battle");
            host.Frames(2);
            var battle = UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<InMemoryClientBattle>();
            UIButton endTurn = host.Find("BattleEndTurnHUD/_endTurnButton").GetComponent<UIButton>();
            Assert.False(endTurn.Interactable);

            battle.Commands.Ready();
            host.Frames(5);
            Assert.True(endTurn.Interactable);

            host.Click("BattleEndTurnHUD/_endTurnButton");
            host.Frames(5);
            Assert.Equal(1, battle.Troops.Current.TeamId);
            Assert.False(endTurn.Interactable);
        }
    }
}
