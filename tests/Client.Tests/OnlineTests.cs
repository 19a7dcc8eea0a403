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

        private static Host HostWithListedGame(string gameId, string gameName)
        {
            Host host = new Host();
            host.Frames(2);
            Project<LobbyServer>().Games.Add(new NetworkGameInfo { GameId = gameId, GameName = gameName, PlayerCount = 2, MaxPlayers = 4 });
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
        public void GameListShowsTheLobbyServersGames()
        {
            Host host = HostWithListedGame("G1", "Friday game");

            Project<MainMenuManagerContainer>().CurrentManager.ChangeScene(MainMenuSceneType.ServerBrowser);
            host.Frames(10);

            string dump = host.Dump();
            Assert.Contains("Friday game", dump);
            Assert.Contains("2/<low>4</low>", dump);
        }

        [Fact]
        public void QuickJoinWithNoOpenGameHostsANewListedOne()
        {
            Host host = new Host();
            host.Frames(2);

            Project<ISceneLoader>().StartAsyncOperation(x =>
            {
                x.BindInstance(GameMode.MultiPlayer).AsSingle();
                x.BindInterfacesTo<SongsOfConquest.Client.Menu.Online.AOQuickJoinGame>().AsSingle();
            });
            RunUntil(host, () => host.Find("LobbyNavigation") != null);

            IGame game = Project<ILavaNetManager>().currentGame;
            Assert.True(game.isHosting && game.isOnline);
            Assert.Equal(game.gameCode, Assert.Single(Project<LobbyServer>().Games).GameId);
            Assert.NotNull(host.Find("LobbyNavigation"));
            // The host's match rules show the listed game's name for editing.
            Assert.Contains($"[input \"{game.gameCode}\"]", host.Dump());
        }

        [Fact]
        public void AcceptInviteConsoleLineJoinsTheInvitedLobby()
        {
            Host host = HostWithListedGame("G7", "Invited");

            host.Execute("accept-multiplayer-invite \"--lbId=G7 --reg=UnitedStates\"");
            RunUntil(host, () => Project<ILavaNetManager>().isInLobby);

            Assert.Equal("G7", Project<ILavaNetManager>().currentLobby);
            Assert.False(Project<ILavaNetManager>().currentGame.isHosting);
        }

        [Fact]
        public void LaunchArgumentsJoinTheInvitedLobbyOnSignIn()
        {
            Host host = HostWithListedGame("G8", "Launched");
            BasicSocialManager social = Project<BasicSocialManager>();
            social.CommandLineArguments = new[] { "--lbId=G8", "--reg=UnitedStates" };

            social.SignOut();
            RunUntil(host, () => Project<ILavaNetManager>().isInLobby);

            Assert.Equal("G8", Project<ILavaNetManager>().currentLobby);
        }
    
        [Fact]
        public void OpenLobbySendsItsActivityToDiscordAndSteam()
        {
            Host host = new Host();
            host.Frames(2);

            Project<MainMenuManagerContainer>().CurrentManager.ChangeScene(MainMenuSceneType.OtherTestsAndStuff);
            host.Frames(30);

            Assert.Equal("RichPresence/Details/InSkirmishLobby", Discord.ActivityManager.LastActivity?.Details);
            Assert.Equal("Skirmish - RichPresence/Details/InSkirmishLobby", Project<Fennelia.SocialPlatforms.Steam.SteamWrapper>().RichPresence["steam_display"]);
        }
    
        [Fact]
        public void QuickJoinOfAListedGameSendsItsRealmsAndTheHostAnswers()
        {
            Host host = HostWithListedGame("G9", "Open game");
            var answers = new System.Collections.Generic.List<Fennelia.Networking.ICommandResponse>();
            System.Action<IGame, DiContainer> record = (game, container) => container.Resolve<Fennelia.Networking.Commands.IClientCommandProcessor>().OnResponseExecuted += answers.Add;
            LavaNetManager.ClientInstallers.Add(record);
            try
            {
                Project<ISceneLoader>().StartAsyncOperation(x =>
                {
                    x.BindInstance(GameMode.MultiPlayer).AsSingle();
                    x.BindInterfacesTo<SongsOfConquest.Client.Menu.Online.AOQuickJoinGame>().AsSingle();
                });
                RunUntil(host, () => host.Find("LobbyNavigation") != null);
            }
            finally
            {
                LavaNetManager.ClientInstallers.Remove(record);
            }

            Assert.Equal("G9", Project<ILavaNetManager>().currentLobby);
            var answer = Assert.IsType<SongsOfConquest.Common.Lobby.Commands.ServerResponseToLobbySettingsOnJoinCommand.Response>(Assert.Single(answers));
            Assert.Equal(Project<ILavaNetManager>().currentGame.client.ClientID, answer.ClientId);
            Assert.NotNull(host.Find("LobbyNavigation"));
        }

        [Fact]
        public void PauseMenuQuitAbandonsTheGameAndReturnsToTheMainMenu()
        {
            Host host = new Host("Battle");
            host.Frames(2);

            UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<SongsOfConquest.Client.Menu.IMenuSystem>().ShowPause();
            host.Frames(2);
            host.Click("QuitToMainMenuButton/_button");
            RunUntil(host, () => host.Find("MainMenuSceneInstaller") != null);

            Assert.NotNull(host.Find("MainMenuSceneInstaller"));
            Assert.Null(host.Find("BattleViewInstaller"));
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
        public void HostLeavingAJoinedLobbyReturnsTheClientToTheMainMenu()
        {
            Host host = HostWithListedGame("G5", "Left");
            Project<ISceneLoader>().StartAsyncOperation(x =>
            {
                x.BindInstance(GameMode.MultiPlayer).AsSingle();
                x.BindInterfacesTo<SongsOfConquest.Client.Menu.Online.AOQuickJoinGame>().AsSingle();
            });
            RunUntil(host, () => host.Find("LobbyNavigation") != null);
            var game = (LocalGame)Project<ILavaNetManager>().currentGame;

            game.Disconnect(0);
            RunUntil(host, () => host.Find("LobbyNavigation") == null && host.Find("MainMenuInstaller") != null);

            Assert.Null(Project<ILavaNetManager>().currentGame);
            Assert.Null(host.Find("LobbyNavigation"));
            Assert.NotNull(host.Find("MainMenuInstaller"));
        }

        [Fact]
        public void HostLeavingAStartedGameShowsItsMessageAndTheClientHostsFromItsOwnState()
        {
            Host host = HostWithListedGame("G4", "Migrated");
            Project<ILavaNetManager>().JoinOnlineLobby("G4");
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
        public void AcceptingAnInviteInAGameAbandonsItAndJoinsTheInvitedLobby()
        {
            Host host = HostWithListedGame("G3", "Next");
            Project<ISceneLoader>().StartAsyncOperation(x =>
            {
                x.BindInstance(GameMode.MultiPlayer).AsSingle();
                x.BindInterfacesTo<SongsOfConquest.Client.Menu.Online.AOQuickJoinGame>().AsSingle();
            });
            RunUntil(host, () => host.Find("LobbyNavigation") != null);
            var first = (LocalGame)Project<ILavaNetManager>().currentGame;

            host.Execute("accept-multiplayer-invite \"--lbId=G3 --reg=UnitedStates\"");
            RunUntil(host, () => Project<ILavaNetManager>().currentGame != null && Project<ILavaNetManager>().currentGame != first);

            Assert.True(first.IsDisposed);
            Assert.Equal("G3", Project<ILavaNetManager>().currentLobby);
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
