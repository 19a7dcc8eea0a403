using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class BattleCheatsTests
    {
        [Fact]
        public void DamageTroopCheatKillsUnitsOfThatTroopAndABadIdDamagesNothing()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            string log = BattleTests.Console(() => host.Execute("battle-damage-troop 1 4"));
            Assert.Contains("[Game log] BattleLog/TroopDamage/Generic(", log);
            Assert.EndsWith(", 4, 4)", log.Trim());

            log = BattleTests.Console(() => Assert.Contains("Invalid argument 'one'", host.Execute("battle-damage-troop one 4")));
            Assert.DoesNotContain("[Game log]", log);
        }

        [Fact]
        public void KillingTheDefendersTroopsWinsTheBattle()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            host.Execute("battle-kill-defender-troops");
            host.Execute("frames 130");

            Assert.NotNull(host.Find("BattleResultMenu/_victoryContainer"));
            Assert.Null(host.Find("BattleResultMenu/_defeatContainer"));
        }

        [Fact]
        public void HideHudCheatHidesTheHudPartsAndShowHudBringsThemBack()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            host.Execute("battle-hide-hud");
            string dump = host.Dump();
            Assert.DoesNotContain("BattleEndTurnHUD", dump);
            Assert.DoesNotContain("BattleCommanderHUD", dump);
            Assert.DoesNotContain("SpellbookButton", dump);

            host.Execute("battle-show-hud");
            host.Execute("battle-hide-hud EndTurn");
            dump = host.Dump();
            Assert.DoesNotContain("BattleEndTurnHUD", dump);
            Assert.Contains("BattleCommanderHUD", dump);
            Assert.Contains("SpellbookButton", dump);
        }
    }
}
