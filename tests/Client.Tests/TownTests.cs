using System.Linq;
using System.Text.RegularExpressions;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    // Adventure play on the map from the Adventure scene: the first commander (tile 5 5) is selected and
    // sent to the team's town (3 3), its build site (3 5) or the dwelling (8 3) by tile clicks.
    [Collection("Player")]
    public class TownTests
    {
        private const string Purchase = "_purchaseTroopsSubMenu/_troopContainer/_activeEntryPrefab(Clone)/_purchaseButton/_button";

        private static Host EnterTown(params string[] before)
        {
            var host = new Host("Adventure");
            host.Frames(2);
            foreach (string line in before)
            {
                host.Execute(line);
            }
            host.Execute("tile 5 5");
            host.Execute("tile 3 3");
            host.Execute("tile 3 3");
            host.Frames(30);
            return host;
        }

        private static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        // The lines, one under the other (at any depth), as the dump shows them.
        private static void AssertLines(string dump, params string[] lines)
        {
            Assert.Matches(string.Join(@"\n\s*", System.Linq.Enumerable.Select(lines, Regex.Escape)), dump);
        }

        [Fact]
        public void ATileClickSelectsTheCommanderAndAClickOnAnotherTileShowsItsPathAndTurnsOnTheMoveButton()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");
            string selected = host.Dump();
            Assert.Contains("NameText \"Commanders/Commander00/Name\"", selected);
            AssertLines(selected, "MoveButton", "_moveButton", "_button [button, disabled]");

            host.Execute("tile 3 3");

            string destination = host.Dump();
            AssertLines(destination, "GridInstance", "Path [line to (3.00, 0.00, 3.00)]", "Path", "DestinationPrefab(Clone)");
            AssertLines(destination, "MoveButton", "_moveButton", "_button [button]");
            Assert.Contains("_softGlow", destination);
        }

        [Fact]
        public void ASecondClickMovesTheCommanderIntoItsTownWhereTwoKindsOfTroopsAreBought()
        {
            Host host = EnterTown();
            Assert.Contains("_buildingName \"MapEntities/Town/Name\"", host.Dump());
            Assert.True(host.Click("TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_purchaseTroopsButton/_button"));
            string offered = host.Dump();
            Assert.Contains("_purchaseButtonGoldAmount \"120\"", offered);
            Assert.Contains("_purchaseButtonGoldAmount \"200\"", offered);
            int emptyBefore = Count(offered, "NothingInThePool");

            Assert.True(host.Click(Purchase + "#1"));
            Assert.True(host.Click(Purchase + "#1"));

            // Both pools are spent: the two kinds joined the commander.
            Assert.Equal(emptyBefore + 2, Count(host.Dump(), "NothingInThePool"));
        }

        [Fact]
        public void WithoutGoldTheTownRefusesThePurchase()
        {
            Host host = EnterTown("adv-empty-resources");
            Assert.True(host.Click("TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_purchaseTroopsButton/_button"));

            host.Execute("click " + Purchase + "#1");

            string dump = host.Dump();
            // The three kinds (the upgraded militia too) are still offered, four each, and none can be bought.
            Assert.Equal(3, Regex.Matches(dump, @"_purchaseButton\n\s*_button \[button, disabled\]").Count);
            Assert.Equal(3, Count(dump, "_totalAmountText \"/4\""));
        }

        // With 10 gold, the purchase page's upgrade button upgrades two of the pool's four archers at five gold each: two are left to buy, and no gold for more upgrades.
        [Fact]
        public void TheUpgradeButtonUpgradesThePoolsTroopsItsGoldPaysFor()
        {
            Host host = EnterTown("adv-empty-resources", "adv-add-gold 10");
            Assert.True(host.Click("TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_purchaseTroopsButton/_button"));
            Assert.Equal(3, Count(host.Dump(), "_totalAmountText \"/4\""));

            string dump = host.DumpAfter("click _troopContainer/_activeEntryPrefab(Clone)/_upgradeButton/_button#1");
            Assert.Contains("_totalAmountText \"/2\"", dump);
            Assert.Equal(2, Count(dump, "_totalAmountText \"/4\""));
        }

        // With 90 gold the upgrade button upgrades the pool's four archers for 20: the page's second row, the upgraded militia, archers and knights
        // under the first row's, shows them, and two of them are bought with the 70 left.
        [Fact]
        public void ThePoolsUpgradedTroopsShowInTheUpgradedRowWhereTheyAreBought()
        {
            Host host = EnterTown("adv-empty-resources", "adv-add-gold 90");
            Assert.True(host.Click("TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_purchaseTroopsButton/_button"));

            string upgraded = host.DumpAfter("click _troopContainer/_activeEntryPrefab(Clone)/_upgradeButton/_button#1");
            Assert.Equal(new[] { "/0", "/0", "/4", "/4", "/4", "/0" }, Regex.Matches(upgraded, "_totalAmountText \"(.*)\"").Select(m => m.Groups[1].Value));

            string bought = host.DumpAfter("slide _troopContainer/_activeEntryPrefab(Clone)/_slider#5 2", "click " + Purchase + "#3");
            Assert.Equal(new[] { "/0", "/0", "/4", "/4", "/2", "/0" }, Regex.Matches(bought, "_totalAmountText \"(.*)\"").Select(m => m.Groups[1].Value));
        }

        // With 30 gold, six of the ten militia upgrade at five gold each; the purchase spends it, so the four left are beyond reach.
        [Fact]
        public void TheMoveButtonTakesTheCommanderToTheTownWhereItsStackIsUpgradedForItsCost()
        {
            Host host = Starts.Adventure("adv-empty-resources", "adv-add-gold 30", "tile 5 5", "tile 3 3", "click CommanderHUDInstaller/MoveButton/_moveButton/_button", "frames 30");
            string entry = "_upgradeTroopsSubMenu/_upgradeTroopsContainer/_upgradeEntryPrefab(Clone)";
            string priced = host.DumpAfter("click TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_upgradeTroopsButton/_button");
            AssertLines(priced, "_targetTroopText \"Neutral/MilitiaUpgraded/Name\"", "_targetTroopPortrait", "_targetTroopAmountText \"6\"");
            AssertLines(priced, "_goldPriceText \"5\"", "_slider", "_slider [slider 6]");
            AssertLines(priced, "_purchaseButton", "_button [button]");
            Assert.Contains("_purchaseButtonGoldAmount \"30\"", priced);

            string spent = host.DumpAfter("click " + entry + "/_purchaseButton/_button");
            AssertLines(spent, "_purchaseButton", "_button [button, disabled]");
            Assert.Contains("_targetTroopAmountText \"4\"", spent);
            Assert.Contains("_purchaseButtonGoldAmount \"20\"", spent);
        }

        [Fact]
        public void TheSpaceKeyTakesTheCommanderToTheDwellingWhichSellsItsTroops()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 6 5");
            host.Execute("tile 8 3");
            host.Execute("key Space");
            host.Frames(30);
            Assert.Contains("_buildingName \"MapEntities/Dwelling/Name\"", host.Dump());

            Assert.True(host.Click("DwellingInteractionMenuPrefab(Clone)/_topCanvasGroup/" + Purchase));

            Assert.Contains("_totalAmountText \"/0\"", host.Dump());
        }

        [Fact]
        public void OutOfMovesTheMoveIsDeniedUntilTheTurnComesBackAfterTheComputersTurn()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");
            host.Execute("tile 15 5");
            host.Execute("key Space");
            host.Execute("tile 9 8");
            host.Execute("key Space");
            Assert.Contains("InformationText \"Common/OutOfMovesNotification\"", host.Dump());
            Assert.DoesNotContain("_headerText \"MapEntities/ArtifactMarket/Name\"", host.Dump());

            Assert.True(host.Click("EndTurnButton"));
            host.Frames(10);
            host.Execute("tile 9 8");
            host.Execute("key Space");
            host.Frames(30);

            Assert.Contains("_headerText \"MapEntities/ArtifactMarket/Name\"", host.Dump());
        }

        [Fact]
        public void AMoveOntoTheCommandersOwnTileIsDeniedForWantOfAPath()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            host.Execute("tile 5 5");

            host.Execute("tile 5 5 right");

            Assert.Contains("\"Common/DeniedMoveNotification/NoPath\"", host.Dump());
        }

        // The town picked in the town list shows its mini-menu: its name, its level among its three upgrade slots (the first filled) and its actions.
        [Fact]
        public void TheTownsMiniMenuShowsItsLevelSlotsAndActions()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            Assert.DoesNotContain("_slotPrefab(Clone)", host.Dump());

            host.Execute("click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button");
            host.Frames(30);

            AssertLines(host.Dump(), "_nameText \"MapEntities/Town/Name\"", "_customNameText", "_upgradesParent", "_slotPrefab(Clone)", "_filledSlot", "_image",
                "_slotPrefab(Clone)", "_slotPrefab(Clone)", "_slotPrefab", "_filledSlot", "_image", "_description", "_actions",
                "ManageDefenceAction [button]", "_selectable [button]", "PurchaseWielderAction [button]", "_selectable [button]", "ToggleRazeOccupyAction [button]");
        }

        // The town picked in the town list offers its actions in the mini-menu; each opens its menu.
        [Theory]
        [InlineData("ManageDefenceAction", "_mainTitle \"MapEntities/Town/Name\"")]
        [InlineData("PurchaseWielderAction", "_wielderListTitle \"Adventure/PurchaseWielderMenu/WielderListHeader")]
        [InlineData("ToggleRazeOccupyAction", "HeaderText \"Adventure/ClaimMenu/HeaderSettlement\"")]
        public void TheTownsMiniMenuActionsOpenTheirMenus(string action, string opened)
        {
            var host = new Host("Adventure");
            host.Frames(2);
            Assert.True(host.Click("TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button"));
            host.Frames(30);
            Assert.DoesNotContain(opened, host.Dump());

            Assert.True(host.Click(action));
            host.Frames(30);

            Assert.Contains(opened, host.Dump());
        }

        // With a gamepad the town's mini-menu (the right shoulder picks the next town) focuses its first action, which the confirm button takes.
        [Fact]
        public void TheGamepadsConfirmTakesTheFocusedActionOfTheTownsMiniMenu()
        {
            Host host = Starts.Adventure("gamepad connect", "key Right Shoulder", "frames 30");
            Assert.Contains("ManageDefenceAction [button] [focus]", host.Dump());
            Assert.Contains("_mainTitle \"MapEntities/Town/Name\"", host.DumpAfter("key Button South", "frames 30"));
            host.Execute("gamepad disconnect");
        }

        // The gamepad's D-pad up focuses the town list's entry, whose confirm opens the town's mini-menu.
        [Fact]
        public void TheGamepadsDpadUpFocusesTheTownList()
        {
            Host host = Starts.Adventure("gamepad connect", "key Dpad Up", "frames 5");
            Assert.Contains("_entryParent\n        _entryPrefab(Clone)\n          Button\n            _button [button] [focus]\n", host.Dump());
            Assert.Contains("ManageDefenceAction [button] [focus]", host.DumpAfter("key Button South", "frames 30"));
            host.Execute("gamepad disconnect");
        }

        // Razing or converting the town, chosen in the claim menu from its mini-menu, shows in the mini-menu as the town's status with a mark
        // for each round it takes, filled as the rounds pass. Once the rounds are spent a razed town leaves the map and the town list.
        [Theory]
        [InlineData("RazeToggle", "Raze", 3, 1)]
        [InlineData("ConvertToggle", "Convert", 5, 2)]
        public void TheTownsRazingOrConversionShowsAsItsStatusInTheMiniMenu(string claim, string status, int rounds, int towns)
        {
            const string Entry = "click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button";
            Host host = Starts.Adventure(Entry, "frames 30");
            Assert.Matches("_siegeStateDescription\n", host.Dump());

            string dump = host.DumpAfter("click ToggleRazeOccupyAction", "frames 30", "click " + claim, "frames 30", Entry, "frames 30");

            Assert.Contains("_siegeStateDescription \"Adventure/MapEntityHUD/" + status + "\"", dump);
            Assert.Equal(rounds, Count(dump, "_roundEntryPrefab(Clone)"));
            Assert.DoesNotMatch(@"_roundEntryPrefab\(Clone\)\n\s*_filledSlot", dump);

            // A round later the first mark is filled.
            dump = host.DumpAfter("click EndTurnButton", "frames 10", Entry, "frames 30");
            Assert.Equal(rounds, Count(dump, "_roundEntryPrefab(Clone)"));
            Assert.Single(Regex.Matches(dump, @"_roundEntryPrefab\(Clone\)\n\s*_filledSlot"));

            for (int round = 1; round < rounds; round++)
            {
                dump = host.DumpAfter("click EndTurnButton", "frames 10");
            }
            Assert.Equal(towns, Count(host.Section("MapObjects"), "  Town(Clone)\n"));
            Assert.Equal(towns - 1, Regex.Matches(dump, @"_entryPrefab\(Clone\)\n *Button\n").Count);
        }

        // The hire menu from the town's mini-menu names the commanders; one that a team fields (the enemy's first) cannot be hired. A free one, for
        // its price of 1000 gold, joins the commander list; the 500 gold left are too little for the next. A quick play's team may field four.
        [Fact]
        public void ACommanderHiredInTheTownForItsPriceJoinsTheCommanderList()
        {
            const string Menu = "PurchaseWielderMenuPrefab(Clone)/_topCanvasGroup/";
            string[] open = { "click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button", "frames 30", "click PurchaseWielderAction", "frames 30" };
            Host host = Starts.Adventure(open);
            string dump = host.Dump();
            AssertLines(dump, "_nameText \"Commanders/Commander01/Name\"", "_entryPrefab(Clone)", "_nameText \"Wielders/Ela\"");
            dump = host.DumpAfter("click " + Menu + "_entryContainer/_entryPrefab(Clone)#5");
            AssertLines(dump, "_descriptionText \"Commanders/Commander10/Name", "Commanders/Commander10/Description\"", "_costText \"1000 Resources/Gold\"", "_purchaseButton", "_button [button, disabled]");

            dump = host.DumpAfter("click " + Menu + "_entryContainer/_entryPrefab(Clone)#3");
            AssertLines(dump, "_descriptionText \"Wielders/Ela\"", "_costText \"1000 Resources/Gold\"", "_purchaseButton", "_button [button]");
            Assert.Equal(3, Count(host.DumpAfter("click " + Menu + "_wielderDetails/_purchaseButton", "frames 30"), "WielderButton_"));

            host.DumpAfter(open);
            AssertLines(host.DumpAfter("click " + Menu + "_entryContainer/_entryPrefab(Clone)#4"), "_descriptionText \"Wielders/Rowan\"", "_costText \"1000 Resources/Gold\"", "_purchaseButton", "_button [button, disabled]");

            // In a quick play of the map Duel the team's cap is the lobby's Default wielder cap, four.
            host = new Host();
            PlayerLines.Run(host, new[] { "frames 2", "load-map Duel", "frames 200", "key Space", "frames 60" }.Concat(open).ToArray());
            Assert.Contains("WielderListHeader(Factions/Arleon) <color=#FFFFFF><b>2/4</b>", host.Dump());
        }

        // The second commander reaches the neutral mill (12 9), which is claimed outright: its flag is raised. In a quick play of the map Duel the
        // first commander reaches the computer's town (3 13) and occupies it from its claim menu: the town is its team's, listed beside its own
        // in the town list, and entering it again opens the town's menu.
        [Fact]
        public void TheMillIsClaimedOnArrivalAndAnEnemyTownOccupiedBecomesTheSiegersTown()
        {
            const string Mill = "\n  Mill\\(Clone\\)\n(.*\n)*? *Flag \\[clip ";
            Host host = Starts.Adventure("tile 6 5", "tile 12 9");
            Assert.Matches(Mill + "Off", host.Section("MapObjects"));
            host.Execute("tile 12 9");
            host.Execute("frames 60");
            Assert.Matches(Mill + "On", host.Section("MapObjects"));

            host = new Host();
            PlayerLines.Run(host, "frames 2", "load-map Duel", "frames 200", "key Space", "frames 60");
            string dump = host.DumpAfter("tile 5 5", "tile 3 13", "tile 3 13", "frames 30");
            Assert.Contains("HeaderText \"Adventure/ClaimMenu/HeaderSettlement\"", dump);
            Assert.DoesNotContain("_buildingName \"MapEntities/Town/Name\"", dump);
            dump = host.DumpAfter("click OccupyToggle", "frames 30", "tile 3 12", "tile 3 12", "frames 30", "tile 3 13", "tile 3 13", "frames 30");
            Assert.Contains("_buildingName \"MapEntities/Town/Name\"", dump);
            Assert.Equal(2, Regex.Matches(dump, @"_entryPrefab\(Clone\).*\n *Button ").Count);
        }

        // In a quick play of the map Duel from the main menu, the first commander in its town (3 3) moves its ten troops into the defence and is
        // stored there; the town's defence menu (from its mini-menu) shows the defending troops, the town's tower (one of level 1) and the stored
        // commander, whose eject button lets it out; its troop panel's upgrade button opens the defending troops' upgrade page.
        [Fact]
        public void TroopsAndACommanderStoredInTheTownsDefenceStayThereUntilEjected()
        {
            string[] defence = { "click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button", "frames 30", "click ManageDefenceAction", "frames 30" };
            const string Troops = "_mapEntityTroopHUD\n(.*\n){1,2} *Slot0\n(.*\n){2} *_amountText \"10\"";
            const string Wielder = "\n      _defencePanelWielder\n *_storedWielderTopContainer\n *_storeButton\n(.*\n){4} *_";
            var host = new Host();
            PlayerLines.Run(host, "frames 2", "load-map Duel", "frames 200", "key Space", "frames 60", "tile 5 5", "tile 3 3", "tile 3 3", "frames 30");
            Assert.Matches("_defencePanelTroops\n *" + Troops, host.DumpAfter("click _defencePanelTroops/_moveToDefenceButton"));

            string dump = host.DumpAfter(new[] { "click _defencePanelWielder/_storeButton", "frames 30" }.Concat(defence).ToArray());
            Assert.Matches("_defencePanel\n *_defencePanelTroops\n *" + Troops, dump);
            Assert.Matches("_towerContainer\n *_towerPrefab\\(Clone\\)\n(.*\n){11} *_towersLevelText \"<color=#FFFFFF>1</color> ", dump);
            Assert.Matches(Wielder + "storedWielderContainer\n *_tradeButton\n(.*\n){4} *_ejectButton", dump);

            dump = host.DumpAfter(new[] { "click DefenceMenuPrefab(Clone)/_defencePanel/_defencePanelWielder/_ejectButton", "frames 30" }.Concat(defence).ToArray());
            Assert.Matches(Wielder + "noStoredWielderContainer", dump);
            // The troop panel's upgrade button opens the upgrade page of the defending stack.
            Assert.Matches("_subPageHeaderText \"Adventure/TroopManagementMenu/UpgradeDefendingTroops\"[\\s\\S]*? _targetTroopAmountText \"10\"",
                host.DumpAfter("click DefenceMenuPrefab(Clone)/_defencePanel/_defencePanelTroops/_upgradeTroopsButton", "frames 30"));
        }

        // The town's defence menu opened from the town list before any commander is selected offers the store button; a click on it
        // stores nothing and raises no exception popup.
        [Fact]
        public void TheDefenceMenusStoreButtonWithNoCommanderSelectedStoresNothing()
        {
            Host host = Starts.Adventure("click TownListHUDInstaller/_entryParent/_entryPrefab(Clone)/Button/_button", "frames 30", "click ManageDefenceAction", "frames 30");
            string dump = host.DumpAfter("click DefenceMenuPrefab(Clone)/_defencePanel/_defencePanelWielder/_storeButton", "frames 30");
            Assert.DoesNotContain("Debug/ExceptionDetector", dump);
            Assert.Contains("_noStoredWielderContainer", dump);
        }

        [Fact]
        public void AMoveOntoTheTownsBuildSiteOpensTheBuildMenu()
        {
            var host = new Host("Adventure");
            host.Frames(2);
            const string Open = @"BuildMenuPrefab\(Clone\)\n\s*_container\n";
            Assert.DoesNotMatch(Open, host.Dump());

            host.Execute("tile 5 5");
            host.Execute("tile 3 5");
            host.Execute("tile 3 5");
            host.Frames(30);

            Assert.Matches(Open, host.Dump());
        }
    }
}
