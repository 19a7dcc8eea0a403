using System.Linq;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class LobbyTests
    {
        // Runs the input lines in turn; returns what they print.
        private static string Run(Host host, params string[] lines) => string.Concat(lines.Select(host.Execute));

        private static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

        // The main menu's skirmish (or hotseat) button opens the lobby of a new local game.
        private static Host OpenLobby(string button = "SkirmishButton")
        {
            Host host = new Host();
            host.Frames(2);
            Run(host, "click MainMenuInstaller/" + button + "/_button", "frames 30");
            return host;
        }

        private const string FirstMap = "click LevelContainer/EntryPrefab(Clone)/_button/_button";
        private const string SelectMap = "click LobbyMapSettingsMenuInstaller/SelectButton/_button";
        private const string TakeTeam = "click ContentParent/PlayerEntryPrefab(Clone)/_takeTeamButton/_button";

        // With a gamepad the lobby's map type menu focuses its all-maps button, whose confirm opens the map picker focused on the lobby's map.
        [Fact]
        public void TheGamepadConfirmsTheMapTypeAndFindsTheLobbysMapFocusedInThePicker()
        {
            Host host = new Host();
            PlayerLines.Run(host, "frames 2", "gamepad connect", "frames 2", "key Dpad Down", "key Button South", "frames 30");
            Assert.Contains("_allMapsButton\n      _button [button] [focus]\n", host.Dump());
            Assert.Contains("EntryPrefab(Clone)\n      _button [button] [focus]\n        _button [button]\n        _text \"Duel\"", host.DumpAfter("key Button South", "frames 5"));
            host.Execute("gamepad disconnect");
        }

        // With a gamepad the lobby focuses its map settings button; the D-pad goes down to the first row's take-team button, then on to Start.
        [Fact]
        public void TheGamepadTakesATeamInTheLobbyAndStartsTheGame()
        {
            Host host = new Host();
            PlayerLines.Run(host, "frames 2", "gamepad connect", "frames 2", "key Dpad Down", "key Button South", "frames 30", "key Button South", "frames 5",
                "key Button South", "frames 5", "key Dpad Down", "key Button South", "frames 5");
            Assert.Contains("_nameText \"root\"", host.Section("LobbyPlayerMenuInstaller"));
            Assert.Contains("AdventureHUDInstaller", host.DumpAfter("key Dpad Down", "key Dpad Down", "key Button South", "frames 200"));
            host.Execute("gamepad disconnect");
        }

        [Fact]
        public void AllMapsPageListsTheGamesMapsAndSortsThemAndTheChosenMapSetsTheLobbysTeams()
        {
            Host host = OpenLobby();
            Assert.Contains("TitleText \"Lobby/MapTypeMenu/Title\"", host.Dump());

            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5");
            string list = host.Section("LobbyMapSettingsMenuInstaller");
            Assert.Contains("_text \"Duel\"", list);
            Assert.Contains("_text \"Crossroads\"", list);
            Assert.Contains("_text \"Lobby/MapSelect/RandomMapFormat(Wilds)\"", list);

            // A new lobby is on the first skirmish map; the picker's Cancel goes back to it.
            Run(host, "click LobbyMapSettingsMenuInstaller/CancelButton/_button", "frames 5");
            Assert.Contains("_mapNameHeader \"Duel\"", host.Section("LobbyNavigation"));
            Assert.Equal(2, Count(host.Section("LobbyPlayerMenuInstaller"), "PlayerEntryPrefab(Clone)"));

            // Back on the map type page, the map list sorted by players, most first: the three-player map leads.
            Run(host, "click LobbyNavigation/_commonBackButton/_button", "frames 5", "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5",
                "click LobbyMapSettingsMenuInstaller/SortPlayersButton/_button", "click LobbyMapSettingsMenuInstaller/SortPlayersButton/_button", FirstMap, SelectMap);

            Assert.Contains("_mapNameHeader \"Crossroads\"", host.Section("LobbyNavigation"));
            Assert.Equal(3, Count(host.Section("LobbyPlayerMenuInstaller"), "PlayerEntryPrefab(Clone)"));
        }

        // Picking the map that is already chosen confirms it (gamepad play is on): the picker closes at once, so its Select button is gone.
        [Fact]
        public void PickingTheChosenMapAgainClosesThePickerOnce()
        {
            Host host = OpenLobby();
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5");

            Assert.Contains("\nLobbyMapSettingsMenuInstaller\n", host.Dump());

            string log = PlayerLines.Run(host, FirstMap, "frames 5");

            string dump = host.Dump();
            Assert.DoesNotContain("\nLobbyMapSettingsMenuInstaller\n", dump);
            Assert.DoesNotContain("is not on stack", log);
            Assert.DoesNotContain("Debug/ExceptionDetector", dump);
            Assert.Contains("_mapNameHeader \"Duel\"", host.Section("LobbyNavigation"));
            Assert.Equal(2, Count(host.Section("LobbyPlayerMenuInstaller"), "PlayerEntryPrefab(Clone)"));
        }

        // Until its page is opened the map picker is hidden: its Select button is not there to click.
        [Fact]
        public void TheMapPickerIsHiddenUntilItsPageOpens()
        {
            Host host = OpenLobby();

            string output = Run(host, SelectMap, "frames 5");

            Assert.Contains("Nothing to click at 'LobbyMapSettingsMenuInstaller/SelectButton/_button'", output);
            Assert.DoesNotContain("Debug/ExceptionDetector", host.Dump());
        }

        // The map filters' Clear turns every filter off, which filters nothing: the list keeps all the maps.
        [Fact]
        public void ClearingTheMapFiltersKeepsEveryMapListed()
        {
            Host host = OpenLobby();
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", "click _clearButton/_button", "frames 5");

            string list = host.Section("LobbyMapSettingsMenuInstaller");
            Assert.DoesNotContain("[toggle on]", list);
            Assert.Equal(3, Count(list, "EntryPrefab(Clone)"));
            Assert.Contains("_text \"Lobby/MapSelect/RandomMapFormat(Wilds)\"", list);
        }

        [Fact]
        public void ChallengePageListsTheDuelMapAndConfirmSetsIt()
        {
            Host host = OpenLobby();

            Run(host, "click LobbyNavigation/_mapTypeMenu/_challengeMapsButton/_button", "frames 5");
            Assert.Contains("_nameText \"Duel\"", host.Section("LobbyNavigation"));
            Run(host, "click _challengeMapsMenu/_entryParent/_prefab(Clone)/_button/_button", "click _challengeMapsMenu/_confirmButton/_button", "frames 5");

            Assert.Contains("_mapNameHeader \"Duel\"", host.Section("LobbyNavigation"));
            Assert.Equal(2, Count(host.Section("LobbyPlayerMenuInstaller"), "PlayerEntryPrefab(Clone)"));
        }

        [Fact]
        public void RandomMapPageSetsTheChosenTemplate()
        {
            Host host = OpenLobby();

            Run(host, "click LobbyNavigation/_mapTypeMenu/_randomMapsButton/_button", "frames 10");
            Assert.Contains("_nameText \"Wilds\"", host.Section("LobbyNavigation"));
            Run(host, "click _randomMapMenu/_entryContainer/_entryPrefab(Clone)", "click LobbyNavigation/_randomMapMenu/_confirmButton/_button", "frames 5");

            Assert.Contains("_mapNameHeader \"Wilds\"", host.Section("LobbyNavigation"));
        }

        [Fact]
        public void MatchRulesChangeOnlyWhenApplied()
        {
            Host host = OpenLobby();
            const string Toggle = "_lobbyMapSettingsMenu/_container/_contentContainer/TogglePrefab(Clone)DisableRandomEvents/_toggle";

            // Reopened, the rules page shows the lobby's rules.
            Run(host, "click LobbyMapSettings/_changeMapSettingsButton/_button", "click " + Toggle, "click _lobbyMapSettingsMenu/_container/_cancelButton/_button", "click LobbyMapSettings/_changeMapSettingsButton/_button");
            Assert.Contains("_toggle [toggle off]", host.Section("LobbyMapSettings").Split("DisableRandomEvents")[1]);

            // A dropdown's item and a typed seed are kept too.
            Run(host, "click " + Toggle, "click LobbyMapSettings/_lobbyMapSettingsMenu/_container/_contentContainer/TextMeshDropdownPrefab(Clone)WielderCap/_dropdown", "click Item 3: 3",
                "type LobbyMapSettings/_lobbyMapSettingsMenu/_container/_contentContainer/TextMeshInputFieldPrefab(Clone)RandomSeed 1234",
                "click _lobbyMapSettingsMenu/_container/_applyButton/_button", "click LobbyMapSettings/_changeMapSettingsButton/_button");
            string rules = host.Section("LobbyMapSettings");
            Assert.Contains("_toggle [toggle on]", rules.Split("DisableRandomEvents")[1]);
            Assert.Contains("_captionText \"3\"", rules.Split("WielderCap")[1]);
            Assert.Contains("_inputField [input \"1234\"]", rules);
        }

        // The rules page's Apply button is there to click only while the page is open: it closes with the page.
        [Fact]
        public void AClosedRulesPagesApplyButtonIsNotThereToClick()
        {
            Host host = OpenLobby();
            Assert.Equal("Nothing to click at '_applyButton/_button'.", host.Execute("click _applyButton/_button"));
            Assert.Equal("", Run(host, "click LobbyMapSettings/_changeMapSettingsButton/_button", "click _applyButton/_button"));
            Assert.Equal("Nothing to click at '_applyButton/_button'.", host.Execute("click _applyButton/_button"));
        }

        // Each of the five rule dropdowns offers its rule's values; a picked value is kept once applied.
        [Fact]
        public void RuleDropdownsOfferTheirValuesAndKeepThePickedOne()
        {
            Host host = OpenLobby();
            const string Rules = "LobbyMapSettings/_lobbyMapSettingsMenu/_container/_contentContainer/TextMeshDropdownPrefab(Clone)";
            Run(host, "click LobbyMapSettings/_changeMapSettingsButton/_button", "click " + Rules + "HostileGrowthRate/_dropdown",
                "click Item 3: Lobby/MapSettings/HostileGrowthSpeed/Fast", "click _lobbyMapSettingsMenu/_container/_applyButton/_button", "click LobbyMapSettings/_changeMapSettingsButton/_button");
            Assert.Contains("_captionText \"Lobby/MapSettings/HostileGrowthSpeed/Fast\"", host.Section("LobbyMapSettings"));

            foreach (string rule in new[] { "ResourcesMultiplier", "DwellingMultiplier", "HostileInitialSize", "HostileGrowthRate", "InitialExploration" })
            {
                Run(host, "click " + Rules + rule + "/_dropdown");
            }
            Assert.Equal(5, Count(host.Dump(), "Item 2: Lobby/MapSettings/"));
        }

        [Fact]
        public void APlayerTakesATeamAndSetsItsFactionAndTheOtherTeamGetsAComputerPlayer()
        {
            Host host = OpenLobby();
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", FirstMap, SelectMap);
            // Not yet on a team, the local player is listed apart.
            Assert.Contains("\n    root\n      _nameText \"root\"", host.Section("LobbyPlayerMenuInstaller"));

            Run(host, TakeTeam, "click ContentParent/PlayerEntryPrefab(Clone)/_factionButton/_button", "click IconDropdown/_itemContainer/Arleon");
            Run(host, "click ContentParent/PlayerEntryPrefab(Clone)/_aiModeButton/_button", "click IconDropdown/_itemContainer/Challenging");

            string rows = host.Section("LobbyPlayerMenuInstaller");
            string[] row = rows.Split("PlayerEntryPrefab(Clone)");
            Assert.Contains("_factionButton\n        _button [button]\n        _text \"Factions/Arleon\"", row[1]);
            Assert.Contains("_nameText \"root\"", row[1]);
            Assert.DoesNotContain("_takeTeamButton", row[1]);
            // A player holds one team in a skirmish: the other offers no seat, only its computer player.
            Assert.DoesNotContain("_takeTeamButton", row[2]);
            Assert.Contains("_text \"Common/AiMode/Challenging\"", row[2]);
            Assert.DoesNotContain("\n    root\n", rows);
        }

        // Each team starts in a partnership of its own, which its row's partnership dropdown changes; in the game the lobby built, the computer's
        // team is this player's enemy, so a move onto its commander attacks it.
        [Fact]
        public void EachTeamStartsInItsOwnPartnershipSoTheComputersCommanderCanBeAttacked()
        {
            Host host = OpenLobby();
            const string Partnership = "click ContentParent/PlayerEntryPrefab(Clone)/_partnershipButton/_button#2";
            Run(host, TakeTeam, "click ContentParent/PlayerEntryPrefab(Clone)/_aiModeButton/_button", "click IconDropdown/_itemContainer/Challenging");
            Assert.Contains("_partnershipButton\n        _button [button]\n        _text \"1\"", host.Section("LobbyPlayerMenuInstaller"));

            // The second row's partnership button, pressed, holds the focus.
            Run(host, Partnership, "click IconDropdown/_itemContainer/Partnership0");
            Assert.Equal(2, Count(host.Section("LobbyPlayerMenuInstaller").Replace(" [focus]", ""), "_partnershipButton\n        _button [button]\n        _text \"0\""));

            Run(host, Partnership, "click IconDropdown/_itemContainer/Partnership1", "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space",
                "frames 10", "tile 5 5", "tile 5 15", "tile 5 15", "frames 300");
            Assert.Contains("_instructionsText \"Adventure/PreBattleMenu/StateAttackerPlaceTroops\"", host.Dump());
        }

        // A row's settings button opens the panel of its team's player settings, named after its player; the panel's close button hides it.
        [Fact]
        public void ARowsSettingsButtonShowsItsTeamsPlayerSettings()
        {
            Host host = OpenLobby();
            Run(host, TakeTeam, "click ContentParent/PlayerEntryPrefab(Clone)/_settingsButton/_button", "frames 2");

            string panel = host.Section("LobbyPlayerMenuInstaller").Split("PlayerSettingsMenu\n")[1];
            Assert.Contains("_subHeader \"root\"", panel);
            Assert.Contains("\"Lobby/PlayerSettingsMenu/TroopProductionMultiple\"\n      TextMeshPrefab(Clone)1.00 \"1.00\"", panel);
            Assert.Contains("Lobby/PlayerSettingsMenu/DefaultSettings", panel);

            Run(host, "click PlayerSettingsMenu/_closeButton/_button", "frames 2");
            Assert.DoesNotContain("Lobby/PlayerSettingsMenu/Header", host.Dump());
        }

        // The starting commander picked in a row is the team's in the game that the lobby builds: it stands at the map's place for it.
        [Fact]
        public void TheCommanderPickedInARowIsTheTeamsInTheGame()
        {
            Host host = OpenLobby();
            Run(host, TakeTeam, "click ContentParent/PlayerEntryPrefab(Clone)/_factionButton/_button", "click IconDropdown/_itemContainer/Arleon",
                "click ContentParent/PlayerEntryPrefab(Clone)/_wielderButton/_button", "click IconDropdown/_itemContainer/Rowan",
                "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 10", "tile 6 5", "frames 5");

            Assert.Contains("NameText \"Wielders/Rowan\"", host.Section("AdventureHUDInstaller"));
        }

        [Fact]
        public void StartIsOpenOnceThePlayerHoldsATeamAndBuildsTheAdventureThroughTheLoadingScreen()
        {
            Host host = OpenLobby();
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", FirstMap, SelectMap);
            Assert.Contains("StartGameButton\n    _button [button, disabled]", host.Dump());

            Run(host, TakeTeam);
            Assert.Contains("StartGameButton\n    _button [button]", host.Dump());
            Run(host, "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200");

            string dump = host.Dump();
            Assert.Contains("AdventureHUDInstaller", dump);
            Assert.Contains("_loadingText \"Common/LoadingMenu/PressAnyKeyToContinue\"", dump);
            Assert.DoesNotContain("LobbyNavigation", dump);
            Assert.DoesNotContain("Debug/ExceptionDetector", dump);
            // One human team has no turn timer.
            Assert.DoesNotContain("\nAdventureTurnTimerHUD\n", dump);
        }

        [Fact]
        public void HotseatSeatsTwoHumansOnThisMachineAndStartsWithBoth()
        {
            Host host = OpenLobby("HotseatButton");
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", FirstMap, SelectMap);

            Run(host, TakeTeam, TakeTeam);
            string[] row = host.Section("LobbyPlayerMenuInstaller").Split("PlayerEntryPrefab(Clone)");
            Assert.Contains("_nameText \"root\"", row[1]);
            Assert.Contains("_nameText \"root\"", row[2]);
            Assert.DoesNotContain("_aiModeButton", row[2]);

            Run(host, "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 60");
            string dump = host.Dump();
            Assert.Contains("AdventureHUDInstaller", dump);
            // The turn timer stays with two human teams.
            Assert.Contains("\nAdventureTurnTimerHUD\n", dump);
        }

        // In hotseat both human teams play on this machine: End Turn hands control to the second team, whose commander is picked on the map, and back.
        [Fact]
        public void HotseatEndTurnHandsControlToTheOtherHumanTeamAndBack()
        {
            Host host = OpenLobby("HotseatButton");
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", FirstMap, SelectMap, TakeTeam, TakeTeam,
                "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 60");

            Run(host, "click EndTurnHUDInstaller/EndTurnButton", "frames 60", "tile 5 15", "frames 5");
            Assert.Contains("NameText \"Commanders/Commander10/Name\"", host.Section("AdventureHUDInstaller"));

            Run(host, "click EndTurnHUDInstaller/EndTurnButton", "frames 60", "tile 5 5", "frames 5");
            Assert.Contains("NameText \"Commanders/Commander00/Name\"", host.Section("AdventureHUDInstaller"));
        }

        // Two human teams on this machine: the host's end-turn HUD offers the multiplayer match rules, whose menu opens with its rules and closes.
        [Fact]
        public void TheEndTurnHudOfAHotseatGameOpensTheMultiplayerMatchRules()
        {
            Host host = OpenLobby("HotseatButton");
            Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", FirstMap, SelectMap, TakeTeam, TakeTeam,
                "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 60");
            Assert.DoesNotContain("_quickbattleDropdown", host.Dump());

            Run(host, "click EndTurnHUDInstaller/MultiplayerOptionsButtons0/_button", "frames 30");
            string menu = host.Section("AdventureHUDInstaller").Split("      MultiplayerSettingsMenu\n")[1];
            Assert.Contains("_captionText \"Lobby/MapSettings/ForceQuickBattleSetting/None\"", menu);
            Assert.Contains("_turnTimesToggle\n          _toggle [toggle off]", menu);

            Run(host, "click MultiplayerSettingsMenu/_closeButton/_button", "frames 5");
            Assert.DoesNotContain("_quickbattleDropdown", host.Dump());
        }

        // A joined lobby is loaded through the loading screen; a bad invite there leaves the game and shows LobbyNotFound until it is
        // confirmed, and the confirm leaves the lobby.
        [Fact]
        public void AnInviteToAnUnknownGameFromAJoinedLobbyShowsLobbyNotFoundUntilConfirmed()
        {
            Host host = new Host();
            host.Frames(2);
            Run(host, "accept-multiplayer-invite \"--lbId=FRIDAY01 --reg=UnitedStates\"", "frames 200", "accept-multiplayer-invite \"--lbId=NOPE --reg=UnitedStates\"", "frames 300");

            string popup = host.Section("PopupMenuInstaller");
            Assert.Contains("MessageText \"Networking/Error/LobbyNotFound\"", popup);
            Assert.DoesNotContain("Lobby/HostDisconnected", popup);

            string dump = host.DumpAfter("click PopupMenuInstaller/ContainerTransform/PositiveButton/_button", "frames 200");
            Assert.DoesNotContain("LobbyNavigation", dump);
            Assert.DoesNotContain("Debug/ExceptionDetector", dump);
        }
    }
}
