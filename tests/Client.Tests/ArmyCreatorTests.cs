/*
 * End-to-end checks of the battlegrounds army creator and of the battles it leads to. Each test
 * drives a fresh Host with text commands: clicks, typing, drags, "frames N" waits and moves by a
 * remote player. It then asserts on substrings or regexes of the text that Dump, DumpAfter and
 * Execute return. The expected strings keep exact spaces and newlines, so they also fix how deep a
 * node sits under its parent. ArmyCreator and HotseatBattle are shared walks from the main menu,
 * and BattleTests calls them too. HotseatBattle starts from ArmyCreator, so a change to a menu's
 * button path or frame wait there reaches every caller.
 */
using System.Linq;
using EnginePlayer;
using Xunit;
using Zenject;

namespace Client.Tests
{
    /// <summary>
    /// Putting the class in the "Player" xUnit collection, shared with BattleCheatsTests and
    /// BattleTests, makes xUnit run these classes one after another instead of in parallel.
    /// </summary>
    [Collection("Player")]
    public class ArmyCreatorTests
    {
        [Fact]
        public void TheSaveButtonOpensTheSaveArmyPopupWithTheArmysNameWhichSavesUnderItAndAsksBeforeReplacingASavedArmy()
        {
            // This test starts in the named scene itself, while the other tests reach the
            // battlegrounds from the parameterless Host by clicking MoreButton and
            // BattlegroundsButton.
            Host host = new Host("BattleOnlyQuickPlayScene");
            // Before the click no name field exists, so the later asserts on _nameField show the
            // popup opening and closing.
            Assert.DoesNotContain("_nameField", host.Dump());

            string dump = host.DumpAfter("click _armyContainer/_saveButton");
            // The name field comes filled with the selected army's name, Vanguard, and the
            // four-space indent puts it directly under the popup's container.
            Assert.Contains("    _nameField\n      _inputField [input \"Vanguard\"]", dump);
            Assert.Contains("    _saveButton\n      _button [button]\n", dump);
            // The name typed into the field already shows as the army's name before the popup's
            // save is pressed.
            Assert.Contains("_armyNameText \"Guard\"", host.DumpAfter("type _container/_nameField Guard"));
            host.Execute("click _container/_saveButton");
            Assert.DoesNotContain("_nameField", host.Dump());

            // The popup is opened a second time, now with a saved army already present, so that
            // "save and play" meets the confirm step.
            host.Execute("click _armyContainer/_saveButton");
            host.Execute("click _container/_saveAndPlayButton");
            // The confirm popup appears instead of the save: its title key is Common/AreYouSure.
            Assert.Contains("_title \"Common/AreYouSure\"", host.Dump());
            // Answering No must leave the save popup open, with its name field and its
            // save-and-play button still listed.
            host.Execute("click _noButton");
            dump = host.Dump();
            Assert.Contains("_nameField", dump);
            Assert.Contains("    _saveAndPlayButton\n      _button [button]\n", dump);
            host.Execute("click _container/_saveAndPlayButton");
            // Answering Yes goes through, and the popup closes.
            host.Execute("click _yesButton");
            Assert.DoesNotContain("_nameField", host.Dump());
        }

        [Fact]
        public void AnArmySavedInTheBattlegroundsIsListedWithTheOthersAndPickedAndSavedToPlayItHostsItsBattle()
        {
            Host host = new Host();
            // DumpAfter runs its commands in the order given and returns the dump taken after the
            // last of them. Here: open the battlegrounds, wait three frames, then save the current
            // army as Guard.
            string dump = host.DumpAfter("click MoreButton", "click BattlegroundsButton", "frames 3", "click _armyContainer/_saveButton", "type _container/_nameField Guard", "click _container/_saveButton");
            Assert.Contains("  _selectedArmy\n    _armyNameText \"Guard\"\n", dump);
            // The indent fixes Vanguard as the first entry directly under _armyList. Guard only
            // has to appear somewhere at the entry depth.
            Assert.Contains("  _armyList\n    CleanButton(Clone)Vanguard\n", dump);
            Assert.Contains("    CleanButton(Clone)Guard\n", dump);
            // Clicking a listed army's button makes it the selected army again.
            Assert.Contains("  _selectedArmy\n    _armyNameText \"Vanguard\"\n", host.DumpAfter("click CleanButton(Clone)Vanguard/_button"));

            // An archer joins the picked army, which is saved as Rear and plays with it.
            host.Execute("drag _armyCreatorTroopDraft/_troopEntries1/_button _armyContainer/_troopEntries6/_button");
            host.Execute("click _armyContainer/_saveButton");
            host.Execute("type _container/_nameField Rear");
            // After save and play, the hosting popup's code field holds a non-empty code made of
            // word characters, checked 20 frames later.
            Assert.Matches(@"_gameCodeInputField\n +_inputField \[input ""\w+""\]", host.DumpAfter("click _container/_saveAndPlayButton", "frames 20"));
            host.Execute("remote-join Bob");
            // The battle is expected to list a label for each troop: the Vanguard's ten, the
            // archer of one added by the drag, and the seven the remote player sends as the last
            // number of remote-army.
            dump = host.DumpAfter("remote-army Rowan 1 1 7", "frames 200");
            Assert.Contains("_text \"10 1:0:None x10\"", dump);
            Assert.Contains("_text \"1 1:1:None x1\"", dump);
            Assert.Contains("_text \"7 1:1:None x7\"", dump);
        }

