/*
 * Plays the Battle scene and the battles reached through the army creator or an adventure,
 * checking the battle's UI, input and rules. Each test drives a fresh Host with commands such as
 * tile clicks, hovers, keys, gamepad input and frame waits. It checks the dump text or the log
 * lines that PlayerLines.Run returns. Most tests first wait 160 frames; the first test shows this
 * is when the start popup has gone and the end-turn button is enabled. Troop labels read as "size
 * side-info", and game log lines give damage and units killed as their last two numbers, as the
 * tests' comments state.
 */
using System.Linq;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class BattleTests
    {
        /// <summary>
        /// The exact dump lines of the end-turn button, with the indent that puts it under its
        /// parent. The "disabled" flag is how the tests tell that it is not the local player's
        /// turn.
        /// </summary>
        private const string EndTurnEnabled = "  _endTurnButton\n    _button [button]\n";
        private const string EndTurnDisabled = "  _endTurnButton\n    _button [button, disabled]\n";

        [Fact]
        public void TheStartPopupAnnouncesTheBattleAndThenReadiesIt()
        {
            Host host = new Host("Battle");
            // At 100 frames the begin-battle popup still shows and the turn cannot be ended. By
            // 160 frames the popup is gone and the button is enabled.
            host.Execute("frames 100");
            string dump = host.Dump();
            Assert.Contains("_titleText \"Battle/Notifications/BeginBattle\"", dump);
            Assert.Contains(EndTurnDisabled, dump);

            host.Execute("frames 60");
            dump = host.Dump();
            Assert.DoesNotContain("Battle/Notifications/BeginBattle", dump);
            Assert.Contains(EndTurnEnabled, dump);
        }

        [Fact]
        public void RightClickedTilesMoveTheTroopAndStrikeAnEnemyInReachAndTheComputerStrikesOnItsTurn()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            // A right click on tile 4 1 moves the player's troop there, and 30 frames let the move
            // finish before the turn is ended.
            host.Execute("tile 4 1 right");
            host.Execute("frames 30");
            host.Execute("click BattleEndTurnHUD/_endTurnButton");
            host.Execute("frames 5");
            Assert.Contains(EndTurnDisabled, host.Dump());
            // The computer's troop walks up next to the troop and strikes: ten damage, three units of three health.
            string log = PlayerLines.Run(host, "frames 80");
            Assert.Matches(@"\[Game log\] BattleLog/TroopAttack/Basic\(.*, 10, 3\)", log);
            Assert.Contains(EndTurnEnabled, host.Dump());

            log = PlayerLines.Run(host, "tile 5 1 right");
            // The attacker's troop is down to seven units and strikes for 7. Against units of
            // three health that fells 2, since 7 / 3 rounds down to 2.
            Assert.Matches(@"\[Game log\] BattleLog/TroopAttack/Basic\(.*, 7, 2\)", log);
        }

        [Fact]
        public void EachTroopsNameLabelFollowsItsSizeAndGoesWhenItDies()
        {
            // Regex text: the parentheses are escaped, and the label's text must start right after
            // the opening quote.
            const string Label = "    _entryPrefab\\(Clone\\)\n      _text \"";
            Host host = new Host("Battle");
            // At the start both troops' labels begin with a size of 10.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(host.Dump(), Label + "10 ").Count);

            // The computer's troop strikes the attacker's: three of its ten units fall.
            string dump = host.DumpAfter("frames 160", "tile 4 1 right", "frames 30", "click BattleEndTurnHUD/_endTurnButton", "frames 85");
            // The attacker's label, marked 0:0, now starts with 7.
            Assert.Matches(Label + "7 0:0:", dump);
            // After the defender's troops die, only one name label is left.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(host.DumpAfter("battle-kill-defender-troops", "frames 5"), Label));
        }

        [Fact]
        public void SavingTheAdventureWritesItToTheGameLog()
        {
            Host host = new Host("Adventure");
            Assert.Contains("[Game log] Common/GameSaved", PlayerLines.Run(host, "key F5"));
        }

        [Fact]
        public void TheTurnTimerWaitsForTheBattleToBeginAndShowsItsLastSeconds()
        {
            Host host = new Host("Battle");
            host.Execute("frames 130");
            // At 130 frames, before the battle begins, the timer shows 01:31.
            Assert.Contains("_timerText \"01:31\"", host.Dump());

            host.Execute("frames 2800");
            string dump = host.Dump();
            // Deep into the turn, the timer's dump lists _glow and _container right after the
            // text, in this order.
            Assert.Contains("BattleTurnTimerHUD\n  _timerText \"00:44\"\n  _glow\n  _container\n", dump);
        }

        [Fact]
        public void TheSpellbookKeyOpensAndClosesTheSpellbookAndTheEndTurnKeyEndsTheTurn()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            host.Execute("key B");
            Assert.Contains("BattleSpell5", host.Dump());
            host.Execute("key B");
            Assert.DoesNotContain("BattleSpell5", host.Dump());

            // Shift ends the turn, as the disabled button five frames later shows.
            host.Execute("key Shift");
            host.Execute("frames 5");
            Assert.Contains(EndTurnDisabled, host.Dump());
        }

        // With a gamepad the stick steps the cursor from the troop (1 1) to 4 1, where confirm moves it, and on to the enemy at 8 1, which confirm walks up to and
        // strikes; Select ends the turn.
        [Fact]
        public void TheGamepadsConfirmMovesTheTroopToTheCursorsTileAndStrikesTheEnemyUnderIt()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            // The gamepad is connected only for this test and disconnected at its end, since the
            // "Player" collection runs these tests one after another.
            host.Execute("gamepad connect");
            // Each push steps one tile once the stick has come back for a frame.
            string StepRightAndConfirm(int steps, int frames) => PlayerLines.Run(host, Enumerable.Range(0, steps)
                .SelectMany(_ => new[] { "stick Left Stick 1 0", "frames 1" }).Concat(new[] { "key Button South", "frames " + frames }).ToArray());
            Assert.Contains("ShowCurrentTroop -> TroopMoveToPoint", StepRightAndConfirm(3, 30));
            string log = StepRightAndConfirm(4, 60);
            Assert.Matches(@"\[Game log\] BattleLog/TroopAttack/Basic\(.*, 10, 3\)", log);
            // Its end-turn button (Select) ends the turn.
            Assert.Contains(EndTurnDisabled, host.DumpAfter("key Select", "frames 5"));
            host.Execute("gamepad disconnect");
        }

        // With a gamepad the cursor stepped onto the enemy at 8 1 inspects it; Button North shows its details and a second press closes them.
        [Fact]
        public void TheGamepadsInspectButtonShowsTheDetailsOfTheEnemyUnderTheCursor()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            host.Execute("gamepad connect");
            // Seven pushes to the right take the cursor from the troop at 1 1 to the enemy at 8 1,
            // with no confirm.
            PlayerLines.Run(host, Enumerable.Range(0, 7).SelectMany(_ => new[] { "stick Left Stick 1 0", "frames 1" }).ToArray());
            string shown = host.DumpAfter("key Button North", "frames 2");
            string closed = host.DumpAfter("key Button North", "frames 2");
            host.Execute("gamepad disconnect");
            // The dump is taken before the asserts, and the gamepad is disconnected first, so it
            // is not left connected when an assert fails.
            Assert.Matches("ForcedTooltip\n  TextMeshPrefab\\(Clone\\).* \"10 0:1:None x0\"", shown);
            Assert.DoesNotContain("ForcedTooltip\n  TextMeshPrefab", closed);
        }

        // With a gamepad Right Trigger shows all enemies' influence for as long as it is held, then the current troop again.
        [Fact]
        public void TheGamepadsRightTriggerShowsAllEnemiesInfluenceWhileItIsHeld()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            host.Execute("gamepad connect");
            string log = PlayerLines.Run(host, "key Right Trigger", "frames 2");
            host.Execute("gamepad disconnect");
            // Both state changes must come in one output, one right after the other, so the view
            // returns as soon as the trigger's press is over.
            Assert.Contains("ShowCurrentTroop -> ShowAllEnemyInfluence\n[HumanBattleController: Main] ShowAllEnemyInfluence -> ShowCurrentTroop", log);
        }

        [Fact]
        public void HoveringAnEnemyInspectsItUntilThePointerLeavesIt()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");

            // Tile 8 1 holds the enemy. Hovering the empty tile 4 4 afterwards leaves the
            // inspection.
            Assert.Contains("ShowCurrentTroop -> InspectTroop", PlayerLines.Run(host, "hover 8 1"));
            Assert.Contains("InspectTroop -> ShowCurrentTroop", PlayerLines.Run(host, "hover 4 4"));
        }

        [Fact]
        public void AHoveredTileInReachShowsThePathToItWithItsTilesOutlinedAndAHoveredEnemyShowsItsTooltip()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            string dump = host.DumpAfter("hover 3 1", "frames 2");
            // Hovering 3 1 shows a path with a destination marker, and exactly three grid sprites
            // must sit between GridSpriteRenderer and GridPrefabRenderer.
            Assert.Contains("GridInstance\n    Path\n      Path [line to (2.40, 0.00, 1.00)]\n    PathOutsideReach\n      Path\n    DestinationPrefab(Clone)\n", dump);
            Assert.Contains("GridSpriteRenderer\n  Grid Sprite [turned 90, 0, 0]\n  Grid Sprite [turned 90, 0, 0]\n  Grid Sprite [turned 90, 0, 0]\nGridPrefabRenderer", dump);
            Assert.Contains("RangedRenderer\n  Range Outline [line", dump);
            Assert.Contains("\nCursor Move\n", dump);

            dump = host.DumpAfter("hover 8 1", "frames 2");
            // Over the enemy no destination marker is shown; its tooltip shows instead.
            Assert.DoesNotContain("DestinationPrefab(Clone)", dump);
            Assert.Matches("ForcedTooltip\n  TextMeshPrefab\\(Clone\\).* \"10 0:1:None x0\"", dump);
            // The pointer inspects an enemy out of reach, and shows the strike once the troop has come near enough to walk up to it.
            Assert.Contains("\nCursor Inspect\n", dump);
            // After the troop has moved to 4 1 the same hover gives the attack cursor.
            Assert.Contains("\nCursor Attack\n", host.DumpAfter("tile 4 1 right", "frames 30", "hover 8 1", "frames 2"));
        }

        [Fact]
        public void CommanderHUDShowsTheAttackersLevelAndPortraitAndNoPlayerNameAgainstTheComputer()
        {
            Host host = new Host("Battle");
            string dump = host.Dump();
            // The commander HUD shows level 1 and a portrait. Against the computer there is no
            // hostile symbol and no player name.
            Assert.Contains("  _levelText \"1\"\n", dump);
            Assert.Contains("  _wielderPortraitContainer\n", dump);
            Assert.DoesNotContain("_hostileSymbolContainer", dump);
            Assert.DoesNotContain("_playerNameContainer", dump);
        }

        // In a hotseat battle (two human sides) the attacker's commander HUD offers auto-battle on its turn, which, once confirmed,
        // hands the attacker's troops to the computer: they walk up and strike without the player, while the defender ends its turns.
        [Fact]
        public void InAHotseatBattleTheAutoBattleButtonHandsTheAttackersSideToTheComputer()
        {
            // A plain Battle scene shows no auto-battle button; only the hotseat battle from the
            // army creator does.
            Assert.DoesNotContain("_aiAutoBattleButtons0", new Host("Battle").Dump());
            Host host = ArmyCreatorTests.HotseatBattle();
            host.Execute("frames 160");
            host.Execute("click BattleCommanderHUD/_aiAutoBattleButtons0/_button");
            Assert.Contains("_title \"Battle/Tooltip/AutoBattle/Header\"", host.Dump());
            host.Execute("click ConfirmPopup/_yesButton");
            // After the confirm and 200 frames the button is gone, as the attacker's side now
            // belongs to the computer.
            Assert.DoesNotContain("_aiAutoBattleButtons0", host.DumpAfter("frames 200"));
            // The two clicks end the turns of the defender's two troops, so that the computer-run
            // attacker acts again and its strike shows in the log.
            host.Execute("click BattleEndTurnHUD/_endTurnButton");
            host.Execute("frames 5");
            host.Execute("click BattleEndTurnHUD/_endTurnButton");
            Assert.Contains("[Game log] BattleLog/TroopAttack/Basic(", PlayerLines.Run(host, "frames 200"));
        }

        [Fact]
        public void EssenceMakesTheSpellsCastableAndASpellPickedInTheSpellbookOrOnTheQuickbarIsAimed()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            Assert.Contains("SpellAmount \"0\"", host.Dump());

            // Five essence make one cast available, as SpellAmount goes from 0 to 1.
            host.Execute("battle-add-essence 5");
            Assert.Contains("SpellAmount \"1\"", host.Dump());
            host.Execute("click BattleHUDInstaller/Container/SpellbookButton");
            string dump = host.Dump();
            Assert.Contains("BattleSpell5 [button]\n", dump);
            // With five essence, spell 5 can be picked while spell 10 stays disabled.
            Assert.Contains("BattleSpell10 [button, disabled]\n", dump);

            // Picking a spell closes the spellbook and aims it, which the cancel button shows.
            host.Execute("click BattleSpell5");
            dump = host.Dump();
            Assert.DoesNotContain("BattleSpell5", dump);
            Assert.Contains("CancelSpellButton", dump);

            // Escape cancels the aimed spell and opens no pause menu.
            dump = host.DumpAfter("key Escape");
            Assert.DoesNotContain("CancelSpellButton", dump);
            Assert.DoesNotContain("\"Pause/Title\"", dump);
            // Quickbar slot 0 aims the same spell without the spellbook.
            host.Execute("click Quickbar/Slot0");
            Assert.Contains("CancelSpellButton", host.Dump());

            string log = PlayerLines.Run(host, "tile 8 1");
            Assert.Contains("[Game log] BattleLog/SpellsCast/Basic/SingleTroop(", log);
            dump = host.Dump();
            Assert.DoesNotContain("CancelSpellButton", dump);
            // The cast uses up the essence: SpellAmount is back to 0 and the spell is no longer
            // aimed.
            Assert.Contains("SpellAmount \"0\"", dump);
        }

        [Fact]
        public void ASpellOfOneEnemyIsRefusedOnTheOwnTroopAndItsDamageReachesTheEnemyItIsCastOn()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            host.Execute("battle-add-essence 5");
            host.Execute("click Quickbar/Slot0");
            // Tile 1 1 holds the player's own troop. The spell logs nothing there and stays aimed.
            Assert.DoesNotContain("[Game log]", PlayerLines.Run(host, "tile 1 1"));
            Assert.Contains("CancelSpellButton", host.Dump());

            // Ten damage: three of the enemy's units of three health fall.
            Assert.Matches(@"\[Game log\] BattleLog/TroopDamage/Generic\(.*, 10, 3\)", PlayerLines.Run(host, "tile 8 1"));
            // The enemy's label drops from 10 to 7.
            Assert.Contains("      _text \"7 0:1:", host.Dump());
        }

        // Once the spell is cast the troop acts again: a right click on the enemy that walked up strikes it.
        [Fact]
        public void AfterASpellIsCastTheTroopStillStrikesTheEnemy()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            host.Execute("tile 4 1 right");
            host.Execute("frames 30");
            host.Execute("click BattleEndTurnHUD/_endTurnButton");
            // The 100 frames after end turn give the computer's troop time to walk up next to the
            // troop at 4 1.
            host.Execute("frames 100");
            host.Execute("battle-add-essence 5");
            host.Execute("click Quickbar/Slot0");
            // The spell is cast on the enemy at 5 1. The right click 30 frames later must still
            // give the troop's own strike.
            host.Execute("tile 5 1");
            Assert.Matches(@"\[Game log\] BattleLog/TroopAttack/Basic\(.*, 7, 2\)", PlayerLines.Run(host, "frames 30", "tile 5 1 right"));
        }

        [Fact]
        public void ACastSpellPlaysItsEffectOnTheTroopItReaches()
        {
            Host host = new Host("Battle");
            host.Execute("frames 160");
            host.Execute("battle-add-essence 5");
            Assert.DoesNotContain("BattleSpell5Effect(Clone)", host.DumpAfter("click Quickbar/Slot0"));
            // The spell's effect object exists only once the spell has reached its target, two
            // frames after the click on the enemy.
            Assert.Contains("BattleSpell5Effect(Clone)", host.DumpAfter("tile 8 1", "frames 2"));
        }

        [Fact]
        public void OnTheSiegeLevelTheAmbiencePlaysItsFarOffFightingAndATroopNextToTheGateStrikesItWhileAFieldBattleHasNeither()
        {
            // A plain field battle has neither the siege ambience manager nor a gate.
            string field = new Host("Battle").Dump();
            Assert.DoesNotContain("BattleSiegeAmbienceManager", field);
            Assert.DoesNotContain("MapEntities/Gate/Name", field);

            Host host = ArmyCreatorTests.HotseatBattle("Item 2: Battle/Siege");
            host.Execute("frames 170");
            // The troop first moves to 3 1 next to the gate. The right click on 4 1 that follows
            // strikes the gate instead of moving.
            host.Execute("tile 3 1 right");
            host.Execute("frames 60");
            string log = PlayerLines.Run(host, "tile 4 1 right");
            Assert.Contains("[Game log] BattleLog/MapEntityAttack/Basic(", log);
            string dump = host.Dump();
            Assert.Contains("StructureHitEffect(Clone)", dump);
            Assert.Contains("\nMapEntities/Gate/Name\n", dump);

            // The far-off fighting plays for a second at a time, every two to four seconds.
            Assert.Contains("BattleSiegeAmbienceManager", dump);
            // Each of the thirty checks runs ten frames, 300 frames in all, and the && reads the
            // dump only when the command printed nothing. At least one check must find the
            // ambience effect present.
            Assert.Contains(Enumerable.Range(0, 30), _ => host.Execute("frames 10") == "" && host.Dump().Contains("SiegeAmbienceEffect(Clone)"));
        }

        // A gate struck down to nothing leaves its tile: the attacker's next troop walks onto it instead of striking it again.
        [Fact]
        public void ABrokenGateLetsTheAttackersNextTroopWalkOntoItsTile()
        {
            Host host = ArmyCreatorTests.HotseatBattle("Item 2: Battle/Siege");
            host.Execute("frames 170");
            host.Execute("tile 3 1 right");
            host.Execute("frames 60");
            // The cheat damages map entity 1 before the troop's own strike, so that strike is the
            // one expected to break the gate.
            host.Execute("battle-damage-map-entity 1 29");
            Assert.Contains("[Game log] BattleLog/MapEntityAttack/Basic(", PlayerLines.Run(host, "tile 4 1 right", "frames 30"));
            host.Execute("click BattleEndTurnHUD/_endTurnButton");
            host.Execute("frames 30");
            string log = PlayerLines.Run(host, "tile 4 1 right", "frames 60");
            // On the next turn a right click on 4 1 must give a move and no attack on the gate.
            Assert.DoesNotContain("MapEntityAttack", log);
            Assert.Contains("-> TroopMoveToPoint", log);
        }

        [Fact]
        public void WhenTheDefendersRiderFallsItsRiderlessMountShows()
        {
            Host host = new Host("Battle");
            // While the rider lives its mount is listed as not drawn. Once the defender's troops
            // are killed it is drawn.
            Assert.Matches(@"RiderFigure\(Clone\).*\n +Mount \[not drawn\]\n", host.DumpAfter("frames 160"));
            Assert.Matches(@"RiderFigure\(Clone\).*\n +Mount\n", host.DumpAfter("battle-kill-defender-troops", "frames 10"));
        }

        [Fact]
        public void TheViewMenuStackStartsWithItsPopupHiddenAndTheTeamListShowsTheBattlesTeams()
        {
            Host host = new Host("Battle");
            string dump = host.Dump();
            // The popup view starts hidden, and the team list names both teams by their plain
            // names.
            Assert.Contains("PopupView [hidden]\n", dump);
            Assert.Contains("    _nameText \"Attacker\"\n", dump);
            Assert.Contains("    _nameText \"Defender\"\n", dump);
        }

        [Fact]
        public void ATroopDraggedInTheDeploymentBeforeAnAdventuresBattleMovesOnlyWithinItsSidesFormationAndBeginsTheBattleThere()
        {
            // The commander at 5 5 attacks the enemy's at 5 15: the pre-battle menu shows both sides' formations.
            Host host = Starts.Adventure("tile 5 5", "tile 5 15", "tile 5 15", "frames 30");
            // The troop's place in the pre-battle menu is its button listed under a spawn point.
            const string AtFirst = "Spawnpoint(0,0)\n          Troop0 [button]";
            Assert.Contains(AtFirst, host.Dump());

            // Spawnpoint(11,4) is outside the side's formation, so the drag leaves the troop at
            // (0,0).
            Assert.Contains(AtFirst, host.DumpAfter("drag Troop0 Spawnpoint(11,4)"));
            Assert.Contains("Spawnpoint(0,8)\n          Troop0 [button]", host.DumpAfter("drag Troop0 Spawnpoint(0,8)"));

            host.Execute("click PreBattleMenu/_battleButton");
            host.Execute("frames 200");
            // In the battle the troop stands at 0 8, where the drag put it. Hovering it inspects
            // it, and hovering 1 1 leaves the inspection.
            Assert.Contains("ShowCurrentTroop -> InspectTroop", PlayerLines.Run(host, "hover 0 8"));
            Assert.Contains("InspectTroop -> ShowCurrentTroop", PlayerLines.Run(host, "hover 1 1"));
        }

        // A battle of no adventure, loaded directly, ends with the battle-only result: the attacker's commander won, the defender's lost.
        [Fact]
        public void TheBattleLoadedDirectlyEndsWithTheBattleOnlyResultOfBothCommanders()
        {
            Host host = new Host("Battle");
            host.Execute("frames 170");

            string log = PlayerLines.Run(host, "battle-kill-defender-troops", "frames 600");
            // Nothing in the 600 frames of log output may mention an exception.
            Assert.DoesNotContain("Exception", log);
            string dump = host.Dump();
            // The attacker's card shows the victory details and the defender's the defeat details,
            // with "Attacker", "Defender" and the commanders BattleAttacker and BattleDefender.
            Assert.Contains("    _attackerBattleOnlyCommander\n      _commaderPortraitImage\n      _frame\n      _victoryDetails\n", dump);
            Assert.Contains("      _playerNameText \"Attacker\"\n      _wielderNameText \"BattleAttacker\"", dump);
            Assert.Contains("      _defeatDetails\n      _teamColorController\n      _playerNameText \"Defender\"\n      _wielderNameText \"BattleDefender\"", dump);
        }

        [Fact]
        public void TheArmyCreatorsOnlineBattleHostsABattleGameOfItsOwnLobbyInsteadOfJoiningTheAdventuresListedGame()
        {
            Host host = ArmyCreatorTests.ArmyCreator("_onlineButton");
            host.Execute("click _factionSelectorContext/_buttonParent/_buttonPrefab(Clone)/_button");
            host.Execute("frames 3");
            host.Execute("click _buttonPrefab(Clone)/_button#5");
            host.Execute("click _buttonPrefab(Clone)/_button#1");
            // Twenty frames after Next the creator's battle game is hosted, so remote-join finds
            // it.
            host.Execute("click ArmyCreatorInstaller/NextButton/_button");
            host.Execute("frames 20");

            // The listed adventure game has no host here to join; the battle game this player hosts has.
            Assert.Contains("joined", host.Execute("remote-join Bob"));
            string battle = host.DumpAfter("remote-army Ela 1 1 7", "frames 200");
            Assert.Contains("_text \"7 1:1:None x7\"", battle);
        }

        [Fact]
        public void TheBattlegroundsJoinAFriendsBattleByItsCodeAndTheBattleOfBothArmiesBeginsWhileAnUnknownCodeFailsToJoin()
        {
            Host host = new Host();
            host.Execute("click MoreButton");
            host.Execute("click BattlegroundsButton");
            host.Execute("frames 3");
            host.Execute("type BattleOnlyQuickPlayMenu/_joinCodeInputField NOGAME00");
            // A code that no game has fails with FailedToJoinGame in the output.
            Assert.Contains("The online battle failed: FailedToJoinGame", PlayerLines.Run(host, "click BattleOnlyQuickPlayMenu/_joinFriendButton", "frames 5"));

            // The code is read from remote-host-battle's reply. Groups[1] is empty when no "code"
            // word follows, and the join below would then fail its asserts.
            string code = System.Text.RegularExpressions.Regex.Match(host.Execute("remote-host-battle Ela 1 1 7"), @"code (\w+)").Groups[1].Value;
            host.Execute("type BattleOnlyQuickPlayMenu/_joinCodeInputField " + code);
            string battle = host.DumpAfter("click BattleOnlyQuickPlayMenu/_joinFriendButton", "frames 200");
            // Both armies are in the joined battle: the friend's seven and the player's ten.
            Assert.Contains("_text \"7 1:1:None x7\"", battle);
            Assert.Contains("_text \"10 1:0:None x10\"", battle);
        }
    }
}
