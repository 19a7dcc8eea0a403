using System.Linq;
using System.Text.RegularExpressions;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    // The commanders' inventories, troop panels, spellbook and sheet in the Adventure scene.
    [Collection("Player")]
    public class AdventureInventoryTests
    {
        private const string Artifact = "Backpack/_artifactParent/_inventoryArtifactPrefab(Clone)";

        // The first commander, selected, meets the second by a right click on it (twice: the path, then the move).
        private static Host Trade(params string[] lines)
        {
            Host host = Starts.Adventure("tile 5 5", "tile 6 5 right", "tile 6 5 right", "frames 200");
            PlayerLines.Run(host, lines);
            return host;
        }

        // The amounts of a troop panel's first three slots, such as "7,,3".
        private static string Amounts(Host host, string panel)
        {
            string dump = host.Dump();
            string below = dump.Substring(Regex.Match(dump, "\\n *" + panel + "\\n").Index);
            return string.Join(",", Regex.Matches(below, "_amountText( \"(\\d+)\")?\\n").Take(3).Select(m => m.Groups[2].Value));
        }

        // Three troops split off the first commander's ten: dragged to an empty slot they move there, dragged back onto
        // the seven they merge; that stack, dragged onto the second commander's eleven of another kind, swaps with them.
        [Fact]
        public void TroopStacksDraggedMoveMergeAndSwapThroughTheServer()
        {
            Host host = Trade("hover leftTroopHud/Slot0", "key Shift+3", "drag leftTroopHud/Slot1 leftTroopHud/Slot2", "frames 3");
            Assert.Equal("7,,3", Amounts(host, "leftTroopHud"));
            PlayerLines.Run(host, "drag leftTroopHud/Slot2 leftTroopHud/Slot0", "frames 3");
            Assert.Equal("10,,", Amounts(host, "leftTroopHud"));
            PlayerLines.Run(host, "drag leftTroopHud/Slot0 rightTroopHud/Slot0", "frames 3");
            Assert.Equal("11,,", Amounts(host, "leftTroopHud"));
            Assert.Equal("10,,", Amounts(host, "rightTroopHud"));
        }

        // The first commander's artifact, dragged onto the second's backpack, changes hands; a Ctrl-click drops one on the ground, where it lies on the map;
        // a Ctrl right click, confirmed, destroys the other.
        [Fact]
        public void ATradedArtifactChangesHandsACtrlClickDropsOneOnTheMapAndACtrlRightClickDestroysOne()
        {
            Host host = Trade("drag leftInventory/" + Artifact + " rightInventory/Backpack", "frames 5");
            Assert.Null(host.Find("leftInventory/" + Artifact));
            Assert.NotNull(host.Find("rightInventory/" + Artifact + "#2"));
            Assert.DoesNotContain("ArtifactPickup", host.Dump());

            host.DumpAfter("click rightInventory/" + Artifact + "/_button ctrl", "frames 5");
            Assert.Null(host.Find("rightInventory/" + Artifact + "#2"));
            Assert.Matches("\\nMapObjects\\n(  .*\\n)*  MapEntities/ArtifactPickup/Name\\n", host.Dump());

            PlayerLines.Run(host, "click rightInventory/" + Artifact + "/_button right ctrl", "frames 5", "click ConfirmPopup/_yesButton", "frames 5");
            Assert.Null(host.Find("rightInventory/" + Artifact));
        }

        // The sheet, opened by the gamepad's hotkey from the wielder list, closes by its button, opens again and closes by Escape.
        [Fact]
        public void TheCommanderSheetClosesByItsButtonAndEscapeAndOpensAgain()
        {
            Host host = Starts.Adventure("click WielderButton_Commander00", "gamepad connect", "key Dpad Right", "key Right Trigger", "frames 30");
            Assert.NotNull(host.Find("_commanderSheet/_summary"));
            host.Execute("click _commanderSheet/_closeButton");
            Assert.Null(host.Find("_commanderSheet"));

            PlayerLines.Run(host, "key Dpad Right", "key Right Trigger", "frames 30");
            Assert.NotNull(host.Find("_commanderSheet/_summary"));
            PlayerLines.Run(host, "key Escape", "frames 5");
            Assert.Null(host.Find("_commanderSheet"));
        }

        // After a turn the first commander has order essence: its book lists the spells, of which the town portal is castable
        // (no overlay); the book closes by its button (pressed, the button takes the focus from the portrait, so a click beside
        // the wielder list ends the gamepad's browsing before it starts anew), and the portal picked is cast through the server,
        // which puts the commander beside its town (3 3), and closes the book; Escape closes it too.
        [Fact]
        public void TheSpellbookCastsThePickedSpellOnTheMapAndClosesByItsButtonAndEscape()
        {
            string[] open = { "key Dpad Right", "key Left Trigger", "frames 30" };
            Host host = Starts.Adventure("click EndTurnHUDInstaller/EndTurnButton", "frames 60", "click WielderButton_Commander00", "gamepad connect");
            Assert.Matches("\\n *Spells/TownPortal\\n((?! *_iconOverlay).*\\n)*? *_closeButton", host.DumpAfter(open));
            host.Execute("click _spellBook/_closeButton");
            Assert.Null(host.Find("_spellBook"));
            host.Execute("click WielderList/_uiBlocker");

            string cast = host.DumpAfter(open.Concat(new[] { "click Spells/TownPortal/_button", "frames 30" }).ToArray());
            Assert.Contains("Commander 4 [at (2.00, 0.00, 2.00)]", cast);
            Assert.DoesNotContain("_spellBook", cast);
            Assert.DoesNotContain("_spellBook", host.DumpAfter(open.Concat(new[] { "key Escape", "frames 3" }).ToArray()));
        }

        // With a gamepad the trade's troop panel opens the gamepad troop screen with both commanders' troops; confirm grabs the
        // first commander's ten, the stick down moves the focus to the second's eleven, and confirm there swaps the stacks.
        [Fact]
        public void TheGamepadTroopScreenShowsTheTroopsAndSwapsAStackByTheGamepadsButtons()
        {
            Host host = Trade("gamepad connect", "click leftTroopSelection", "frames 5");
            Assert.Equal("10,,", Amounts(host, "_troopPanels0"));
            Assert.Equal("11,,", Amounts(host, "_troopPanels1"));
            PlayerLines.Run(host, "key Button South", "stick Left Stick 0 -1", "key Button South", "frames 30");
            Assert.Equal("11,,", Amounts(host, "_troopPanels0"));
            Assert.Equal("10,,", Amounts(host, "_troopPanels1"));
        }

        // In its town (3 3) the first commander's ten troops, moved into the defence, come back by the defence panel's gamepad troop screen
        // (the commander's panel above the town's): the stick down, confirm on the town's ten, the stick up and confirm on the empty slot.
        [Fact]
        public void TheDefencePanelsGamepadTroopScreenMovesTheTownsTroopsToTheCommander()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 3 3", "tile 3 3", "frames 30", "click _defencePanelTroops/_moveToDefenceButton", "frames 5", "gamepad connect",
                "click _defencePanelTroops/_mapEntityTroopSelection", "frames 5");
            Assert.Equal("10,,", Amounts(host, "_troopPanels1"));
            PlayerLines.Run(host, "stick Left Stick 0 -1", "key Button South", "stick Left Stick 0 1", "key Button South", "frames 30");
            Assert.Equal("10,,", Amounts(host, "_troopPanels0"));
            Assert.Equal(",,", Amounts(host, "_troopPanels1"));
        }
    }
}
