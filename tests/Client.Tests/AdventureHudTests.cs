using System.Linq;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureHudTests
    {
        // The first commander, selected, meets the second by a right click on it (twice: the path, then the move).
        private static Host Trade()
        {
            return Starts.Adventure("tile 5 5", "tile 6 5 right", "tile 6 5 right", "frames 200");
        }

        // The gamepad browses the wielder list from the selected first commander, whose portrait it lands on, and presses the hotkey.
        private static Host WielderListHotkey(string hotkey)
        {
            return Starts.Adventure("click WielderButton_Commander00", "gamepad connect", "key Dpad Right", "key " + hotkey, "frames 30");
        }

        // A hotseat game of two human teams on the first map, built in the lobby from the main menu (after the given lobby lines).
        private static Host Hotseat(params string[] lobby)
        {
            const string TakeTeam = "click ContentParent/PlayerEntryPrefab(Clone)/_takeTeamButton/_button";
            Host host = new Host();
            PlayerLines.Run(host, "frames 2", "click MainMenuInstaller/HotseatButton/_button", "frames 30", "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5",
                "click LevelContainer/EntryPrefab(Clone)/_button/_button", TakeTeam, TakeTeam);
            PlayerLines.Run(host, lobby);
            PlayerLines.Run(host, "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 60");
            return host;
        }

        // The HUD's toggle key hides and shows its parts; a part hidden on purpose stays hidden when the HUD shows again.
        [Fact]
        public void TheHudToggleHidesAndShowsItsPartsButNotOneHiddenOnPurpose()
        {
            Host host = Starts.Adventure();
            string[] parts = { "CommanderHUDInstaller", "MinimapHUDInstaller", "EndTurnHUDInstaller", "TeamQueueHUDBehaviour", "ObjectivesHUDInstaller", "TownListHUDInstaller", "KingdomInformationHUDInstaller", "OptionsButtonInstaller" };
            string dump = host.Execute("dump");
            Assert.All(parts, part => Assert.Matches("\\n *" + part + "\\n", dump));

            host.Execute("key Ctrl+H");
            host.Execute("frames 30");
            dump = host.Execute("dump");
            Assert.All(parts, part => Assert.Contains(part + " [hidden]\n", dump));

            host.Execute("adv-hide-hud TownList");
            host.Execute("key Ctrl+H");
            host.Execute("frames 30");
            dump = host.Execute("dump");
            Assert.Matches("\\n *ObjectivesHUDInstaller\\n", dump);
            Assert.Contains("TownListHUDInstaller [hidden]\n", dump);
        }

        [Fact]
        public void WielderListShowsTheLocalCommandersAndClickingOneSelectsIt()
        {
            Host host = Starts.Adventure();
            string dump = host.Execute("dump");
            Assert.Contains("WielderButton_Commander00", dump);
            Assert.Contains("WielderButton_Commander01", dump);
            Assert.DoesNotContain("WielderButton_Commander10", dump);
            Assert.Contains("WielderAmount(2, 4)", dump);

            dump = host.DumpAfter("click WielderButton_Commander01");
            Assert.Contains("NameText \"Commanders/Commander01/Name\"", dump);
            Assert.DoesNotContain("WielderButton_Commander01", dump);
            Assert.Contains("WielderButton_Commander00", dump);
        }

        // A killed commander's revive counter in the wielder list: too soon until its team ends a turn, then a round less to wait for a
        // free revival at each turn ended. The town's hire menu revives it for a hire's 1000 gold: it stands at the town and is listed alive.
        [Fact]
        public void AKilledCommandersReviveCounterCountsDownAndTheTownRevivesItForItsPrice()
        {
            const string Counter = "hover _listParent/_entryPrefab(Clone)/_reviveCounterButton";
            const string EndTurn = "click EndTurnHUDInstaller/EndTurnButton";
            string[] revive = { "click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button", "frames 30", "click PurchaseWielderAction", "frames 30",
                "click PurchaseWielderMenuPrefab(Clone)/_topCanvasGroup/_entryContainer/_entryPrefab(Clone)#1", "click PurchaseWielderMenuPrefab(Clone)/_topCanvasGroup/_wielderDetails/_purchaseButton", "frames 30" };
            Host host = Starts.Adventure("tile 5 5", "adv-kill-commander", "tile 6 5", Counter, "frames 40");
            Assert.Contains("TooSoonToRevive({ RoundsUntilFree = 5 })", host.Dump());
            Assert.Contains("ReviveForACost({ RoundsUntilFree = 3 })", host.DumpAfter(EndTurn, "frames 300", EndTurn, "frames 300", Counter, "frames 40"));

            Assert.Matches("_costText \"1000 Resources/Gold\"\\n *_purchaseButton\\n *_button \\[button, disabled\\]", host.DumpAfter(new[] { "adv-empty-resources", "adv-add-gold 999" }.Concat(revive).ToArray()));
            string dump = host.DumpAfter(new[] { "key Escape", "frames 10", "adv-add-gold 1" }.Concat(revive).ToArray());
            Assert.Matches("WielderButton_Commander00\\n *_button \\[button\\]", dump);
            Assert.Matches("Commander \\d+ \\[at \\(3.00, 0.00, 3.00\\)\\] \\[team colour 0\\]", dump);
        }

        [Fact]
        public void KingdomHudPlayerButtonOpensThePlayerMenuWithBothTeams()
        {
            Host host = Starts.Adventure();
            Assert.DoesNotContain("adventurePlayerMenu", host.Execute("dump"));
            string dump = host.DumpAfter("click KingdomInformationHUDInstaller/PlayerButton/_button", "frames 30");
            Assert.Contains("adventurePlayerMenu", dump);
            Assert.Contains("_nameText \"Team 1\"", dump);
            Assert.Contains("_nameText \"Team 2\"", dump);
        }

        // A click outside the player menu, on its blocker, closes it: the blocker closes it as the pointer is pressed.
        [Fact]
        public void AClickOnThePlayerMenusBlockerClosesIt()
        {
            Host host = Starts.Adventure("click KingdomInformationHUDInstaller/PlayerButton/_button", "frames 30");
            Assert.Contains("adventurePlayerMenu", host.Execute("dump"));
            Assert.DoesNotContain("adventurePlayerMenu", host.DumpAfter("click adventurePlayerMenu/_uiBlocker", "frames 30"));
        }
    

        // A commander that walks its last move is told so in the notification HUD.
        [Fact]
        public void ACommanderOutOfMovesShowsInTheNotificationHud()
        {
            Host host = Starts.Adventure("click WielderButton_Commander00");
            Assert.DoesNotContain("\"Common/OutOfMovesNotification\"", host.Execute("dump"));
            Assert.Contains("InformationText \"Common/OutOfMovesNotification\"", host.DumpAfter("tile 28 5", "tile 28 5", "frames 300"));
        }

        [Fact]
        public void ObjectivesHudListsTheLocalTeamsObjectives()
        {
            string dump = Starts.Adventure().Execute("dump");
            Assert.Contains("ObjectiveText \"Objectives/Team 1/Win\"", dump);
            Assert.DoesNotContain("Objectives/Team 2/Win", dump);
        }

        // Each team of a game built from the lobby flies the colour of its row: its own by default, or the one picked.
        [Fact]
        public void TheTeamsOfAGameBuiltFromTheLobbyTakeTheColoursOfTheirRows()
        {
            string dump = Hotseat("click ContentParent/PlayerEntryPrefab(Clone)/_colorButton/_button#2", "click IconDropdown/_itemContainer/Color3").Execute("dump");
            Assert.Matches("Commander \\d+ \\[at \\(5.00, 0.00, 5.00\\)\\] \\[team colour 0\\]", dump);
            Assert.Matches("Commander \\d+ \\[at \\(5.00, 0.00, 15.00\\)\\] \\[team colour 3\\]", dump);
        }

        // A hotseat game from the main menu: the first team razes its town; on the second team's turn its objective shows, its town
        // (not razed) is listed, and its commander's notice shows.
        [Fact]
        public void InAHotseatGameTheHudFollowsTheTeamOnTurn()
        {
            const string Town = "click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button";
            string dump = Hotseat().DumpAfter(Town, "frames 30", "click ToggleRazeOccupyAction", "frames 30", "click RazeToggle", "frames 30", "click EndTurnHUDInstaller/EndTurnButton", "frames 60",
                "tile 5 15", "tile 28 15", "tile 28 15", "frames 300", Town, "frames 30");
            Assert.Contains("ObjectiveText \"Objectives/Team 2/Win\"", dump);
            Assert.Contains("InformationText \"Common/OutOfMovesNotification\"", dump);
            Assert.Contains("_siegeStateDescription\n", dump);
        }

        // The first team's commander, selected as its turn ends, stays out of the second team's wielder list, which holds its other commander.
        [Fact]
        public void InAHotseatGameTheNextTeamsWielderListHoldsOnlyItsOwnCommanders()
        {
            string dump = Hotseat().DumpAfter("tile 5 5", "frames 5", "click EndTurnHUDInstaller/EndTurnButton", "frames 60", "tile 5 15", "frames 5");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(dump, "WielderButton_Commander"));
        }

        // The enemy town (3 13), occupied by the first commander, joins the town list.
        [Fact]
        public void TheTownListAddsATownOccupied()
        {
            const string Second = "TownListHUDInstaller/_entryParent/_entryPrefab(Clone)#2";
            Host host = Starts.Adventure("tile 5 5", "tile 3 13", "tile 3 13", "frames 30");
            Assert.Null(host.Find(Second));
            PlayerLines.Run(host, "click OccupyToggle", "frames 30");
            Assert.NotNull(host.Find(Second));
        }

        // A building raised on the town's build site (3 5) pops a hammer over the town's entry in the town list, gone once it has faded.
        [Fact]
        public void ABuildingCompletedPopsAHammerOverItsTownsEntry()
        {
            const string Hammer = "TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/HammerIcon(Clone)";
            Host host = Starts.Adventure("tile 5 5", "tile 3 5", "tile 3 5", "frames 60");
            PlayerLines.Run(host, "click BuildMenuPrefab(Clone)/_container/_buildingButtonPrefab(Clone)/_button", "click BuildMenuPrefab(Clone)/_buildButton", "frames 5");
            Assert.NotNull(host.Find(Hammer));
            host.Execute("frames 60");
            Assert.Null(host.Find(Hammer));
        }

        // The first commander keeps its path to (8, 5) when the second is selected: its destination button in the list walks it there.
        [Fact]
        public void TheDestinationButtonMovesADeselectedCommanderAlongItsPath()
        {
            Host host = Starts.Adventure("click WielderButton_Commander00", "tile 8 5", "click WielderButton_Commander01", "frames 5");
            Assert.Contains("Commander 4 [at (8.00, 0.00, 5.00)]", host.DumpAfter("click _listParent/_entryPrefab(Clone)/_destinationButton/_button", "frames 200"));
        }

        // The end-turn key (Enter, then Shift) ends the turn twice, and the end-turn label offers the new turn's end again, not "Wait".
        [Fact]
        public void TheEndTurnKeyEndsTheTurn()
        {
            string dump = Starts.Adventure("key Enter", "frames 60", "key Shift", "frames 60").Execute("dump");
            Assert.Contains("_roundTexts0 \"Adventure/TeamQueueHUD/RoundLabel(<color=#FFFFFF>3</color>)\"", dump);
            Assert.Contains("GamepadEndTurnLabel \"<color=#FFFFFF>Adventure/EndTurn/SetAsReady[Shift | Enter]</color>\"", dump);
        }

        // The End Turn notice of commanders with moves left shows where the selected commander stands on the screen, the second a tile further right.
        [Fact]
        public void ACommanderNotificationShowsAtTheCommander()
        {
            string dump = Starts.Adventure("click WielderButton_Commander00").DumpAfter("click EndTurnHUDInstaller/EndTurnButton", "frames 2");
            Assert.Contains("_simplePanelPrefab(Clone) [at (482.48, 362.05, 21.55)]\n        _text \"Adventure/EndTurn/UnitsWithMovesLeft\"", dump);
            Assert.Contains("_simplePanelPrefab(Clone) [at (525.89, 362.05, 21.55)]", Starts.Adventure("click WielderButton_Commander01").DumpAfter("click EndTurnHUDInstaller/EndTurnButton", "frames 2"));
        }

        [Fact]
        public void PauseButtonOpensThePauseMenu()
        {
            Host host = Starts.Adventure();
            Assert.DoesNotContain("\"Pause/Title\"", host.Execute("dump"));
            Assert.Contains("TitleText \"Pause/Title\"", host.DumpAfter("click OptionsButtonInstaller/_button", "frames 30"));
        }

        [Fact]
        public void TheCommanderHudFollowsTheSelectedCommandersExperienceAndEssence()
        {
            Host host = Starts.Adventure("click WielderButton_Commander00");
            string dump = host.Execute("dump");
            Assert.Contains("NameText \"Commanders/Commander00/Name\"", dump);
            Assert.Contains("ExperienceText \"0 / 1000\"", dump);

            host.Execute("adv-get-experience 700");
            Assert.Contains("ExperienceText \"700 / 1000\"", host.Execute("dump"));

            // A new day brings the troops' essence: the text rises and bursts.
            dump = host.DumpAfter("click EndTurnHUDInstaller/EndTurnButton", "frames 60");
            Assert.Matches("EssenceParent\\n *EssenceTextPrefab\\(Clone\\) \"1\"", dump);
            Assert.Contains("EssenceVFXPrefab(Clone)", dump);
        }

        [Fact]
        public void HoveringTheCommanderHudsExperienceAndEssenceShowsTheirDetails()
        {
            Host host = Starts.Adventure("click WielderButton_Commander00", "hover ExperienceText", "frames 40");
            Assert.Contains("Commanders/Tooltip/Description/ExperienceBar", host.Section("WidgetTooltip"));
            Assert.Contains("Commanders/Tooltip/EssenceSources/Adventure(Units/Types/Order)", host.DumpAfter("hover EssenceTextPrefab(Clone)", "frames 40"));
        }

        [Fact]
        public void TheBugReportButtonOpensTheBugReporter()
        {
            Host host = Starts.Adventure();
            Assert.DoesNotContain("BugReporter/BugOrFeedback/Header", host.Execute("dump"));
            Assert.Equal("", host.Execute("click KingdomInformationHUDInstaller/BugReportButton/_button"));
            Assert.Contains("_headerText \"BugReporter/BugOrFeedback/Header\"", host.Execute("dump"));
        }

        [Fact]
        public void ThePactButtonKeepsAndEndsAPactWithTheOtherTeam()
        {
            Host host = Starts.Adventure("click KingdomInformationHUDInstaller/PlayerButton/_button", "frames 30");
            Assert.Contains("\"Adventure/NonAggressionPact/HostileStatus\"", host.Execute("dump"));

            host.Execute("click _nonAggressionPactButton/_button/_button");
            Assert.Contains("\"Adventure/NonAggressionPact/FriendlyStatus\"", host.Execute("dump"));
            host.Execute("click _nonAggressionPactButton/_button/_button");
            Assert.Contains("\"Adventure/NonAggressionPact/HostileStatus\"", host.Execute("dump"));
        }

        [Fact]
        public void ClickingTheCommanderPortraitCentresTheCameraOnTheCommander()
        {
            Host host = Starts.Adventure();
            Assert.Equal("The camera is located at 16 x 10", host.Execute("adv-move-camera-to"));
            host.Execute("click WielderButton_Commander01");
            host.Execute("click _commanderHUDPortrait");
            host.Execute("frames 60");
            Assert.Equal("The camera is located at 6 x 5", host.Execute("adv-move-camera-to"));
        }
    
        // The first team plays Arleon, whose research building is its library.
        [Fact]
        public void ResearchButtonOpensTheResearchMenuWithTheFactionsResearchBuilding()
        {
            Host host = Starts.Adventure();
            Assert.Matches("ResearchButton\\n *_button \\[button\\]\\n", host.Execute("dump"));
            string dump = host.DumpAfter("click KingdomInformationHUDInstaller/ResearchButton/_button", "frames 30");
            Assert.Contains("_name \"<color=#C1AC82>MapEntities/Library/Name</color>\"", dump);
            Assert.Contains("_name \"Research/Category/Magic\"", dump);
        }

        // A closed menu's parts are hidden with it: the pause menu's Resume button is there to click only while the menu is open,
        // and the research menu's categories leave as it closes.
        [Fact]
        public void AClosedMenusPartsAreNotThereToClick()
        {
            Host host = Starts.Adventure();
            Assert.Equal("Nothing to click at 'ResumeButton'.", host.Execute("click ResumeButton"));
            PlayerLines.Run(host, "key Escape", "frames 2");
            Assert.Equal("", host.Execute("click ResumeButton"));
            Assert.DoesNotContain("Research/Category", host.DumpAfter("click KingdomInformationHUDInstaller/ResearchButton/_button", "frames 30", "key Escape", "frames 30"));
        }

        private const string ResearchBought = "menuStackPrefab\\(Clone\\)\\n(.*\\n){10} *_maxedOutVisuals";
        private static readonly string[] BuyResearch = { "click KingdomInformationHUDInstaller/ResearchButton/_button", "frames 30", "click menuStackPrefab(Clone)/_button", "frames 10" };

        // The library's research costs 500 gold: 499 buy nothing, 500 buy it and are spent (the resource popup to a partner shows none left).
        [Fact]
        public void ResearchIsBoughtOnlyWhenTheTeamCanPayItsCost()
        {
            Assert.DoesNotMatch(ResearchBought, Starts.Adventure("adv-empty-resources", "adv-add-gold 499").DumpAfter(BuyResearch));
            Host host = Starts.Adventure("remote-join Bob", "adv-empty-resources", "adv-add-gold 500");
            Assert.Matches(ResearchBought, host.DumpAfter(BuyResearch));
            Assert.Contains("\"<sprite name=\"Gold\"> 500 / 0\"", host.DumpAfter("key Escape", "frames 10", "click KingdomInformationHUDInstaller/PlayerButton/_button", "frames 30", "click _resourceButton"));
        }

        // The town earns 500 gold a day and the claimed mill 5 wood: the overview shows them, and the next day an emptied treasury holds the 500 gold that the research costs.
        [Fact]
        public void TheTeamsIncomeShowsInTheOverviewAndTheNextDayPaysIt()
        {
            string dump = Starts.Adventure("adv-claim-everything").DumpAfter("click KingdomInformationHUDInstaller/OwnedEntitiesButton/_button", "frames 30");
            Assert.Matches("_categoryText \"MapEntities/Town/Name\"\n(.*\n) *_goldIncomeText \"\\+500\"", dump);
            Assert.Matches("_categoryText \"Adventure/KingdomEntityOverview/Category/Claimed\"\n(.*\n){3} *_woodIncomeText \"\\+5\"", dump);
            Assert.Matches(ResearchBought, Starts.Adventure("adv-empty-resources", "click EndTurnHUDInstaller/EndTurnButton", "frames 60").DumpAfter(BuyResearch));
        }

        // A hotseat game of two partner teams: the first team's resource popup sends 500 of its 1500 gold per click to the second, until
        // it has none left; on its turn the second team holds 3000; the popup has closed with the player menu.
        [Fact]
        public void TheResourcePopupSendsResourcesToThePartner()
        {
            const string Gold = "click _sendResourcePopup/Gold/_button";
            string[] popup = { "click KingdomInformationHUDInstaller/PlayerButton/_button", "frames 30", "click _resourceButton" };
            Host host = Hotseat("click ContentParent/PlayerEntryPrefab(Clone)/_partnershipButton/_button#2", "click IconDropdown/_itemContainer/Partnership0");
            string dump = host.DumpAfter(popup.Concat(new[] { Gold, Gold, Gold }).ToArray());
            Assert.Matches("Gold\\n *_button \\[button, disabled\\]\\n *_text \"<sprite name=\"Gold\"> 500 / 0\"", dump);
            Assert.DoesNotContain("_sendResourcePopup", host.DumpAfter("key Escape", "frames 10", "click EndTurnHUDInstaller/EndTurnButton", "frames 60", popup[0], popup[1]));
            Assert.Contains("_text \"<sprite name=\"Gold\"> 500 / 3000\"", host.DumpAfter(popup[2]));
        }

        [Fact]
        public void OwnedEntitiesButtonListsTheLocalTeamsBuildings()
        {
            string dump = Starts.Adventure().DumpAfter("click KingdomInformationHUDInstaller/OwnedEntitiesButton/_button", "frames 30");
            // The town heads its own category, with its level.
            Assert.Contains("_categoryText \"MapEntities/Town/Name\"", dump);
            Assert.Contains("_upgradeText \"Adventure/KingdomTroopOverview/TownUpgrades((1, 3))\"", dump);
        }

        // With a gamepad the overview focuses its first row (the town's first group, listed last), where the D-pad starts.
        [Fact]
        public void WithAGamepadTheOwnedEntitiesOverviewFocusesItsFirstRow()
        {
            string dump = Starts.Adventure("gamepad connect").DumpAfter("click KingdomInformationHUDInstaller/OwnedEntitiesButton/_button", "frames 30");
            Assert.Matches("_text \"MapEntities/BuildSite/Name\\(1\\)\"\n(.*\n){2} *_button \\[button\\] \\[focus\\]", dump);
        }
    
        [Fact]
        public void TheTeamQueueNamesBothTeamsMarksTheTeamOnTurnAndShowsTheRound()
        {
            Host host = Starts.Adventure();
            string dump = host.Execute("dump");
            Assert.Matches("_nameText \"Team 1\"\\s+_currentTurnMarker", dump);
            Assert.Contains("_roundTexts0 \"Adventure/TeamQueueHUD/RoundLabel(<color=#FFFFFF>1</color>)\"", dump);

            // The computer's team plays its turn and ends it: the round advances and the turn is the first team's again.
            dump = host.DumpAfter("click EndTurnHUDInstaller/EndTurnButton", "frames 60");
            Assert.Matches("_nameText \"Team 1\"\\s+_currentTurnMarker", dump);
            Assert.Contains("_roundTexts0 \"Adventure/TeamQueueHUD/RoundLabel(<color=#FFFFFF>2</color>)\"", dump);
        }
    
        [Fact]
        public void SpellbookOpensForTheCommanderFromTheWielderList()
        {
            Assert.DoesNotContain("Spells/Spark", Starts.Adventure().Execute("dump"));
            Assert.Matches("_spellBook\\n *Spells/Spark", WielderListHotkey("Left Trigger").Execute("dump"));
        }

        // In a hotseat game the first team's spellbook, open at its End Turn, closes when the second team takes the turn.
        [Fact]
        public void InAHotseatGameTheSpellbookClosesWhenTheTurnPasses()
        {
            Host host = Hotseat();
            Assert.Matches("_spellBook\\n *Spells/Spark", host.DumpAfter("click WielderButton_Commander00", "gamepad connect", "key Dpad Right", "key Left Trigger", "frames 30"));
            string dump = host.DumpAfter("click EndTurnHUDInstaller/EndTurnButton", "frames 60");
            Assert.Contains("ObjectiveText \"Objectives/Team 2/Win\"", dump);
            Assert.DoesNotContain("_spellBook", dump);
        }

        // A click in the middle of the minimap moves the camera to the middle of the 32 x 32 map.
        [Fact]
        public void ClickingTheMinimapMovesTheCamera()
        {
            Host host = Starts.Adventure();
            Assert.Equal("The camera is located at 16 x 10", host.Execute("adv-move-camera-to"));
            host.Execute("click MinimapHUDInstaller/transform");
            host.Execute("frames 60");
            Assert.Equal("The camera is located at 16 x 16", host.Execute("adv-move-camera-to"));
        }

        // The first commander's marker on the 100-wide minimap (its middle at 0, 0) moves with it three tiles east; a commander hired in the
        // town gets its marker beside the five commanders' there from the start.
        [Fact]
        public void TheMinimapMarkersFollowACommanderMovedAndOneHiredLater()
        {
            const string First = "_objectContainer\n *_smallObjectPrefab\\(Clone\\) \\[at \\(";
            Host host = Starts.Adventure();
            Assert.Matches(First + "-31.25, -31.25", host.Dump());
            Assert.Matches(First + "-21.88, -31.25", host.DumpAfter("tile 5 5", "tile 8 5", "tile 8 5", "frames 200"));
            PlayerLines.Run(host, "click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button", "frames 30", "click PurchaseWielderAction", "frames 30",
                "click PurchaseWielderMenuPrefab(Clone)/_topCanvasGroup/_entryContainer/_entryPrefab(Clone)#3");
            Assert.Equal(5, System.Text.RegularExpressions.Regex.Matches(host.Execute("dump"), "_smallObjectPrefab\\(Clone\\)").Count);
            string dump = host.DumpAfter("click PurchaseWielderMenuPrefab(Clone)/_topCanvasGroup/_wielderDetails/_purchaseButton", "frames 30");
            Assert.Equal(6, System.Text.RegularExpressions.Regex.Matches(dump, "_smallObjectPrefab\\(Clone\\)").Count);
        }

        // The match rules button is for the host of a game of two humans: a hotseat game shows it, the single-player adventure does not.
        [Fact]
        public void MultiplayerSettingsAreRemovedOutsideAHostedHumanGame()
        {
            string dump = Starts.Adventure().Execute("dump");
            Assert.Contains("EndTurnButton", dump);
            Assert.DoesNotContain("MultiplayerOptionsButtons0", dump);
            Assert.Contains("MultiplayerOptionsButtons0", Hotseat().Execute("dump"));
        }

        // A right click on the first commander's sword in its backpack (its inventory at the market, outside a trade) equips it in its main hand.
        [Fact]
        public void InventoryEquipsABackpackArtifactIntoItsSlot()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 9 8", "tile 9 8", "frames 30");
            Assert.Matches("_inventoryHUD\\n(.*\\n)* *MainHand\\n(.*\\n){6} *_artifactParent\\n *_selectionFrameParent", host.Execute("dump"));
            string dump = host.DumpAfter("click _inventoryHUD/Backpack/_artifactParent/_inventoryArtifactPrefab(Clone)/_button right", "frames 10");
            Assert.Matches("_inventoryHUD\\n(.*\\n)* *MainHand\\n(.*\\n){6} *_artifactParent\\n *_inventoryArtifactPrefab\\(Clone\\)", dump);
        }

        // The first commander's troop panel in the trade: its ten troops in the first slot, two more open slots for its command of 3, the locked rest hidden.
        // The split key over the hovered stack splits three off into the first empty slot; the other panel's stacks stay.
        [Fact]
        public void TroopPanelShowsTheCommandersTroopsAndSplitsTheHoveredStackByItsKey()
        {
            Host host = Trade();
            Assert.Matches("leftTroopHud\\n.*\\n *Slot0\\n(.*\\n){2} *_amountText \"10\"\\n(.*\\n){3} *Slot1\\n(.*\\n){2} *_amountText\\n(.*\\n){3} *Slot2\\n(.*\\n){2} *_amountText\\n(.*\\n){3} *leftMoveAllButton", host.Execute("dump"));
            string dump = host.DumpAfter("hover leftTroopHud/Slot0", "key Shift+3", "frames 5");
            Assert.Matches("leftTroopHud\\n.*\\n *Slot0\\n(.*\\n){2} *_amountText \"7\"\\n(.*\\n){3} *Slot1\\n(.*\\n){2} *_amountText \"3\"\\n(.*\\n){3} *Slot2\\n(.*\\n){2} *_amountText\\n", dump);
            Assert.Matches("rightTroopHud\\n.*\\n *Slot0\\n(.*\\n){2} *_amountText \"11\"\\n(.*\\n){3} *Slot1\\n(.*\\n){2} *_amountText\\n", dump);
        }

        // The commander's attack of 3 and defence of 2 add to its troops' attack and defence.
        [Fact]
        public void CommanderSheetSumsTheCommandersTroopModifiers()
        {
            string dump = WielderListHotkey("Right Trigger").Execute("dump");
            Assert.Matches("_troopSummary\\n *SummaryEntryPrefab\\(Clone\\)\\n *_text \"Bacterias/Modifiers/TroopAttackOriginalValueModifier\\(3\\)\"", dump);
            Assert.Contains("_text \"Bacterias/Modifiers/TroopDefenseOriginalValueModifier(2)\"", dump);
        }

        // The first team's stronghold, at level 2 of 3, has four archers to hire and one more each week.
        [Fact]
        public void TroopIncomeButtonListsAStrongholdsWeeklyTroops()
        {
            string dump = Starts.Adventure().DumpAfter("click KingdomInformationHUDInstaller/TroopIncomeButton/_button", "frames 30");
            Assert.Matches("_text \"Neutral/Archer/Name\"\\n *_amount \"<color=#FFFFFF>4</color> \\(\\+1\\)\"\\n(.*\\n){5} *_townNameText \"MapEntities/Stronghold/Name\"\\n *_upgradeText \"Adventure/KingdomTroopOverview/TownUpgrades\\(\\(2, 3\\)\\)\"", dump);
        }

        // The stronghold's archer line pans the camera to the barracks that produce them, either side of it, one click each.
        [Fact]
        public void ATroopLineOfTheTroopOverviewPansToTheBuildingsProducingIt()
        {
            const string ArcherLine = "click _incomeEntryPrefab(Clone)/_button/_button";
            Host host = Starts.Adventure("key F6", "frames 30", ArcherLine, "frames 60");
            Assert.Equal("The camera is located at 0 x 8", host.Execute("adv-move-camera-to"));
            PlayerLines.Run(host, ArcherLine, "frames 60");
            Assert.Equal("The camera is located at 2 x 8", host.Execute("adv-move-camera-to"));
        }

        // An artifact bought at the market pings the HUD: the ring plays and fades out.
        [Fact]
        public void ANewArtifactPingsTheHud()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 9 8", "tile 9 8", "frames 30", "click ArtifactMarketMenuPrefab(Clone)/_topCanvasGroup/_gridContainer/_artifactEntryPrefab(Clone)/_button");
            Assert.Contains("UIRoundPingEffect\n  masterCanvas\n", host.DumpAfter("frames 110"));
            Assert.Contains("UIRoundPingEffect\n  masterCanvas [hidden]\n", host.DumpAfter("click ArtifactMarketMenuPrefab(Clone)/_topCanvasGroup/_buyButton/_button", "frames 110"));
        }

        [Fact]
        public void TradingMenuOpensForTwoCommandersAndMovesAllTroopsAcross()
        {
            // The commander further left on the map stands on the left panel.
            string dump = Trade().DumpAfter("click TradingMenuPrefab(Clone)/background/_topCanvasGroup/leftMoveAllButton", "frames 5");
            Assert.Matches("leftTroopHud\\n.*\\n *Slot0\\n(.*\\n){2} *_amountText\\n", dump);
            Assert.Matches("rightTroopHud\\n.*\\n *Slot0\\n(.*\\n){2} *_amountText \"11\"\\n(.*\\n){3} *Slot1\\n(.*\\n){2} *_amountText \"10\"", dump);
        }

        // The pointer over the map shows what stands on the tile under it, and follows it to the next tile.
        [Fact]
        public void MapTooltipsFollowThePointer()
        {
            Host host = Starts.Adventure("click WielderButton_Commander00");
            Assert.Matches("HoverTooltip\\n *HeaderDividerPrefab\\(Clone\\)\\n *_textMesh \"Commanders/Commander00/Name\"", host.DumpAfter("hover 5 5", "frames 2"));
            Assert.Matches("HoverTooltip\\n *HeaderDividerPrefab\\(Clone\\)\\n *_textMesh \"Commanders/Commander01/Name\"", host.DumpAfter("hover 6 5", "frames 2"));
        }

        // A push of the gamepad's right stick scrolls the game log: its window shows, and fades out a second after.
        [Fact]
        public void AGamepadScrollShowsTheGameLogForASecond()
        {
            Host host = Starts.Adventure("gamepad connect");
            Assert.Matches("GameLogHandleUI\\n *_logWindow \\[hidden\\]\\n", host.Execute("dump"));
            Assert.Matches("GameLogHandleUI\\n *_logWindow\\n", host.DumpAfter("stick Right Stick 0 -1", "frames 20"));
            Assert.Matches("GameLogHandleUI\\n *_logWindow \\[hidden\\]\\n", host.DumpAfter("frames 90"));
        }
    }
}
