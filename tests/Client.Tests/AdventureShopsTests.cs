using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    // Where a commander's move ends on the map of the Adventure scene: the artifact market (9 8), the
    // other own commander (6 5), the neutral army (12 5) and the enemy town (3 13); and its level-up.
    [Collection("Player")]
    public class AdventureShopsTests
    {
        // Selects the first commander (5 5) and sends it to the tile with a second click there.
        private static Host MoveTo(int x, int y, bool right = false)
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");
            string click = $"tile {x} {y}" + (right ? " right" : "");
            host.Execute(click);
            host.Execute(click);
            host.Frames(30);
            return host;
        }

        [Fact]
        public void TheArtifactMarketSellsItsArtifactToTheVisitingCommander()
        {
            Host host = MoveTo(9, 8);
            Assert.Contains("_headerText \"MapEntities/ArtifactMarket/Name\"", host.Dump());
            const string Entry = "ArtifactMarketMenuPrefab(Clone)/_gridContainer/_artifactEntryPrefab(Clone)/_button";

            Assert.True(host.Click(Entry));
            Assert.Contains("_buyItemTitle \"Artifacts/Ring\"", host.Dump());
            Assert.True(host.Click("ArtifactMarketMenuPrefab(Clone)/_buyButton/_button"));

            // The market's only artifact is sold: its place in the grid is empty.
            Assert.Matches(@"_gridContainer\n\s+_artifactEntryPrefab\(Clone\)\n\s+_button\n\s+_button \[button, disabled\]", host.Dump());
        }

        [Fact]
        public void MovingOntoAnotherOwnCommanderOpensTheTrade()
        {
            Host host = MoveTo(6, 5, true);

            Assert.Contains("_viewRadiusText \"0\"", host.Dump());
            Assert.NotNull(host.Find("TradingMenuPrefab(Clone)/leftPortrait"));
            Assert.Contains("NameText \"Commanders/Commander00/Name\" [hidden]", host.Dump());
        }

        [Fact]
        public void AttackingTheWeakNeutralArmyShowsItsOfferToJoin()
        {
            Host host = MoveTo(12, 5);

            Assert.Contains("TitleText \"Adventure/FightOrFlight/Join/Title\"", host.Dump());
        }

        [Fact]
        public void MovingIntoTheEnemyTownOpensTheClaimMenuAndOccupyingLaysSiege()
        {
            Host host = MoveTo(3, 13);
            Assert.Contains("HeaderText \"Adventure/ClaimMenu/HeaderSettlement\"", host.Dump());
            Assert.Contains("NameText \"Commanders/Commander00/Name\" [hidden]", host.Dump());

            Assert.True(host.Click("OccupyToggle"));
            host.Frames(2);

            // The siege is chosen and the menu gives the map back.
            string dump = host.Dump();
            Assert.Contains("OccupyToggle [toggle on]", dump);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", dump);
        }

        [Fact]
        public void ALevelUpOffersTheSkillsAndThePickedOneClosesTheMenu()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");
            host.Execute("adv-level-up");
            host.Frames(30);
            string offer = host.Dump();
            Assert.Contains("HeaderText \"Adventure/CommanderLevelUp/Header(Commanders/Commander00/Name)\"", offer);
            Assert.Contains("_headerText \"Skills/Newcomer/Name\"", offer);
            Assert.Contains("_headerText \"Skills/TroopSize/Name\"", offer);

            Assert.True(host.Click("CommanderLevelUpMenuPrefab(Clone)/LeftSkill/_button"));
            host.Frames(30);

            string after = host.Dump();
            Assert.DoesNotContain("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/NewSkillHeader\"", after);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", after);
        }
    }
}
