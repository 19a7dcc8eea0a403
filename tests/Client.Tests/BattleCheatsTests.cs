/*
 * Checks the battle cheat commands in the Battle scene: damaging a troop by its id, killing either
 * side's troops to reach the result menu, and hiding and showing HUD parts. Each test first waits
 * 160 frames, by which time BattleTests finds the start popup gone and end turn enabled.
 */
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

            string log = PlayerLines.Run(host, "battle-damage-troop 1 4");
            Assert.Matches(@"\[Game log\] BattleLog/TroopDamage/Generic\(.*, 4, 1\)", log);

            // An id that is not a number is reported as an invalid argument and writes nothing to
            // the game log.
            log = PlayerLines.Run(host, "battle-damage-troop one 4");
            Assert.Contains("Invalid argument 'one'", log);
            Assert.DoesNotContain("[Game log]", log);
        }

        /// <summary>
        /// Each InlineData row runs the test once: the cheat, the result container that must exist
        /// and the one that must not.
        /// </summary>
        [Theory]
        [InlineData("battle-kill-defender-troops", "_victoryContainer", "_defeatContainer")]
        [InlineData("battle-kill-attacker-troops", "_defeatContainer", "_victoryContainer")]
        public void KillingASidesTroopsEndsTheBattleWithTheLocalSidesVictoryOrDefeat(string cheat, string shown, string hidden)
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            host.Execute(cheat);
            host.Execute("frames 130");

            // Find returns null for a path that is not present, so only the local side's result
            // container is expected.
            Assert.NotNull(host.Find("BattleResultMenu/" + shown));
            Assert.Null(host.Find("BattleResultMenu/" + hidden));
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
            // After everything is shown again, hiding by the name EndTurn hides that HUD part
            // alone.
            host.Execute("battle-hide-hud EndTurn");
            dump = host.Dump();
            Assert.DoesNotContain("BattleEndTurnHUD", dump);
            Assert.Contains("BattleCommanderHUD", dump);
            Assert.Contains("SpellbookButton", dump);
        }
    }
}
