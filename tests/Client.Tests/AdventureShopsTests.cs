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
            const string Entry = "ArtifactMarketMenuPrefab(Clone)/_topCanvasGroup/_gridContainer/_artifactEntryPrefab(Clone)/_button";

            Assert.True(host.Click(Entry));
            Assert.Contains("_buyItemTitle \"Artifacts/Ring\"", host.Dump());
            Assert.True(host.Click("ArtifactMarketMenuPrefab(Clone)/_topCanvasGroup/_buyButton/_button"));

            // The market's only artifact is sold: its place in the grid is empty.
            Assert.Matches(@"_gridContainer\n\s+_artifactEntryPrefab\(Clone\)\n\s+_button\n\s+_button \[button, disabled\]", host.Dump());
        }

        // The commander's own artifact, picked in its inventory, is sold for its value and stands in the market for buying back.
        [Fact]
        public void TheArtifactMarketBuysTheVisitingCommandersArtifact()
        {
            Host host = MoveTo(9, 8);
            const string Owned = "_artifactParent/_inventoryArtifactPrefab(Clone)/_button";
            // The entry template holds the buyback mark; no entry of the grid does.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(host.Dump(), "_buybackIcon"));

            Assert.True(host.Click(Owned));
            string picked = host.Dump();
            Assert.Contains("_sellItemTitle \"Artifacts/Sword\"", picked);
            Assert.Matches(@"_sellButton\n(\s+_\w+( \[button\])?\n)*\s+_costText ""20 Gold""", picked);
            Assert.True(host.Click("ArtifactMarketMenuPrefab(Clone)/_topCanvasGroup/_sellButton/_button"));
            host.Frames(10);

            Assert.Null(host.Find(Owned));
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(host.Dump(), "_buybackIcon").Count);
        }

        [Fact]
        public void MovingOntoAnotherOwnCommanderOpensTheTrade()
        {
            Host host = MoveTo(6, 5, true);

            Assert.Contains("_viewRadiusText \"0\"", host.Dump());
            Assert.NotNull(host.Find("TradingMenuPrefab(Clone)/background/_topCanvasGroup/leftPortrait"));
            Assert.Contains("NameText \"Commanders/Commander00/Name\" [hidden]", host.Dump());
        }

        // The army joins for gold: Yes sends its troops over to the commander, so nothing is left to discard and Done closes the menu.
        [Fact]
        public void AttackingTheWeakNeutralArmyShowsItsOfferToJoinWhichTheCommanderAccepts()
        {
            const string Done = @"DoneButton\n\s*_button \[button\]\n\s*_text ""Common/";
            Host host = MoveTo(12, 5);
            string offer = host.Dump();
            Assert.Contains("TitleText \"Adventure/FightOrFlight/Join/Title\"", offer);
            Assert.Matches(Done + "Discard", offer);

            Assert.True(host.Click("HostileJoinMenuPrefab(Clone)/Background/_topCanvasGroup/YesButton"));
            host.Frames(30);
            string joined = host.Dump();
            Assert.Contains("JoinText \"Adventure/FightOrFlight/Join/JoinInformationText\"", joined);
            Assert.Matches(Done + "Close", joined);

            Assert.True(host.Click("HostileJoinMenuPrefab(Clone)/Background/_topCanvasGroup/DoneButton"));
            host.Frames(30);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", host.Dump());
        }

        // The experience of a new level opens the level-up menu with three skills; the one picked is the commander's: the next level offers to improve it.
        [Fact]
        public void ALevelUpOffersTheSkillsAndThePickedOneIsOfferedAtTheNextLevelAsAnImprovement()
        {
            Host host = Starts.Adventure("tile 5 5");
            string offer = host.DumpAfter("adv-level-up", "frames 30");
            Assert.Contains("HeaderText \"Adventure/CommanderLevelUp/Header(Commanders/Commander00/Name)\"", offer);
            Assert.Matches("LeftSkill\\n *_headerText \"Skills/Newcomer/Name\"\\n((?! *_headerText).*\\n)*? *_skillLevelText \"1\"", offer);
            Assert.Contains("_headerText \"Skills/TroopSize/Name\"", offer);
            Assert.Contains("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/NewSkillHeader\"", offer);

            string after = host.DumpAfter("click CommanderLevelUpMenuPrefab(Clone)/AdventureMenuBackground/_topCanvasGroup/LeftSkill/_button", "frames 60");
            Assert.DoesNotContain("SkillChoiceHeaders0 \"", after);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", after);

            string next = host.DumpAfter("adv-level-up", "frames 30");
            Assert.Contains("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/ImproveSkillHeader\"", next);
            Assert.Matches("LeftSkill\\n *_headerText \"Skills/Newcomer/Name\"\\n((?! *_headerText).*\\n)*? *_skillLevelText \"2\"", next);
        }

        // Experience enough for two levels at once opens the level-up menu for each in turn: the skill picked for the first opens it again
        // for the second (level 3), and once that one is picked too the menu closes.
        [Fact]
        public void TwoLevelsGainedAtOnceOpenTheLevelUpMenuForEachInTurn()
        {
            const string Pick = "click CommanderLevelUpMenuPrefab(Clone)/AdventureMenuBackground/_topCanvasGroup/LeftSkill/_button";
            Host host = Starts.Adventure("tile 5 5", "adv-get-experience 3000", "frames 30");
            string next = host.DumpAfter(Pick, "frames 60");
            Assert.Contains("SkillChoiceHeaders0 \"Adventure/CommanderLevelUp/NewSkillHeader\"", next);
            Assert.Contains(" LevelText \"3\"\n", next);
            Assert.DoesNotContain("SkillChoiceHeaders0 \"", host.DumpAfter(Pick, "frames 60"));
        }
    }
}
