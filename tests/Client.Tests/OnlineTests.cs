using System.Linq;
using EnginePlayer;
using Fennelia.Networking;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.SocialPlatforms;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class OnlineTests
    {
        private static T Project<T>() => ProjectContext.Instance.Container.Resolve<T>();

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

        private static void RunUntil(Host host, System.Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                host.Frames(1);
            }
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

        // The hosted adventure with another player on its second team: the remote player joins through the stand-in's console command.
        private static Host AdventureWithPartner(params string[] config)
        {
            Host host = new Host();
            host.Frames(2);
            Run(host, config);
            Run(host, "load Adventure", "frames 22", "remote-join Partner");
            return host;
        }

        private static int Count(string text, string part) => text.Split(part).Length - 1;

        // With co-op pings off, neither this player's right click on the minimap nor the partner's ping shows.
        [Fact]
        public void MinimapPingIsNotSentWhenCoopPingsAreOff()
        {
            Host host = AdventureWithPartner();

            Run(host, "click MinimapHUDInstaller/transform right", "remote-ping 3 4", "frames 1");

            Assert.DoesNotContain("PartnerPing(Clone)", host.Dump());
        }

        // With co-op pings on, a right click on the minimap goes out to the partnership (this player's own team too) and the partner's ping comes in: both show on the minimap.
        [Fact]
        public void MinimapPingComesBackAsPartnerPingWhenCoopPingsAreOn()
        {
            Host host = AdventureWithPartner("set-gameconfig co-op.enableMiniMapPings true");

            Run(host, "click MinimapHUDInstaller/transform right", "frames 1");
            Assert.Equal(1, Count(host.Dump(), "PartnerPing(Clone)"));
            Assert.Contains("Sent to clients 0, 1.", Run(host, "remote-ping 3 4", "frames 1"));
            Assert.Equal(2, Count(host.Dump(), "PartnerPing(Clone)"));
        }

        // A player joining the hosted lobby tells the host its cross-play realms and is answered; the lobby lists it among the unassigned players until it leaves.
        [Fact]
        public void APlayerJoiningTheHostedLobbyIsSyncedAndListedUntilItLeaves()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200");

            string output = Run(host, "remote-join Partner", "frames 5");

            Assert.Contains("Partner joined as client 1; host's answer to its join: lobby settings changed: False", output);
            Assert.Contains("    Partner\n      _nameText \"Partner\"", host.Dump());

            // Its leaving drops it from the lobby.
            Run(host, "remote-leave", "frames 5");
            Assert.DoesNotContain("_nameText \"Partner\"", host.Dump());
        }

        // The host of a joined game leaves its started adventure: the host-disconnect message shows and this client takes over as host, so another player can join it.
        [Fact]
        public void HostLeavingAStartedGameShowsItsMessageAndTheClientHostsFromItsOwnState()
        {
            Host host = OpenGameList();
            Run(host, "type GameListMenuInstaller/JoinCodeInputField FRIDAY01", "click GameListMenuInstaller/JoinCodeButton/_button", "frames 200", "load Adventure", "frames 30");

            Assert.Contains("Client 0 left the game.", Run(host, "remote-leave"));

            Assert.Contains("BlockingSystemMessageMenuInstaller\n  HeaderText \"Common/HostDisconnectMenu/Title\"", host.Dump());
            string output = Run(host, "frames 2", "remote-join Second");
            Assert.Contains("Second joined as client 2", output);
            Assert.DoesNotContain("Mismatch", output);
        }

        [Fact]
        public void OnlinePlayersPanelListsTheHumanTeams()
        {
            Host host = new Host();
            host.Frames(2);
            host.Load("Adventure");
            host.Frames(2);

            host.Execute("adv-show-online-client-menu");
            host.Frames(2);

            var entries = host.Find("OnlineClientStatusMenu(Clone)/EntryParent").transform.Cast<UnityEngine.Transform>().ToList();
            Assert.Equal("Team 1", Assert.Single(entries).Find("_nameText").GetComponent<SongsOfConquest.Client.UI.UITextMesh>().Text);
            host.Click("OnlineClientStatusMenu(Clone)/CloseButton/_button");
            host.Frames(1);
            Assert.Null(host.Find("OnlineClientStatusMenu(Clone)/Root"));
            Assert.Empty(host.Find("OnlineClientStatusMenu(Clone)/EntryParent").transform.Cast<UnityEngine.Transform>());
        }

        [Fact]
        public void PartnersCursorShowsWithItsTeamsNameWhenInputSpectatingIsAllowed()
        {
            Host host = AdventureWithPartner("set-gameconfig co-op.allowInputSpectating true");

            Run(host, "remote-cursor 5 6", "frames 1");

            string dump = host.Dump();
            Assert.Equal(1, Count(dump, "_entryPrefab(Clone)\n    _canvasGroup\n    _textMesh"));
            Assert.Contains("InputSpectatingView\n  _entryPrefab(Clone)\n    _canvasGroup\n    _textMesh \"Team 2\"", dump);
        }

        // A hosted online game with turn timers on (a minute each turn) and another player joined: its adventure counts the host's synced time down.
        [Fact]
        public void AdventureTurnTimerShowsTheHostsSyncedTimeLeftWithTwoHumanTeams()
        {
            Host host = OpenGameList();
            Run(host, "click GameListMenuInstaller/HostButton/_button", "frames 200", "remote-join Partner", "click TogglePrefab(Clone)TurnTimers/_toggle",
                "type TimeInputFieldPrefab(Clone)AdvTurnTimeBase/_minutesField 1", "click _mapSettingsMenu/_applyButton/_button", "load Adventure", "frames 60");
            Assert.Contains("AdventureTurnTimerHUD\n  _timerText \"01:00\"", host.Dump());

            Run(host, "frames 120");
            Assert.Contains("AdventureTurnTimerHUD\n  _timerText \"00:58\"", host.Dump());
        }

        [Fact]
        public void HostingALoadedSaveOpensTheLobbyOfTheLoadedGame()
        {
            Host host = new Host();
            host.Frames(2);
            IGame game = null;
            Project<ILavaNetManager>().JoinOnlineRandomOrCreateGame((int)GameMode.MultiPlayer).Wait(x => game = x.value);

            SongsOfConquest.Client.Menu.Online.AOHostOnlineGame.HostGame(UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<SongsOfConquest.Client.Menu.IMenuSystem>(), game, new SongsOfConquest.Client.Menu.Online.HostOnlineGameSettings
            {
                Type = SongsOfConquest.Client.Menu.Online.HostOnlineGameType.LoadedGame,
                LoadedState = new SongsOfConquest.Common.Gamestate.Global.AdventureState(),
                LoadedMetadata = new SongsOfConquest.Common.SaveGameMetadata(),
            });
            RunUntil(host, () => host.Find("LobbyNavigation") != null);

            Assert.Equal(LobbyStateType.Loaded, game.client.Context.GetInstance<LobbyFacade>().State.StateType);
            Assert.NotNull(host.Find("LobbyNavigation"));
        }

        // The partner leaves: the client-disconnect menu names its team as disconnected, and setting it to the computer closes the menu and leaves one human team.
        [Fact]
        public void AClientLeavingLetsTheHostTurnItsTeamIntoAnAi()
        {
            Host host = new Host("Adventure");
            Run(host, "frames 2", "remote-join Partner", "remote-leave", "frames 1");
            Assert.Contains("_nameText \"Common/ClientDisconnectMenu/Entry/NameFormat(Team 2, Common/ClientDisconnectMenu/Entry/Disconnected)\"", host.Dump());

            Run(host, "click ClientDisconnectMenuInstaller/EntryParent/EntryPrefab(Clone)/_setAIButton/_button#2", "frames 1", "adv-show-online-client-menu", "frames 2");

            string dump = host.Dump();
            Assert.DoesNotContain("ClientDisconnectMenu/Entry/NameFormat", dump);
            Assert.Contains("_nameText \"Team 1\"", dump);
            Assert.DoesNotContain("_teamIdText \"2\"", dump);
        }
    }
}
