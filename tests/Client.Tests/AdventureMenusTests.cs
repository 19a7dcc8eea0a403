using System.Text.RegularExpressions;
using EnginePlayer;
using SongsOfConquest.Client.Adventure;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureMenusTests
    {
        [Fact]
        public void TheRandomEventsOfTheGameOpenTheRandomEventMenuUntilConfirmedAndAnUnknownOneNone()
        {
            Host host = Starts.Adventure();
            host.Execute("adv-run-a-random-event Nothing");
            Assert.DoesNotContain("TopGameObject", host.Execute("dump"));

            Assert.Equal("All 2 random events have been executed successfully!", host.Execute("adv-run-all-random-events"));
            string dump = host.DumpAfter("frames 30");
            Assert.Contains("HeaderText \"Adventure/RandomEvents/Storm/Name\"", dump);
            Assert.Contains("-5 Resources/Wood", dump);

            Assert.DoesNotContain("TopGameObject", host.DumpAfter("click RandomEventMenuPrefab(Clone)/TopGameObject/ConfirmButton", "frames 5"));
        }

        // The first commander, its stack raised to twenty, walks onto the enemy's first commander (5 15): the attack opens the pre-battle menu,
        // whose quick battle leaves both sides to the computer in the battle scene; back in the adventure the post-battle menu names the two
        // commanders and loots the beaten one's sword. Once it is confirmed the result holds in the adventure: the beaten commander's figure is gone
        // from the map, and the winner gains the experience of the ten troops it slew, a new level whose menu offers three skills, keeps the
        // sixteen of its own that lived and carries the looted sword beside its own.
        [Fact]
        public void AnAttackOnAnEnemyCommanderGoesThroughAQuickBattleWhoseResultTheAdventureKeeps()
        {
            const string Figure = "(?m)^Commander \\d+ \\[at ";
            Host host = Starts.Adventure("tile 5 5", "adv-add-troop 0 0 10");
            Assert.DoesNotContain("StateAttackerPlaceTroops", host.DumpAfter("tile 5 15"));
            Assert.Equal(5, Regex.Matches(host.Dump(), Figure).Count);

            string dump = host.DumpAfter("tile 5 15", "frames 60");
            Assert.Contains("_instructionsText \"Adventure/PreBattleMenu/StateAttackerPlaceTroops\"", dump);
            // Neither commander's troops are a town's garrison: their troop entries show no defence icon.
            Assert.Matches("_attackerTroopParent\\n *_troopEntryPrefab\\(Clone\\)\\n", dump);
            Assert.DoesNotMatch("_unlockedContainer\\n *_defenceIcon", dump);

            dump = host.DumpAfter("click BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton", "frames 400");
            Assert.Contains("\nBattleHUDInstaller\n", dump);
            Assert.DoesNotContain("AdventureHUDInstaller", dump);

            dump = host.DumpAfter("frames 3000");
            Assert.Contains("AttackerNameText \"Commanders/Commander00/Name\"", dump);
            Assert.Contains("DefenderNameText \"Commanders/Commander10/Name\"", dump);
            Assert.Matches("PostBattleMenu\\n *_confirmButton", dump);
            Assert.Matches("_lootContainer\\n(.*\\n){3} *_entryPrefab\\(Clone\\)\\n(.*\\n){5} *_entryPrefab\\n", dump);
            Assert.Equal(5, Regex.Matches(dump, Figure).Count);

            dump = host.DumpAfter("click BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton", "frames 30");
            Assert.DoesNotContain("PostBattleMenu", dump);
            Assert.Equal(4, Regex.Matches(dump, Figure).Count);
            Assert.Contains("ExperienceText \"1000 / 3000\"", dump);
            Assert.Matches("HeaderText \"Adventure/CommanderLevelUp/Header\\(Commanders/Commander00/Name\\)\"\\n.*\\n *LevelText \"2\"", dump);
            Assert.Equal(3, Regex.Matches(dump, "SkillChoiceHeaders\\d \"Adventure/CommanderLevelUp/\\w+Header\"").Count);

            // Next round the winner walks to the second commander, and the trade shows its troops.
            dump = host.DumpAfter("click CommanderLevelUpMenuPrefab(Clone)/AdventureMenuBackground/_topCanvasGroup/LeftSkill/_button", "frames 60", "click EndTurnButton", "frames 10", "tile 6 5 right", "tile 6 5 right", "frames 200");
            Assert.Matches("leftTroopHud\\n.*\\n *Slot0\\n(.*\\n){2} *_amountText \"16\"", dump);
            Assert.Matches("leftInventory\\n(.*\\n)* *Backpack\\n(.*\\n)*? *_artifactParent\\n *_inventoryArtifactPrefab\\(Clone\\)\\n(.*\\n){9} *_inventoryArtifactPrefab\\(Clone\\)", dump);
        }

        // The first commander declines the neutral army's offer to join (12 5): the pre-battle menu offers the battle, fought by the player
        // (the human controller) in the battle scene, whose keys work once the loading screen has its key; once the army's troops are slain the adventure shows the post-battle menu, and after it
        // the army is gone from the map and the winner has gained the experience of its three troops.
        [Fact]
        public void TheNeutralArmyDeclinedIsFoughtByThePlayerInTheBattleSceneAndTheResultComesBackToTheAdventure()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 12 5", "tile 12 5", "frames 30", "click HostileJoinMenuPrefab(Clone)/Background/_topCanvasGroup/NoButton", "frames 60");
            string dump = host.Dump();
            Assert.Contains("DefenderNameText \"Commanders/Hostile0/Name\"", dump);
            Assert.Contains("_battleButton\n        _button [button]\n", dump);
            Assert.DoesNotContain("_readyButton", dump);

            Assert.Contains("[HumanBattleController: Main]", PlayerLines.Run(host, "click PreBattleMenu/_battleButton", "frames 400"));
            Assert.Contains("\nBattleHUDInstaller\n", host.Dump());
            // Once the loading screen has its key, the battle's own keys work: B opens the spellbook.
            Assert.Contains("BattleSpell5 [button", host.DumpAfter("key Space", "frames 40", "key B", "frames 5"));

            dump = host.DumpAfter("battle-kill-defender-troops", "frames 600");
            Assert.Contains("AdventureHUDInstaller", dump);
            Assert.Matches("DefenderNameText \"Commanders/Hostile0/Name\"\n(.*\n){2} *PostBattleMenu\n *_confirmButton", dump);

            dump = host.DumpAfter("click BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton", "frames 30");
            Assert.DoesNotContain("[at (12.00, 0.00, 5.00)]", dump);
            Assert.Contains("ExperienceText \"300 / 1000\"", dump);
        }

        // With a gamepad the pre-battle menu against the neutral army focuses the attacker's troop in the deployment; the D-pad moves the focus
        // down to the quick battle button and right to the battle button, whose confirm has the player fight the army in the battle scene.
        [Fact]
        public void WithAGamepadThePreBattleMenusFocusReachesItsBattleButtonWhoseConfirmBeginsTheBattle()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 12 5", "tile 12 5", "frames 30", "click HostileJoinMenuPrefab(Clone)/Background/_topCanvasGroup/NoButton", "frames 60", "gamepad connect");
            Assert.Contains("Troop0 [button] [focus]", host.Dump());
            Assert.Contains("_quickButton\n        _button [button] [focus]", host.DumpAfter("key Dpad Down", "frames 2"));
            Assert.Contains("[HumanBattleController: Main]", PlayerLines.Run(host, "key Dpad Right", "frames 2", "key Button South", "frames 400"));
            host.Execute("gamepad disconnect");
        }

        // The level-up menu asks for a close-up: its focus camera is live and the camera stands at the commander while the menu is open, and
        // goes back over the map once a skill is picked. An attack's quick battle asks for the scene transition: its overlay darkens the adventure before the battle scene.
        [Fact]
        public void TheLevelUpMenuFocusesTheCameraOnTheCommanderAndABattleDarkensTheAdventureBeforeItsScene()
        {
            Host host = Starts.Adventure("tile 5 5");
            Vector3 overTheMap = host.Find("Camera").transform.position;
            Assert.DoesNotMatch("MenuFocusCameraPrefab\\(Clone\\)\\n *_targetLeftCamera", host.Dump());

            Assert.Matches("MenuFocusCameraPrefab\\(Clone\\)\\n *_targetLeftCamera", host.DumpAfter("adv-level-up", "frames 30"));
            Assert.Equal(new Vector3(5, 0, 5), host.Find("Camera").transform.position);

            Assert.DoesNotMatch("MenuFocusCameraPrefab\\(Clone\\)\\n *_targetLeftCamera", host.DumpAfter("click CommanderLevelUpMenuPrefab(Clone)/AdventureMenuBackground/_topCanvasGroup/LeftSkill/_button", "frames 60"));
            Assert.Equal(overTheMap, host.Find("Camera").transform.position);

            host.Execute("tile 5 15");
            host.Execute("tile 5 15");
            host.Execute("frames 60");
            host.Execute("click BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton");
            host.Execute("frames 30");
            Assert.DoesNotContain("_container", host.Section("SceneTransitionHandler"));
            host.Execute("frames 40");
            Assert.Contains("_container", host.Section("SceneTransitionHandler"));
            Assert.Contains("AdventureHUDInstaller", host.Dump());
            Assert.Contains("\nBattleHUDInstaller\n", host.DumpAfter("frames 60"));
        }

        // After a quick battle won against the enemy's first commander, winning opens the victory screen, whose stats button opens the stats
        // screen with a line of each team's stats (name, battles won and lost, army, gold); another team's win (another start) opens the defeat screen.
        [Fact]
        public void WinningAndLosingOpenTheVictoryAndDefeatScreens()
        {
            Host host = Starts.Adventure("tile 5 5", "adv-add-troop 0 0 10", "tile 5 15", "tile 5 15", "frames 60", "click BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton",
                "frames 3400", "click BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton", "frames 30");
            Assert.DoesNotContain("ObjectivesTitleVictory", host.Execute("dump"));
            string dump = host.DumpAfter("adv-win", "frames 30");
            Assert.Contains("_descriptionTitle \"Adventure/PostAdventureMenu/ObjectivesTitleVictory\"", dump);
            Assert.DoesNotMatch("AdventurePostGameMenuPrefab\\(Clone\\)\\n *Container\\n", dump);
            Assert.Matches("AdventurePostGameMenuPrefab\\(Clone\\)\\n *Container\\n *CloseButton\\n(.*\\n){4} *TeamEntryPrefab\\(Clone\\) \"Adventure/PostAdventureStatsMenu/TeamStats\\(Team 1, 1, 0, 27, 1500\\)\"\\n"
                + " *TeamEntryPrefab\\(Clone\\) \"Adventure/PostAdventureStatsMenu/TeamStats\\(Team 2, 0, 1, 11, 1000\\)\"\\n", host.DumpAfter("click PostAdventureMenuPrefab(Clone)/_statsButton"));

            Assert.Contains("_descriptionTitle \"Adventure/PostAdventureMenu/ObjectivesTitleDefeat\"", Starts.Adventure("adv-win 1", "frames 30").Dump());
        }

        // The dialogue tester's key opens its sample dialogue, which types each line and moves on with the confirm key.
        [Fact]
        public void TheDialogueTesterOpensADialogueWhichTypesItsLinesAndClosesAfterTheLast()
        {
            Host host = new Host();
            Assert.DoesNotContain("DialogueText \"Hejsan! Vad kul att du är här!\"", host.DumpAfter("load DialogueTester", "key O", "frames 3"));
            string dump = host.DumpAfter("frames 200");
            Assert.Contains("NameText \"Dialogue/Persona/Commander\"", dump);
            Assert.Contains("DialogueText \"Hejsan! Vad kul att du är här!\"", dump);

            Assert.Contains("DialogueText \"Det tycker inte vi...\"", host.DumpAfter("key Enter", "frames 200"));
            Assert.DoesNotContain("DialogueMenuInstaller\n  Container", host.DumpAfter("key Enter", "frames 200", "key Enter", "frames 200"));
        }

        // A second press of the key while the dialogue runs queues the sample dialogue again, which opens once the first one has closed.
        [Fact]
        public void ADialogueAskedForWhileOneRunsOpensAfterIt()
        {
            Host host = new Host();
            host.DumpAfter("load DialogueTester", "key O", "frames 200", "key O", "frames 5");
            string dump = host.DumpAfter("key Enter", "frames 200", "key Enter", "frames 200", "key Enter", "frames 200");
            Assert.Contains("DialogueMenuInstaller\n  Container", dump);
            Assert.Contains("DialogueText \"Hejsan! Vad kul att du är här!\"", dump);
        }

        // The first commander reaches the locked magic gate (9 5): the gate is discovered and the lore panel tells so until closed.
        [Fact]
        public void ReachingTheMagicGateShowsItsUnlockedTipInTheLorePanel()
        {
            const string Open = "LoreWorldPanelPrefab\\(Clone\\)\\n *_container\\n *_headerText\\n *_bodyText \"MapEntities/MagicGate/UnlockedTip\"";
            Host host = Starts.Adventure("tile 5 5", "tile 9 5");
            Assert.DoesNotMatch(Open, host.Execute("dump"));

            Assert.Matches(Open, host.DumpAfter("tile 9 5", "frames 60"));

            Assert.DoesNotMatch(Open, host.DumpAfter("click LoreWorldPanelPrefab(Clone)/_container/_closeButton", "frames 30"));
        }

        // The first commander walks along the row of map objects south of it (8 11 to 12 11), each raising its world popup: the shrine's
        // choice, the sage's lesson for gold, the hermit's message and the signpost's hint; the answers give experience. The teleporter's
        // menu offers two destinations, and the one picked takes the commander there.
        [Fact]
        public void TheMapObjectsRaiseTheirWorldPopupsWhoseAnswersTheGameCarriesOut()
        {
            Host host = Starts.Adventure("tile 5 5");
            string VisitAndAnswer(int x, string answer, params string[] shown)
            {
                string dump = host.DumpAfter($"tile {x} 11", $"tile {x} 11", "frames 60");
                foreach (string line in shown)
                {
                    Assert.Contains(line, dump);
                }
                return host.DumpAfter("click " + answer, "frames 30");
            }

            Assert.Contains("ExperienceText \"500 / 1000\"", VisitAndAnswer(8, "WorldMenuPrefab(Clone)/_container/_buttonParent/Choice1", "_headerText \"MapEntities/Shrine/Header\"", "_text \"MapEntities/Shrine/Wisdom\""));
            Assert.Contains("ExperienceText \"800 / 1000\"", VisitAndAnswer(9, "WorldConfirmMenuPrefab(Clone)/_container/_confirmButton", "_costText \"Resources/Gold/Amount(100)\""));
            Assert.Contains("ExperienceText \"900 / 1000\"", VisitAndAnswer(10, "CustomMessageMenuPrefab(Clone)/_container/_positiveButton", "_bodyText \"MapEntities/Hermit/Body\"", "_text \"MapEntities/Hermit/Listen\""));
            VisitAndAnswer(11, "HintPopupPrefab(Clone)/_container/_closeButton", "_bodyText \"MapEntities/Signpost/Body\"");

            VisitAndAnswer(12, "TeleportMenuPrefab(Clone)/_destinationParent/Destination1", "_text \"2, 10\"", "_text \"14, 2\"");
            Assert.Matches("HoverTooltip\\n *HeaderDividerPrefab\\(Clone\\)\\n *_textMesh \"Commanders/Commander00/Name\"", host.DumpAfter("frames 30", "hover 14 2", "frames 2"));
        }

        // Cancelled in the pre-battle menu, the attack is called off: the menu closes and the commander's HUD is back.
        [Fact]
        public void AnAttackCancelledInThePreBattleMenuGivesTheMapBack()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 5 15", "tile 5 15", "frames 60");
            Assert.Contains("NameText \"Commanders/Commander00/Name\" [hidden]", host.Dump());

            string dump = host.DumpAfter("click BattleMenuPrefab(Clone)/PreBattleMenu/_cancelButton", "frames 30");
            Assert.DoesNotContain("StateAttackerPlaceTroops", dump);
            Assert.Contains("NameText \"Commanders/Commander00/Name\"\n", dump);
        }

        // The map names the mill: its label stands over it from the start.
        [Fact]
        public void ANamedEntityHasItsNameLabel()
        {
            Host host = Starts.Adventure();
            Assert.Matches("_parentTransform\\n *_entryPrefab\\(Clone\\)\\n *_text \"MapEntities/Names/Millbrook\"", host.Execute("dump"));
        }

        // Exploring the critters' spot raises the map's two message triggers in turn: its story text, then, once that is closed, its letterbox text.
        [Fact]
        public void ExploringAMapObjectShowsTheStoryTextThenTheLetterboxTextOfItsTriggers()
        {
            const string Story = "\n  StoryTextPrefab\\(Clone\\)\\n *_container\\n *_loreText \"Maps/Adventure/Triggers/Critters/Body\\(Commanders/Commander00/Name\\)\"\\n *_textContainer\\n *_titleText \"MAPS/ADVENTURE/TRIGGERS/CRITTERS/HEADER";
            const string Letterbox = "LetterboxStoryTextPrefab\\(Clone\\)\\n *_container\\n(.*\\n){5} *_loreText \"Maps/Adventure/Triggers/CrittersLetterbox/Body\\(Commanders/Commander00/Name\\)\"\\n *_textContainer\\n *_titleText \"MAPS/ADVENTURE/TRIGGERS/CRITTERSLETTERBOX/HEADER";
            Host host = Starts.Adventure("tile 5 5", "tile 10 10", "tile 10 10", "frames 200");
            string dump = host.Dump();
            Assert.Matches(Story, dump);
            Assert.DoesNotMatch("LetterboxStoryTextPrefab\\(Clone\\)\\n *_container", dump);

            dump = host.DumpAfter("key Enter", "frames 60");
            Assert.DoesNotMatch("\n  StoryTextPrefab\\(Clone\\)\\n *_container", dump);
            Assert.Matches(Letterbox, dump);

            dump = host.DumpAfter("key Enter", "frames 300", "key Enter", "frames 60");
            Assert.DoesNotMatch("LetterboxStoryTextPrefab\\(Clone\\)\\n *_container", dump);
        }

        // At the stronghold the map's dialogue trigger opens the dialogue with its keeper's greeting.
        [Fact]
        public void ExploringTheStrongholdOpensTheDialogueOfItsTrigger()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 1 8", "tile 1 8", "frames 200");
            Assert.Matches("DialogueMenuInstaller\\n *Container\\n *NameText \"Dialogue/Persona/DirieStronghold\"\\n *DialogueText \"Maps/Adventure/Triggers/Stronghold/Greeting\"", host.Dump());
        }
    }
}