        // A troop of the draft dragged onto an empty slot of the army editor is placed there once the button is let go.
        [Fact]
        public void ATroopDraggedFromTheDraftOntoAnEmptySlotJoinsTheArmy()
        {
            Host host = new Host();
            string dump = host.DumpAfter("click MoreButton", "click BattlegroundsButton", "frames 3", "click CleanButton(Clone)Vanguard/_button",
                "drag _armyCreatorTroopDraft/_troopEntries1/_button _armyContainer/_troopEntries6/_button", "frames 2");
            // (.*\n){5} skips exactly five lines of the slot's dump. The archer's name key and a
            // size of 1 must therefore sit at that fixed place under _troopEntries6.
            Assert.Matches("_troopEntries6\n(.*\n){5} *_nameText \"Arleon/Archer/Name\"\n *_sizeText \"1\"", dump);
        }

        // From the main menu to the battlegrounds' army creator, opened by the given button of its menu.
        internal static Host ArmyCreator(string mode)
        {
            Host host = new Host();
            host.Execute("click MoreButton");
            host.Execute("click BattlegroundsButton");
            host.Execute("frames 3");
            // mode is the name of a button under BattleOnlyQuickPlayMenu; the callers pass
            // _hotseatButton, _onlineButton or _versusAIButton.
            host.Execute("click BattleOnlyQuickPlayMenu/" + mode);
            host.Execute("frames 3");
            // The walk fails right here, with a clear message, if the mode button did not open the
            // creator, instead of failing later in the caller's clicks.
            Assert.Contains("ArmyCreatorInstaller", host.Dump());
            return host;
        }

        // From the main menu through the battlegrounds' army creator to a hotseat battle (or one against the computer) on the level
        // picked (if one is): each side the player sets up picks the faction, a commander in a hotseat battle (the army selector's
        // fifth and sixth buttons; against the computer it stays the default, random one) and one kind of troop twice.
        internal static Host HotseatBattle(string level = null, string mode = "_hotseatButton")
        {
            Host host = ArmyCreator(mode);
            if (level != null)
            {
                // level is the text of a dropdown item, such as "Item 2: Battle/Siege", which is
                // clicked by that name once the dropdown is open.
                host.Execute("click LevelDropdown/_dropdown");
                host.Execute("click " + level);
            }
            // Each pair holds the commander click and the troop click for one side. The first side
            // takes commander #5 and troop #1, the second takes commander #6 and troop #2.
            var sides = new[] { ("click _buttonPrefab(Clone)/_button#5", "click _buttonPrefab(Clone)/_button#1"), ("click _buttonPrefab(Clone)/_button#6", "click _buttonPrefab(Clone)/_button#2") };
            // Against the computer only one side is set up. "frames 0" stands in the commander's
            // place, so that the loop body stays the same while no commander is clicked, and the
            // first side's troop is used.
            foreach ((string commander, string troop) in mode == "_hotseatButton" ? sides : new[] { ("frames 0", sides[0].Item2) })
            {
                host.Execute("click _factionSelectorContext/_buttonParent/_buttonPrefab(Clone)/_button");
                host.Execute("frames 3");
                host.Execute(commander);
                host.Execute(troop);
                host.Execute(troop);
                // Next ends the current side's setup. After the last side, the callers wait 160
                // frames and find a battle.
                host.Execute("click ArmyCreatorInstaller/NextButton/_button");
                host.Execute("frames 3");
            }
            return host;
        }

