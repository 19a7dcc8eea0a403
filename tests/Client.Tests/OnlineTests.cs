using System.Linq;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class OnlineTests
    {
        // Runs the input lines in turn; returns what they print, with the console's log.
        private static string Run(Host host, params string[] lines) => PlayerLines.Run(host, lines);

        // The main menu's multiplayer button opens the list of the lobby server's games.
        private static Host OpenGameList()
        {
            Host host = new Host();
            host.Frames(2);
            Run(host, "click MainMenuInstaller/MultiplayerButton/_button", "frames 10");
            return host;
        }

        [Fact]
        public void GameListShowsTheListedGameAndJoinsThePickedOneAsAClient()
        {
            Host host = OpenGameList();
            string list = host.Dump();
            Assert.Contains("_nameText \"Friday game\"", list);
            Assert.Contains("_playerInfoText \"1/<low>4</low>\"", list);

            Run(host, "click EntryParent/EntryPrefab(Clone)/_button/_button", "click GameListMenuInstaller/JoinButton/_button", "frames 200");

            // The joined lobby: the host's game, whose start is the host's, with this player not yet on a team.
            string dump = host.Dump();
            Assert.Contains("LobbyNavigation", dump);
            Assert.DoesNotContain("StartGameButton", dump);
            Assert.Contains("\n    root\n      _nameText \"root\"", dump);
        }

        [Fact]
        public void JoinByCodeJoinsTheListedGameAndAnUnknownCodeShowsLobbyNotFound()
        {
            Host host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField NOPE", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 10");
            Assert.Contains("MessageText \"Networking/Error/LobbyNotFound\"", host.Dump());

            host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField FRIDAY01", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 200");
            string dump = host.Dump();
            Assert.Contains("LobbyNavigation", dump);
            Assert.DoesNotContain("StartGameButton", dump);
        }

        // Joined, the listed game holds two players; left again, one.
        [Fact]
        public void LeavingAJoinedListedGameFreesItsSeat()
        {
            Host host = OpenGameList();
            Assert.Contains("Skirmish (2/4)", Run(host, "click EntryParent/EntryPrefab(Clone)/_button/_button", "click GameListMenuInstaller/JoinButton/_button", "frames 200"));
            Run(host, "click LobbyNavigation/_commonBackButton/_button", "frames 60", "click MainMenuInstaller/MultiplayerButton/_button", "frames 10");

            Assert.Contains("_playerInfoText \"1/<low>4</low>\"", host.Dump());
        }

        // The host of the joined listed game takes the other team and starts the game: this client enters the adventure of that lobby, on its own team.
        [Fact]
        public void TheHostStartingAJoinedListedGameBringsThisClientIntoItsAdventure()
        {
            Host host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField FRIDAY01", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 200", TakeTeam, "remote-take-team");

            Assert.Contains("The host starts the game.", Run(host, "remote-start", "frames 300", "key Space", "frames 30"));
            string dump = host.Dump();
            Assert.Contains("AdventureHUDInstaller", dump);
            Assert.DoesNotContain("LobbyNavigation", dump);
            Assert.Contains("_nameText \"Team 1\"\n          _currentTurnMarker\n        _entryPrefab(Clone)\n          _nameText \"Team 2\"", dump);
            Assert.Contains("EndTurnButton\n        _button [button]\n", dump);
        }

        // This client holds no team when the host starts: it is sent away, and the message saying so stays until confirmed instead of the adventure.
        [Fact]
        public void AJoinedClientWithoutATeamIsSentAwayWhenTheHostStarts()
        {
            Host host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField FRIDAY01", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 200", "remote-start", "frames 300");

            string dump = host.Dump();
            Assert.Contains("HeaderText \"Lobby/LobbyPlayerMenu/Kicked/Title\"", host.Section("PopupMenuInstaller"));
            Assert.DoesNotContain("AdventureHUDInstaller", dump);
        }

        [Fact]
        public void QuickJoinJoinsTheOpenGameAndHostListsANewGameThisPlayerHosts()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/QuickJoinButton/_button", "frames 200");
            string joined = host.Dump();
            Assert.Contains("LobbyNavigation", joined);
            Assert.DoesNotContain("StartGameButton", joined);

            host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200");
            Assert.Contains("StartGameButton", host.Dump());
            // Back on the list, the hosted game is listed beside the other player's.
            Run(host, "click LobbyNavigation/_commonBackButton/_button", "frames 60", "click MainMenuInstaller/MultiplayerButton/_button", "frames 10");
            Assert.Equal(2, host.Dump().Split("EntryPrefab(Clone)").Length - 1);
        }

        [Fact]
        public void AnInviteToTheListedGameJoinsIt()
        {
            Host host = new Host();
            host.Frames(2);

            Run(host, "accept-multiplayer-invite \"--lbId=FRIDAY01 --reg=UnitedStates\"", "frames 300");

            string dump = host.Dump();
            Assert.Contains("LobbyNavigation", dump);
            Assert.DoesNotContain("StartGameButton", dump);
        }

        [Fact]
        public void RichPresenceFollowsThePlayerFromTheLobbyIntoTheAdventure()
        {
            Host host = new Host();
            host.Frames(2);

            string lobby = Run(host, "click MainMenuInstaller/SkirmishButton/_button", "frames 30");
            Assert.Contains("Discord activity: RichPresence/Details/InSkirmishLobby | Skirmish", lobby);
            Assert.Contains("Steam rich presence steam_display: Skirmish - RichPresence/Details/InSkirmishLobby", lobby);

            string adventure = Run(host, "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", "click LevelContainer/EntryPrefab(Clone)/_button/_button",
                "click LobbyMapSettingsMenuInstaller/SelectButton/_button", "click ContentParent/PlayerEntryPrefab(Clone)/_takeTeamButton/_button",
                "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 10");
            Assert.Contains("Discord activity: Duel | PlayingSinglePlayer", adventure);
        }

        [Fact]
        public void PauseMenuQuitAbandonsTheGameAndReturnsToTheMainMenu()
        {
            Host host = new Host("Battle");
            Run(host, "frames 2", "key Escape", "frames 2");
            Assert.Contains("_text \"Pause/MainMenu\"", host.Dump());

            Run(host, "click QuitToMainMenuButton/_button", "frames 120");

            string dump = host.Dump();
            Assert.Contains("MainMenuSceneInstaller", dump);
            Assert.DoesNotContain("BattleViewInstaller", dump);
        }

        private const string TakeTeam = "click ContentParent/PlayerEntryPrefab(Clone)/_takeTeamButton/_button";
        private const string Ready = "click LobbyMenuButtonsInstaller/SetReadyButton/_button";
        // The partner's team joins this player's partnership.
        private static readonly string[] Partners = { "click ContentParent/PlayerEntryPrefab(Clone)/_partnershipButton/_button#2", "click IconDropdown/_itemContainer/Partnership0" };

        // A hosted online game: another player joins its lobby (through the network stand-in's console command) and takes the second team, this
        // player the first, and both are ready; after the given lobby lines, Start builds the adventure of the two human teams.
        private static Host AdventureWithPartner(params string[] lobby)
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200", "remote-join Partner", TakeTeam, "remote-take-team", "remote-ready", Ready);
            Run(host, lobby);
            Run(host, "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 10");
            return host;
        }

        private static int Count(string text, string part) => text.Split(part).Length - 1;

        // With co-op pings off, neither this player's right click on the minimap nor the partner's ping shows.
        [Fact]
        public void MinimapPingIsNotSentWhenCoopPingsAreOff()
        {
            Host host = AdventureWithPartner(Partners);

            Run(host, "click MinimapHUDInstaller/transform right", "remote-ping 3 4", "frames 1");

            Assert.DoesNotContain("PartnerPing(Clone)", host.Dump());
        }

        // With co-op pings on, a right click on the minimap goes out to the partnership (this player's own team too) and the partner's ping comes in: both show on the minimap.
        [Fact]
        public void MinimapPingComesBackAsPartnerPingWhenCoopPingsAreOn()
        {
            Host host = AdventureWithPartner(Partners.Append("set-gameconfig co-op.enableMiniMapPings true").ToArray());

            Run(host, "click MinimapHUDInstaller/transform right", "frames 1");
            Assert.Equal(1, Count(host.Dump(), "PartnerPing(Clone)"));
            Assert.Contains("Sent to clients 0, 1.", Run(host, "remote-ping 3 4", "frames 1"));
            Assert.Equal(2, Count(host.Dump(), "PartnerPing(Clone)"));
        }

        // A player joining the hosted lobby tells the host its cross-play realms and is answered; the lobby lists it among the unassigned players until it
        // takes a team, and drops it when it leaves.
        [Fact]
        public void APlayerJoiningTheHostedLobbyIsSyncedListedApartUntilItTakesATeamAndDroppedWhenItLeaves()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200");

            string output = Run(host, "remote-join Partner", "frames 5");

            Assert.Contains("Partner joined as client 1; host's answer to its join: lobby settings changed: False", output);
            Assert.Contains("    Partner\n      _nameText \"Partner\"", host.Dump());

            // It takes the first open team: its row names it, and it is no longer listed apart.
            Assert.Contains("Client 1 takes team 1.", Run(host, "remote-take-team", "frames 5"));
            string rows = host.Section("LobbyPlayerMenuInstaller");
            Assert.Contains("PlayerEntryPrefab(Clone)\n      _colorController\n      _factionController\n      _nameText \"Partner\"", rows);
            Assert.DoesNotContain("    Partner\n", rows);

            // Its leaving drops it from the lobby and frees its team.
            Run(host, "remote-leave", "frames 5");
            Assert.DoesNotContain("_nameText \"Partner\"", host.Dump());
        }

        // A hosted lobby is an online one: it shows its game code and, once this player holds a team, its Ready button; the presence is the online
        // lobby's with its party; leaving with another player in it asks first.
        [Fact]
        public void AHostedLobbyShowsItsCodeAndReadyButtonAndAsksBeforeLeavingAnotherPlayer()
        {
            Host host = OpenGameList();
            string output = Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200", "remote-join Partner", TakeTeam, "frames 2");

            string buttons = host.Section("LobbyMenuButtonsInstaller");
            Assert.Contains("SetReadyButton\n    _button [button]", buttons);
            Assert.Matches("GameCodeInputField\n    _inputField \\[input \"[0-9A-F]{8}\"\\]", buttons);
            Assert.Contains("Discord activity: RichPresence/Details/InOnlineLobby | Skirmish (2/8)", output);
            Assert.Matches("join string --lbId=[0-9A-F]{8} --reg=", output);

            Run(host, "click LobbyNavigation/_commonBackButton/_button", "frames 5");
            Assert.Contains("Lobby/MultiplayerLeaveConfirmation", host.Dump());
        }

        // The hosted lobby's rules tooltip shows its online settings and its turn timers in side panels beside its body, once they have faded in.
        [Fact]
        public void TheHostedLobbysRulesTooltipShowsItsOnlineSettingsAndTurnTimersInSidePanels()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200", "hover LobbyMapSettings/_changeMapSettingsButton", "frames 60");

            string tooltip = host.Section("WidgetTooltip");
            Assert.Contains("_titleText \"<color=#D8C7A0>Lobby/MapSettings/OnlineSettings</color>\"\n", tooltip);
            Assert.Contains("_titleText \"<color=#D8C7A0>Lobby/MapSettings/TurnTimers</color>\"\n", tooltip);
        }

        // A new map undoes the teams' readiness: the host's Ready button is back and Start waits for the partner to be ready again.
        [Fact]
        public void ChangingTheMapOfAHostedLobbyResetsReadiness()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200", "remote-join Partner", TakeTeam, "remote-take-team", "remote-ready", Ready,
                "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5", "click LobbyMapSettingsMenuInstaller/SortPlayersButton/_button",
                "click LobbyMapSettingsMenuInstaller/SortPlayersButton/_button", "click LevelContainer/EntryPrefab(Clone)/_button/_button",
                "click LobbyMapSettingsMenuInstaller/SelectButton/_button", "frames 5", Ready);

            string buttons = host.Section("LobbyMenuButtonsInstaller");
            Assert.Contains("SetNotReadyButton\n    _button [button]", buttons);
            Assert.Contains("StartGameButton\n    _button [button, disabled]", buttons);
        }

        // The host of a joined game leaves its lobby: the host-disconnect message shows, and its confirm leads to the main menu.
        [Fact]
        public void HostLeavingAJoinedLobbyShowsItsMessageWhoseConfirmLeadsToTheMainMenu()
        {
            Host host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField FRIDAY01", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 200", "remote-leave", "frames 5");
            Assert.Contains("HeaderText \"Lobby/HostDisconnected/Header\"", host.Section("PopupMenuInstaller"));

            string dump = host.DumpAfter("click PopupMenuInstaller/ContainerTransform/PositiveButton/_button", "frames 120");
            Assert.Contains("MainMenuSceneInstaller", dump);
            Assert.DoesNotContain("LobbyNavigation", dump);
        }

        // The host of a joined listed game leaves the adventure it started: the host-disconnect message is up only until this client takes over as host
        // from its own state, a frame later, so another player can join the game it hosts.
        [Fact]
        public void HostLeavingAStartedGameLetsTheClientHostFromItsOwnState()
        {
            Host host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField FRIDAY01", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 200", TakeTeam, "remote-take-team",
                "remote-start", "frames 300", "key Space", "frames 30");

            Assert.Contains("Client 0 left the game.", Run(host, "remote-leave"));
            Assert.DoesNotContain("Common/HostDisconnectMenu/Title", host.Section("BlockingSystemMessageMenuInstaller"));

            string output = Run(host, "frames 2", "remote-join Second");
            Assert.Contains("Second joined as client 2", output);
            Assert.DoesNotContain("Mismatch", output);
        }

        // The lobby's Start builds an adventure of two human teams, each held by its player's client: the online players panel lists both as connected,
        // and the partner as disconnected once it has left.
        [Fact]
        public void OnlinePlayersPanelListsTheTwoHumanTeamsAndThePartnerDisconnectedOnceItLeft()
        {
            Host host = AdventureWithPartner();
            const string Connected = "_statusText \"Common/ClientDisconnectMenu/Entry/Connected\"";

            string panel = host.DumpAfter("adv-show-online-client-menu", "frames 2").Split("OnlineClientStatusMenu(Clone)")[1].Split("    EntryParent\n")[1];
            Assert.Equal(2, Count(panel, Connected));
            Assert.Contains("_nameText \"Team 2\"", panel);

            Run(host, "click OnlineClientStatusMenu(Clone)/CloseButton/_button", "remote-leave", "frames 1");
            panel = host.DumpAfter("adv-show-online-client-menu", "frames 2").Split("OnlineClientStatusMenu(Clone)")[1].Split("    EntryParent\n")[1];
            Assert.Equal(1, Count(panel, Connected));
            Assert.Contains("_nameText \"Team 2\"", panel.Split(Connected)[1]);
            Assert.Contains("_statusText \"Common/ClientDisconnectMenu/Entry/Disconnected\"", panel);
        }

        // Both clients have the game's state when the lobby's Start built it: no desync holds the map back, this player ends its turn and the partner's comes.
        [Fact]
        public void InTheGameTheLobbysStartBuiltThisPlayerEndsItsTurnAndThePartnersTurnEndsTheRound()
        {
            Host host = AdventureWithPartner();
            Assert.Contains("EndTurnButton\n        _button [button]\n", host.Dump());

            Run(host, "click EndTurnHUDInstaller/EndTurnButton", "frames 30");
            Assert.Contains("_nameText \"Team 2\"\n          _currentTurnMarker", host.Dump());
            Assert.Contains("Team 2 ends its turn.", Run(host, "remote-end-turn", "frames 30"));
            Assert.Contains("_roundTexts0 \"Adventure/TeamQueueHUD/RoundLabel(<color=#FFFFFF>2</color>)\"", host.Dump());
        }

        [Fact]
        public void PartnersCursorShowsWithItsTeamsNameWhenInputSpectatingIsAllowed()
        {
            Host host = AdventureWithPartner(Partners.Append("set-gameconfig co-op.allowInputSpectating true").ToArray());

            Run(host, "remote-cursor 5 6", "frames 1");

            string dump = host.Dump();
            Assert.Equal(1, Count(dump, "_entryPrefab(Clone)\n    _canvasGroup\n    _textMesh"));
            Assert.Contains("InputSpectatingView\n  _entryPrefab(Clone)\n    _canvasGroup\n    _textMesh \"Team 2\"", dump);
        }

        // A hosted online game whose host turns turn timers on (five seconds each turn) in the adventure's multiplayer rules: from the next round, its
        // adventure counts the host's synced time down, and when it runs out the turn passes to the partner as the end-turn button would pass it.
        [Fact]
        public void AdventureTurnTimerCountsTheHostsSyncedTimeDownAndItsEndPassesTheTurn()
        {
            Host host = AdventureWithPartner();
            Run(host, "click EndTurnHUDInstaller/MultiplayerOptionsButtons0/_button", "frames 30", "click MultiplayerSettingsMenu/_turnTimesToggle/_toggle",
                "type MultiplayerSettingsMenu/_advTurnTimeBase/_secondsField 5", "click MultiplayerSettingsMenu/_closeButton/_button",
                "click EndTurnHUDInstaller/EndTurnButton", "frames 30", "remote-end-turn", "frames 30");
            Assert.Contains("AdventureTurnTimerHUD\n  _timerText \"00:05\"", host.Dump());

            Run(host, "frames 120");
            Assert.Contains("AdventureTurnTimerHUD\n  _timerText \"00:03\"", host.Dump());
            Assert.Contains("_nameText \"Team 1\"\n          _currentTurnMarker", host.Dump());

            Run(host, "frames 200");
            Assert.Contains("_nameText \"Team 2\"\n          _currentTurnMarker", host.Dump());
        }

        // A battle turn's ninety seconds run out: the turn passes as the end-turn button passes it, and the new turn's timer starts again, so
        // the timer shows no more.
        [Fact]
        public void ABattleTurnWhoseTimeRunsOutPasses()
        {
            Host host = new Host("Battle");
            Run(host, "frames 5470");
            Assert.Contains("BattleTurnTimerHUD\n  _timerText \"00:02\"", host.Dump());

            Assert.Contains("ShowCurrentTroop -> ShowCurrentTroop", Run(host, "frames 150"));
            Assert.DoesNotContain("BattleTurnTimerHUD\n  _timerText", host.Dump());
        }

        // A save loaded from the pause menu while this player hosts an online game is hosted anew: the adventure gives way to the loaded game's
        // lobby, which lists this player and the partner, and whose Start goes on with the saved adventure.
        [Fact]
        public void LoadingASaveWhileHostingAnOnlineGameOpensTheLobbyOfTheLoadedGameWhoseStartGoesOnWithIt()
        {
            Host host = AdventureWithPartner();
            Run(host, "key Escape", "frames 2", "click PauseMenuInstaller/ContainerTransform/SaveGameButton", "frames 2",
                "type SaveLoadGameMenuInstaller/ContainerTransform/NameInputField Together", "click SaveLoadGameMenuInstaller/ContainerTransform/SaveButton", "frames 2");
            // After the save the first commander moves away.
            Run(host, "adv-teleport 18 8 8", "frames 30");
            Assert.Contains("Commander 18 [at (8.00, 0.00, 8.00)]", host.Dump());

            Run(host, "key Escape", "frames 2", "click PauseMenuInstaller/ContainerTransform/LoadGameButton", "frames 3", "click EntryPrefab(Clone)", "frames 200");

            string dump = host.Dump();
            Assert.DoesNotContain("AdventureHUDInstaller", dump);
            Assert.Contains("StartGameButton", dump);
            string players = host.Section("LobbyPlayerMenuInstaller");
            Assert.Contains("_nameText \"root\"", players);
            Assert.Contains("_nameText \"Partner\"", players);

            Run(host, "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200", "key Space", "frames 10");
            dump = host.Dump();
            Assert.Contains("AdventureHUDInstaller", dump);
            Assert.Contains("Commander 18 [at (5.00, 0.00, 5.00)]", dump);
            Assert.DoesNotContain("Debug/ExceptionDetector", dump);
        }

        [Fact]
        public void ThePartnersNameOpensItsContextMenuAndAReportIsRefusedWhileTheBuildSettingsStayEncrypted()
        {
            Host host = AdventureWithPartner();
            Run(host, "click KingdomInformationHUDInstaller/PlayerButton/_button", "frames 30");
            // This player's own name offers nothing.
            Assert.Contains("_nameButton\n            _button [button, disabled]", host.Dump());

            Run(host, "click playerMenuEntryPrefab(Clone)/_nameButton/_button#2", "frames 5");
            string menu = host.Section("PlatformUserMenu");
            Assert.Contains("_buttonLabel \"Common/PlatformUserMenu/MuteLocally\"", menu);
            Assert.Contains("_buttonLabel \"Common/PlatformUserMenu/BlockLocally\"", menu);

            Run(host, "click userButtonEntry(Clone)/_button/_button#3", "frames 30");
            Assert.Contains("_playerName \"Common/ReportPlayerPopup/PlayerPrefix(<color=#FFFFFF>Partner</color>)\"", host.Section("ReportPlayerPopup"));
            string output = Run(host, "click ReportPlayerPopup/_reasonDropdown/_dropdown", "click Item 2: Common/ReportPlayerPopup/Reason/Spam",
                "type ReportPlayerPopup/_reasonInputText Sends the same line each turn", "click ReportPlayerPopup/_confirmButton/_button", "frames 5");

            Assert.Contains("NotSupportedException: Encrypted build settings are not decoded in this build.", output);
            Assert.DoesNotContain("Sending player report", output);
            Assert.DoesNotContain("\nReportPlayerPopup\n", host.Dump());
        }

        // In an online game (hosted, going on in the adventure with the partner on the second team) each turn of this player's team begins with the
        // new-round popup, which waits for its confirm: at the start, and again once the partner has ended its turn and the next round begins.
        [Fact]
        public void NewRoundPopupOpensAtEachTurnOfThisPlayersTeamInAnOnlineGame()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200", "load Adventure", "frames 30", "remote-join Partner");
            Assert.Contains("NewRoundPopupPrefab(Clone)\n    _canvasGroup\n    _strictConfirmButton", host.Dump());
            Run(host, "click NewRoundPopupPrefab(Clone)/_strictConfirmButton", "frames 5");
            Assert.DoesNotContain("NewRoundPopupPrefab(Clone)", host.Dump());

            // The partner's turn brings none.
            Run(host, "click EndTurnHUDInstaller/EndTurnButton", "frames 60");
            Assert.DoesNotContain("NewRoundPopupPrefab(Clone)", host.Dump());

            Assert.Contains("Team 2 ends its turn.", Run(host, "remote-end-turn", "frames 30"));
            string dump = host.Dump();
            Assert.Contains("_roundTexts0 \"Adventure/TeamQueueHUD/RoundLabel(<color=#FFFFFF>2</color>)\"", dump);
            Assert.Contains("NewRoundPopupPrefab(Clone)", dump);
        }

        // The partner leaves: the client-disconnect menu names its team as disconnected, and setting it to the computer closes the menu and leaves one human team.
        [Fact]
        public void AClientLeavingLetsTheHostTurnItsTeamIntoAnAi()
        {
            Host host = AdventureWithPartner();
            Run(host, "remote-leave", "frames 1");
            Assert.Contains("_nameText \"Common/ClientDisconnectMenu/Entry/NameFormat(Team 2, Common/ClientDisconnectMenu/Entry/Disconnected)\"", host.Dump());

            Run(host, "click ClientDisconnectMenuInstaller/ContainerCanvasGroup/EntryParent/EntryPrefab(Clone)/_buttonContainer/_setAIButton/_button", "frames 1", "adv-show-online-client-menu", "frames 2");

            string dump = host.Dump();
            Assert.DoesNotContain("ClientDisconnectMenu/Entry/NameFormat", dump);
            Assert.Contains("_nameText \"Team 1\"", dump);
            Assert.DoesNotContain("_teamIdText \"2\"", dump);
        }

        // Closed, the client-disconnect menu shows nothing: its quit button is not there to leave the game by.
        [Fact]
        public void TheClosedClientDisconnectMenuOffersNoQuitButton()
        {
            Host host = Starts.Adventure();

            string output = Run(host, "click ClientDisconnectMenuInstaller/QuitButton/_button", "frames 60");

            Assert.Contains("Nothing to click at 'ClientDisconnectMenuInstaller/QuitButton/_button'", output);
            Assert.Contains("AdventureHUDInstaller", host.Dump());
        }

        // Only the team whose player left offers its kill and computer-player buttons: this player's own team, still played, offers none.
        [Fact]
        public void OnlyTheDisconnectedTeamsRowOffersItsDecisions()
        {
            Host host = AdventureWithPartner();
            Run(host, "remote-leave", "frames 1");

            string rows = host.Section("ClientDisconnectMenuInstaller").Split("EntryParent\n")[1].Split("\n    EntryPrefab\n")[0];
            Assert.StartsWith("      EntryPrefab(Clone)\n        _nameText \"Common/ClientDisconnectMenu/Entry/NameFormat(Team 1, Common/ClientDisconnectMenu/Entry/Connected)\"\n", rows);
            Assert.Equal(1, Count(rows, "_killTeamButton"));
        }
    }
}
