using EnginePlayer;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class MainMenuTests
    {
        [Fact]
        public void StartReachesTheMainMenuPage()
        {
            Host host = new Host();
            host.Frames(2);

            Assert.NotNull(host.Find("MainMenuInstaller/QuitButton"));
            Assert.Contains("MainMenuContentScene", UnityEngine.SceneManagement.SceneManager.GetSceneAt(1).name);
        }

        // Skirmish, the first map, the first team taken and a computer player for the second, Start: the game factory builds the map's towns and commanders.
        // The first commander, picked by a tile click, walks into its town, whose recruitment opens with troops the team can pay for; after End Turn the computer ends its turn and round 2 is the player's.
        [Fact]
        public void ASkirmishFromTheLobbyIsPlayedOnItsMapsTownsAndCommanders()
        {
            Host host = new Host();
            PlayerLines.Run(host, "frames 2", "click MainMenuInstaller/SkirmishButton/_button", "frames 30", "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5",
                "click LevelContainer/EntryPrefab(Clone)/_button/_button", "click LobbyMapSettingsMenuInstaller/SelectButton/_button",
                "click ContentParent/PlayerEntryPrefab(Clone)/_takeTeamButton/_button", "click ContentParent/PlayerEntryPrefab(Clone)/_aiModeButton/_button", "click IconDropdown/_itemContainer/Challenging",
                "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 60");

            Assert.Contains("NameText \"Commanders/Commander00/Name\"", host.DumpAfter("tile 5 5"));
            string town = host.DumpAfter("tile 3 3", "tile 3 3", "frames 30");
            Assert.Contains("TownInteractionMenuPrefab(Clone)", town);
            Assert.Contains("_amountText \"10\"", town);
            // The team started with the game's resources: the town's troops are for sale to it.
            Assert.Matches("_purchaseButton\n *_button \\[button\\]\n(.*\n){3} *_purchaseButtonGoldIcon\n.*\n *_purchaseButtonGoldAmount \"120\"", host.DumpAfter("click TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_purchaseTroopsButton/_button"));

            string dump = host.DumpAfter("click TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_wielderInteractHeader/_closeButton/_button", "frames 30", "click EndTurnHUDInstaller/EndTurnButton", "frames 60");
            Assert.Contains("_roundTexts0 \"Adventure/TeamQueueHUD/RoundLabel(<color=#FFFFFF>2</color>)\"", dump);
            // Both teams are in the queue, the player's on turn again.
            Assert.Matches("_entryContainer\n *_entryPrefab\\(Clone\\)\n *_nameText \"Team 1\"\n *_currentTurnMarker\n *_entryPrefab\\(Clone\\)\n *_nameText \"Team 2\"\n *_roundTexts0", dump);
        }

        // The console's load-map plays a map at once (a map of another name is not found): quick play seats this player on the first team and the computer on the second, builds the match
        // and opens the adventure on the map's commanders; its pause menu and victory screen lead back to the map editor, not the main menu.
        [Fact]
        public void LoadMapQuickPlaysTheMapAgainstTheComputer()
        {
            Host host = new Host();
            Assert.Contains("No map is called Nowhere", PlayerLines.Run(host, "frames 2", "load-map Nowhere", "frames 30"));
            Assert.NotNull(host.Find("MainMenuInstaller/QuitButton"));
            PlayerLines.Run(host, "load-map Duel", "frames 200", "key Space", "frames 60");

            string dump = host.DumpAfter("tile 5 5", "click OptionsButtonInstaller/_button", "frames 30");
            Assert.Contains("NameText \"Commanders/Commander00/Name\"", dump);
            Assert.Contains("_entryPrefab(Clone)\n          _nameText \"Team 1\"\n          _currentTurnMarker\n        _entryPrefab(Clone)\n          _nameText \"Team 2\"", dump);
            Assert.Contains("QuitToMapEditorButton\n      _button [button]", dump);
            Assert.DoesNotContain("QuitToMainMenuButton", dump);
            // Won, the quick play's victory screen offers a load and the way back to the map editor.
            Assert.Matches("_loadButton\n *_button \\[button\\]\n(.*\n){3} *_quitToMainButton\n *_button \\[button\\]\n *_text \"Pause/MapEditor\"", host.DumpAfter("click ResumeButton/_button", "adv-win", "frames 120"));
        }

        [Fact]
        public void QuitAsksForConfirmationAndOnlyYesQuits()
        {
            Host host = new Host();
            host.Frames(2);

            host.Click("MainMenuInstaller/QuitButton");
            Assert.NotNull(host.Find("QuitToDesktopPopupInstaller/ContainerTransform"));
            host.Click("QuitToDesktopPopupInstaller/ContainerTransform/CancelButton");
            Assert.False(Application.QuitRequested);
            Assert.Null(host.Find("QuitToDesktopPopupInstaller/ContainerTransform"));

            host.Click("MainMenuInstaller/QuitButton");
            host.Click("QuitToDesktopPopupInstaller/ContainerTransform/ConfirmButton");
            Assert.True(Application.QuitRequested);
        }
    }
}