        [Fact]
        public void AnArmySavedInTheArmyCreatorIsLoadedWhenItsFactionIsPickedAgain()
        {
            Host host = ArmyCreator("_hotseatButton");
            const string Faction = "click _factionSelectorContext/_buttonParent/_buttonPrefab(Clone)/_button";
            host.Execute(Faction);
            host.Execute("frames 3");
            host.Execute("click _buttonPrefab(Clone)/_button#5");
            host.Execute("click _buttonPrefab(Clone)/_button#1");
            host.Execute("click _buttonPrefab(Clone)/_button#1");
            // The typed 5 goes to the army's first slot, while the second click of troop #1 left
            // another slot of one unit.
            host.Execute("type _sizeInputField 5");
            host.Execute("click ArmyCreatorInstaller/SaveButton/_button");
            // Reset must give back the full treasury of 25,000 and clear the typed size, so the
            // later reload cannot come from the screen's own state.
            string dump = host.DumpAfter("click ArmyCreatorInstaller/ResetButton/_button");
            Assert.Contains("_treasuryText \"<color=#ffffff>25,000</color>\"", dump);
            Assert.DoesNotContain("_inputField [input \"5\"]", dump);

            dump = host.DumpAfter("click ArmyCreatorInstaller/BackButton/_button", "frames 3", Faction, "frames 3");
            // Picking the faction again loads the saved army. 25,000 minus 50 for five units and
            // minus 10 for one unit leaves 24,940, at 10 a unit.
            Assert.Contains("_treasuryText \"<color=#ffffff>24,940</color>\"", dump);
            Assert.Contains("_textComponent \"5\"\n        _text\n      _costText \"50\"\n", dump);
            Assert.Contains("_textComponent \"1\"\n        _text\n      _costText \"10\"\n", dump);
        }

        // The slot shows a size of a thousand or more with its thousands separator, and reads it back so.
        [Fact]
        public void ASizeOfAThousandTypedInASlotStaysInTheArmy()
        {
            Host host = ArmyCreator("_hotseatButton");
            host.Execute("click _factionSelectorContext/_buttonParent/_buttonPrefab(Clone)/_button");
            host.Execute("frames 3");
            host.Execute("click _buttonPrefab(Clone)/_button#1");
            // At 10 a unit, 1,000 units cost 10,000, which leaves 25,000 − 10,000 = 15,000 in the
            // treasury. Both numbers are shown with a thousands separator.
            string dump = host.DumpAfter("type _sizeInputField 1000");
            Assert.Contains("_textComponent \"1,000\"\n        _text\n      _costText \"10,000\"\n", dump);
            Assert.Contains("_treasuryText \"<color=#ffffff>15,000</color>\"", dump);
        }

        // The hotseat army creator's banner shows the side's label, which leaves the player's name as it was: the online army creator's banner shows it.
        [Fact]
        public void TheHotseatBannersSideLabelLeavesThePlayersNameAsItWas()
        {
            Host host = ArmyCreator("_hotseatButton");
            Assert.Contains("_inputField [input \"Common/Attacker\"]", host.Section("BannerInstaller"));

            // The online creator is reached by loading MainMenu again in the same Host and walking
            // the same menus with _onlineButton.
            PlayerLines.Run(host, "load MainMenu", "frames 3", "click MoreButton", "click BattlegroundsButton", "frames 3", "click BattleOnlyQuickPlayMenu/_onlineButton", "frames 3");
            string banner = host.Section("BannerInstaller");
            Assert.DoesNotContain("Common/Attacker", banner);
            // The expected name is the environment's user name, or "Player" when that is null or
            // empty.
            Assert.Contains("_inputField [input \"" + (string.IsNullOrEmpty(System.Environment.UserName) ? "Player" : System.Environment.UserName) + "\"]", banner);
        }

        [Fact]
        public void RandomizeBuysAnArmyOfThePickedFactionThatTheTreasuryPaysFor()
        {
            Host host = ArmyCreator("_hotseatButton");
            string dump = host.DumpAfter("click _factionSelectorContext/_buttonParent/_buttonPrefab(Clone)/_button", "frames 3", "click ArmyCreatorInstaller/RandomizeButton/_button");
            // Randomize spends the treasury down to 0. Its expected slot holds 625 units for
            // 18,750, which is 30 a unit.
            Assert.Contains("_treasuryText \"<color=#ffffff>0</color>\"", dump);
            Assert.Contains("_textComponent \"625\"\n        _text\n      _costText \"18,750\"\n", dump);
        }

