using System.Text.RegularExpressions;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    // The adventure cheats ("adv-"), typed in the Adventure scene; their results show in the town that
    // the first commander (5 5) enters (3 3), or on the victory screen.
    [Collection("Player")]
    public class AdventureCheatsTests
    {
        private static Host Start()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");
            return host;
        }

        private static void EnterTown(Host host, string page)
        {
            host.Execute("tile 3 3");
            host.Execute("tile 3 3");
            host.Frames(30);
            Assert.True(host.Click("TownInteractionMenuPrefab(Clone)/_topCanvasGroup/" + page + "/_button"));
        }

        [Fact]
        public void AddGoldCheatGivesTheLocalTeamTheGoldToBuyWith()
        {
            Host host = Start();
            host.Execute("adv-empty-resources");

            host.Execute("adv-add-gold 120");

            EnterTown(host, "_purchaseTroopsButton");
            string dump = host.Dump();
            // All four of the 30-gold unit, two of the 50-gold unit.
            Assert.Contains("_purchaseButtonGoldAmount \"120\"", dump);
            Assert.Contains("_purchaseButtonGoldAmount \"100\"", dump);
        }

        [Fact]
        public void AddGoldCheatWithABadAmountPrintsTheError()
        {
            Host host = Start();

            string output = host.Execute("adv-add-gold lots");

            Assert.Contains("Invalid argument 'lots'", output);
        }

        [Fact]
        public void AddTroopCheatAddsToTheSelectedCommandersStack()
        {
            Host host = Start();

            Assert.DoesNotContain("failed", host.Execute("adv-add-troop 0 0 5"));

            EnterTown(host, "_upgradeTroopsButton");
            Assert.Contains("_targetTroopAmountText \"15\"", host.Dump());
        }

        [Fact]
        public void RemoveTroopsCheatLeavesTheSelectedCommanderWithoutTroops()
        {
            Host host = Start();

            Assert.Equal("", host.Execute("adv-remove-troops"));

            host.Execute("tile 3 3");
            host.Execute("tile 3 3");
            host.Frames(30);
            Assert.Matches("TownInteractionMenuPrefab\\(Clone\\)\n(.*\n){4} *_wielderInteractHeader\n(.*\n){7} *_troopHUD\n(.*\n){4} *_amountText\n", host.Dump());
        }

        // The first commander's backpack, seen in the trade with the second, holds its sword and the one the cheat added.
        [Fact]
        public void AddSpecificArtifactCheatPutsTheArtifactInTheSelectedCommandersBackpack()
        {
            Host host = Start();

            Assert.Equal("", host.Execute("adv-add-specific-artifact 0"));

            PlayerLines.Run(host, "tile 6 5 right", "tile 6 5 right", "frames 200");
            string dump = host.Dump();
            string left = dump.Substring(dump.IndexOf("leftInventory"), dump.IndexOf("rightInventory") - dump.IndexOf("leftInventory"));
            Assert.Equal(2, Regex.Matches(left, "_inventoryArtifactPrefab\\(Clone\\)").Count);
        }

        // The skill added is the commander's: its next level offers to improve it.
        [Fact]
        public void AddSkillCheatGivesTheSelectedCommanderTheSkill()
        {
            Host host = Start();

            Assert.Equal("", host.Execute("adv-add-skill Newcomer"));

            string offer = host.DumpAfter("adv-level-up", "frames 30");
            Assert.Contains("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/ImproveSkillHeader\"", offer);
            Assert.Matches("LeftSkill\\n *_headerText \"Skills/Newcomer/Name\"\\n((?! *_headerText).*\\n)*? *_skillLevelText \"2\"", offer);
        }

        // The neutral army at (12 5), a hostile commander of no one's, leaves the map; the teams' commanders stay.
        [Fact]
        public void KillHostilesCheatTakesTheHostileArmyOffTheMap()
        {
            Host host = Start();
            Assert.Contains("[at (12.00, 0.00, 5.00)]", host.Dump());

            string dump = host.DumpAfter("adv-kill-hostiles", "frames 5");
            Assert.DoesNotContain("[at (12.00, 0.00, 5.00)]", dump);
            Assert.Contains("[at (5.00, 0.00, 5.00)]", dump);
        }

        // The resync loads the adventure anew behind the loading screen, with the commander where it had moved.
        [Fact]
        public void ResyncStateCheatLoadsTheAdventureAgainFromItsState()
        {
            Host host = Start();
            PlayerLines.Run(host, "tile 5 7", "tile 5 7", "frames 200");

            Assert.Equal("", host.Execute("adv-resync-state"));
            host.Frames(200);
            Assert.Contains("_loadingText \"Common/LoadingMenu/PressAnyKeyToContinue\"", host.Dump());

            string dump = host.DumpAfter("key Space", "frames 100");
            Assert.Null(host.Find("LoadingScreenInstaller"));
            Assert.Contains("[at (5.00, 0.00, 7.00)]", dump);
        }

        // Without an amount the whole stack is upgraded: the town's upgrade page then has nothing of the commander's to upgrade.
        [Fact]
        public void UpgradeTroopsCheatWithoutAnAmountUpgradesTheWholeStack()
        {
            Host host = Start();

            Assert.Equal("Successfully upgraded all troops at slot 0", host.Execute("adv-upgrade-troops 0"));

            EnterTown(host, "_upgradeTroopsButton");
            Assert.DoesNotContain("_upgradeEntryPrefab(Clone)", host.Dump());
        }

        // As the town portal spell does, the selected commander is put beside its team's town (3 3).
        [Fact]
        public void TownPortalCheatTakesTheSelectedCommanderToItsTown()
        {
            Host host = Start();

            Assert.Equal("", host.Execute("adv-town-portal"));

            Assert.Contains("Commander 4 [at (2.00, 0.00, 2.00)]", host.DumpAfter("frames 30"));
        }

        // A day's movement more (20, two a tile) reaches (5 25) this turn: the path to it has no marker where the moves run out.
        [Fact]
        public void AddLagomMovementCheatLetsTheSelectedCommanderReachTwiceAsFar()
        {
            Host host = Start();

            Assert.Equal("", host.Execute("adv-add-lagom-movement"));

            Assert.Contains("GridInstance\n    Path [line to (5.00, 0.00, 25.00)]\n    Path\n    DestinationPrefab(Clone)\n  ", host.DumpAfter("tile 5 25"));
        }

        [Fact]
        public void WinCheatShowsTheVictoryScreen()
        {
            Host host = Start();

            Assert.Contains("Congratulations", host.Execute("adv-win"));
            host.Frames(30);

            Assert.Contains("_descriptionTitle \"Adventure/PostAdventureMenu/ObjectivesTitleVictory\"", host.Dump());
        }
    }
}
