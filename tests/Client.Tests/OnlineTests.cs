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
        private static string Run(Host host, params string[] lines)
        {
            System.IO.TextWriter stdout = System.Console.Out;
            var output = new System.IO.StringWriter();
            System.Console.SetOut(output);
            try
            {
                foreach (string line in lines)
                {
                    output.Write(host.Execute(line));
                }
            }
            finally
            {
                System.Console.SetOut(stdout);
            }
            return output.ToString();
        }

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

        // The adventure started with two human teams (the stand-in's count is set back after).
        private static void WithTwoHumanTeams(System.Action<Host> test)
        {
            SongsOfConquest.Client.Gamestate.AdventureSceneStandInInstaller.HumanTeams = 2;
            try
            {
                Host host = new Host("Adventure");
                host.Frames(2);
                test(host);
            }
            finally
            {
                SongsOfConquest.Client.Gamestate.AdventureSceneStandInInstaller.HumanTeams = 1;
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

        // With the flag off, nothing goes out and nothing comes back.
        [Fact]
        public void MinimapPingIsNotSentWhenCoopPingsAreOff()
        {
            string enabled = "false";
            Host host = new Host();
            host.Frames(2);
            Project<Fennelia.GameConfig.IGameConfig>().SetValue("co-op.enableMiniMapPings", enabled);
            host.Load("Adventure");
            host.Frames(2);
            var pings = UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<SongsOfConquest.MinimapPinging.IMinimapPingManager>();
            var got = new System.Collections.Generic.List<SongsOfConquest.MinimapPinging.MinimapPingUpdate>();
            pings.OnPingReceived += got.Add;

            host.Frames(20);
            // The local team is held by the local client.
            var facade = UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            ((SongsOfConquest.Common.Gamestate.TeamState)facade.Teams.Get(0)).ClientId = Project<ILavaNetManager>().currentGame.client.ClientID;
            pings.Ping(3, 4);
            host.Frames(1);

            Assert.Empty(got);
        }

        // With the flag on, the ping goes out to the local partnership and comes back to the minimap as a partner ping in the team's colour.
        [Fact]
        public void MinimapPingComesBackAsPartnerPingWhenCoopPingsAreOn()
        {
            Host host = new Host();
            host.Frames(2);
            Project<Fennelia.GameConfig.IGameConfig>().SetValue("co-op.enableMiniMapPings", "true");
            host.Load("Adventure");
            host.Frames(2);
            var scene = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            var pings = scene.Resolve<SongsOfConquest.MinimapPinging.IMinimapPingManager>();
            var got = new System.Collections.Generic.List<SongsOfConquest.MinimapPinging.MinimapPingUpdate>();
            pings.OnPingReceived += got.Add;
            var facade = scene.Resolve<SongsOfConquest.Client.Gamestate.IClientAdventureFacade>();
            ((SongsOfConquest.Common.Gamestate.TeamState)facade.Teams.Get(0)).ClientId = Project<ILavaNetManager>().currentGame.client.ClientID;

            host.Frames(20);
            pings.Ping(3, 4);
            host.Frames(1);

            var ping = Assert.Single(got);
            Assert.Equal((3, 4, 0), (ping.x, ping.y, ping.team));
            var shown = System.Array.Find(UnityEngine.Object.FindObjectsOfType<SongsOfConquest.Client.UI.MiniMapHUDPartnerPing>(), x => x.name.EndsWith("(Clone)"));
            Assert.Equal(facade.Teams.Get(0).Color, shown.GetComponent<SongsOfConquest.Client.MapEntities.TeamColorController>().Color);
        }
    
        [Fact]
        public void HostLeavingAStartedGameShowsItsMessageAndTheClientHostsFromItsOwnState()
        {
            Host host = new Host();
            host.Frames(2);
            Project<ILavaNetManager>().JoinOnlineLobby("FRIDAY01");
            var game = (LocalGame)Project<ILavaNetManager>().currentGame;
            Project<ISceneLoader>().Load(SceneType.Adventure, null, x =>
            {
                x.Bind<IGame>().FromInstance(game).AsSingle();
                x.Bind<GameMode>().FromInstance(GameMode.MultiPlayer).AsSingle();
            });
            RunUntil(host, () => UnityEngine.Object.FindObjectOfType<SongsOfConquest.Client.Menu.HostDisconnectMenuInstaller>() != null);
            host.Frames(2);
            var state = game.client.Context.GetInstance<SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade>();
            state.IsGameStarted = true;
            var header = host.Find("BlockingSystemMessageMenuInstaller/HeaderText").GetComponent<SongsOfConquest.Client.UI.UITextMesh>();

            game.Disconnect(0);
            Assert.Equal("Common/HostDisconnectMenu/Title", header.Text);
            Assert.NotNull(host.Find("BlockingSystemMessageMenuInstaller/UIBlocker"));
            host.Frames(2);

            Assert.True(game.isHosting);
            var served = game.server.Context.GetInstance<SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade>();
            Assert.NotSame(state, served);
            Assert.Equal(state.State.Teams.Select(x => x.Name), served.State.Teams.Select(x => x.Name));
            Assert.Null(host.Find("BlockingSystemMessageMenuInstaller/UIBlocker"));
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
            Host host = new Host();
            host.Frames(2);
            Project<Fennelia.GameConfig.IGameConfig>().SetValue("co-op.allowInputSpectating", "true");
            host.Load("Adventure");
            host.Frames(2);
            var partner = ((LocalGame)Project<ILavaNetManager>().currentGame).Connect(1, "Partner");

            var update = new SongsOfConquest.Spectating.InputSpectatingUpdate(1, new UnityEngine.Vector2(5, 6));
            partner.Messages.Send(new Fennelia.Networking.Messages.Message(0x50, update.Pack()), new[] { 0 }, false);
            host.Frames(1);

            Assert.Single(UnityEngine.Object.FindObjectsOfType<SongsOfConquest.Spectating.InputSpectatingViewEntry>());
            Assert.Equal("Team 2", host.Find("InputSpectatingView/_entryPrefab(Clone)/_textMesh").GetComponent<SongsOfConquest.Client.UI.UITextMesh>().text);
        }

        [Fact]
        public void AdventureTurnTimerShowsTheHostsSyncedTimeLeftWithTwoHumanTeams()
        {
            WithTwoHumanTeams(host =>
            {
                var facade = UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade>();
                facade.MapSettings = new SongsOfConquest.Common.Lobby.MapSettings { TurnTimesEnabled = true };
                Assert.Null(host.Find("AdventureTurnTimerHUD/_container"));

                Project<ILavaNetManager>().currentGame.server.Context.GetInstance<INetworkServer>().SendAll(new NetworkMessage("AdvTurnTimerSync", "60"));
                host.Frames(2);

                Assert.NotNull(host.Find("AdventureTurnTimerHUD/_container"));
                Assert.Equal("01:00", host.Find("AdventureTurnTimerHUD/_timerText").GetComponent<SongsOfConquest.Client.UI.UITextMesh>().Text);
            });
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

        [Fact]
        public void AClientLeavingLetsTheHostTurnItsTeamIntoAnAi()
        {
            WithTwoHumanTeams(host =>
            {
                var game = (LocalGame)Project<ILavaNetManager>().currentGame;
                var facade = game.client.Context.GetInstance<SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade>();
                ((SongsOfConquest.Common.Gamestate.TeamState)facade.Teams.Get(0)).ClientId = game.Connect(1, "Partner").ClientID;
                ((SongsOfConquest.Common.Gamestate.TeamState)facade.Teams.Get(1)).ClientId = game.client.ClientID;

                game.Disconnect(1);
                host.Frames(1);
                var row = "ClientDisconnectMenuInstaller/EntryParent/EntryPrefab(Clone)/";
                Assert.Equal("Common/ClientDisconnectMenu/Entry/NameFormat(Team 1, Common/ClientDisconnectMenu/Entry/Disconnected)", host.Find(row + "_nameText").GetComponent<SongsOfConquest.Client.UI.UITextMesh>().Text);
                host.Click(row + "_setAIButton/_button");

                Assert.Equal(SongsOfConquest.Common.Ai.AiMode.ComputerPlayer, facade.Teams.Get(0).AiMode);
                Assert.Null(host.Find("ClientDisconnectMenuInstaller/ContainerCanvasGroup"));
                Assert.Null(host.Find(row + "_nameText"));
            });
        }
    }
}