        [Fact]
        public void TheBattlegroundsHostADevelopersArmyForAFriendShowingTheGamesCodeUntilTheFriendJoinsAndTheBattleOfBothArmiesBegins()
        {
            Host host = new Host();
            string menu = host.DumpAfter("click MoreButton", "click BattlegroundsButton", "frames 3");
            // Before anything is picked, the battlegrounds show Vanguard selected with the
            // commander Wielders/Ela, and no host popup.
            Assert.Contains("  _selectedArmy\n    _armyNameText \"Vanguard\"\n    _commanderNameText \"Wielders/Ela\"\n", menu);
            Assert.DoesNotContain("_hostFriendPopup", menu);

            // Hosted and cancelled: the game is given up, and no one can join it.
            Assert.Matches(@"_gameCodeInputField\n +_inputField \[input ""\w+""\]", host.DumpAfter("click BattleOnlyQuickPlayMenu/_hostFriendButton", "frames 20"));
            Assert.DoesNotContain("_hostFriendPopup", host.DumpAfter("click _hostFriendPopup/_cancelButton/_button"));
            // Execute returns the command's own reply text. After a cancel the exact reply is "No
            // hosted game to join.".
            Assert.Equal("No hosted game to join.", host.Execute("remote-join Bob"));

            // Hosted again: the friend joins, brings its army, and the battle of the vanguard against it begins.
            host.Execute("click BattleOnlyQuickPlayMenu/_hostFriendButton");
            host.Execute("frames 20");
            Assert.Contains("joined", host.Execute("remote-join Bob"));
            // The host popup closes as soon as the friend joins, before any army is sent.
            Assert.DoesNotContain("_hostFriendPopup", host.Dump());
            string battle = host.DumpAfter("remote-army Ela 1 1 7", "frames 200");
            Assert.Contains("_text \"10 1:0:None x10\"", battle);
            Assert.Contains("_text \"7 1:1:None x7\"", battle);
        }

        [Fact]
        public void AHotseatBattleFromTheBattlegroundsFieldsTheArmiesPickedForBothSidesAndEndsWithBothCommandersCards()
        {
            Host host = HotseatBattle();
            // The 160 frames cover the battle's start popup, as in BattleTests, before the troop
            // labels are read.
            host.Execute("frames 160");
            string dump = host.Dump();
            Assert.Contains("_text \"1 1:0:None x1\"", dump);
            Assert.Contains("_text \"1 1:1:None x1\"", dump);

            // Killing the defender's troops ends the battle. The 500 frames let the result screen
            // with both commanders' cards come up.
            host.Execute("battle-kill-defender-troops");
            host.Execute("frames 500");
            dump = host.Dump();
            Assert.Contains("_wielderNameText \"Wielders/Ela\"", dump);
            Assert.Contains("_wielderNameText \"Wielders/Rowan\"", dump);
            Assert.Contains("_battleOnlyQuickplayButton", dump);

            // Its main menu button, clicked again before the screen has gone dark, leaves for the main menu once.
            Assert.DoesNotContain("Transition already in progress", PlayerLines.Run(host, "click _battleOnlyMainMenuButton", "click _battleOnlyMainMenuButton", "frames 300"));
            // The newlines on both sides require MainMenuInstaller as a whole line of the dump.
            Assert.Contains("\nMainMenuInstaller\n", host.Dump());
        }

        [Fact]
        public void AgainstTheComputerItsArmyIsBoughtWithTheSameTreasuryAndItsTroopStrikesOnItsTurn()
        {
            Host host = HotseatBattle(mode: "_versusAIButton");
            host.Execute("frames 160");
            // The computer's troop of 625 is the same count Randomize buys for this faction, which
            // ties its army to the same treasury.
            Assert.Contains("_text \"625 1:0:None x625\"", host.Dump());

            // The player's two troops end their turns; the computer's two walk up, and strike in the next round.
            void EndTurns()
            {
                host.Execute("click BattleEndTurnHUD/_endTurnButton");
                host.Execute("frames 5");
                host.Execute("click BattleEndTurnHUD/_endTurnButton");
                host.Execute("frames 5");
            }
            EndTurns();
            // Right after both of the player's troops end their turns the button is disabled, as
            // the computer is moving. After 200 frames it is enabled again for the next round.
            Assert.Contains("  _endTurnButton\n    _button [button, disabled]\n", host.Dump());
            host.Execute("frames 200");
            Assert.Contains("  _endTurnButton\n    _button [button]\n", host.Dump());
            EndTurns();
            // Only in the second round does the computer's troop, having walked up, strike, as
            // seen in the game log.
            Assert.Contains("[Game log] BattleLog/TroopAttack/Basic(", PlayerLines.Run(host, "frames 200"));
        }
    }
}
