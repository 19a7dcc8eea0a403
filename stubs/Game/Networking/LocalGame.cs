// Stand-in for the networking library's manager and games: a game keeps its server and its client in memory; online calls go to the in-memory lobby server; the host sends each adventure turn its time when turn timers are on, and ends the turn when that time runs out.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games;
using Fennelia.Networking.Messages;
using Fennelia.Utilities;
using SongsOfConquest.Common.Chat;
using Zenject;

namespace Fennelia.Networking
{
    public class LavaNetManager : ILavaNetManager
    {
        // Host hooks, run on each side's container of every new game (the game's own facades and services go there).
        public static readonly List<Action<IGame, DiContainer>> ServerInstallers = new List<Action<IGame, DiContainer>>();
        public static readonly List<Action<IGame, DiContainer>> ClientInstallers = new List<Action<IGame, DiContainer>>();

        private readonly LobbyServer _lobbyServer;
        private LocalGame _game;
        private bool _connected;
        private string _namedLobby;

        public LavaNetManager(LobbyServer lobbyServer)
        {
            _lobbyServer = lobbyServer;
        }

        public IGame currentGame => _game;

        public bool isConnected => _connected;

        public bool isInLobby => currentLobby != null;

        public string currentLobby { get; private set; }

        public NetworkRegion currentRegion => NetworkRegion.Default;

        public Async<AsyncNetworkResponse<IGame>> CreateLocalGame(byte maxPlayers = 8)
        {
            LeaveGame();
            _game = new LocalGame(maxPlayers);
            return Async<AsyncNetworkResponse<IGame>>.MakePrecompleted(AsyncNetworkResponse<IGame>.Succeeded(_game));
        }

        public Async<AsyncNetworkResponse> ConnectOnline(string userId, NetworkRegion region)
        {
            _connected = true;
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse { success = true });
        }

        public void DisconnectOnline()
        {
            _connected = false;
            _namedLobby = null;
        }

        // Enters a named lobby, or joins a listed open game that has room: this client gets its own view of that game.
        public Async<AsyncNetworkResponse> JoinOnlineLobby(string lobbyName)
        {
            if (_lobbyServer.Lobbies.Contains(lobbyName))
            {
                LeaveGame();
                _namedLobby = currentLobby = lobbyName;
                return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse { success = true });
            }
            NetworkGameInfo info = _lobbyServer.Find(lobbyName);
            if (!_lobbyServer.CanJoin(info))
            {
                return Async<AsyncNetworkResponse>.MakePrecompleted(AsyncNetworkResponse.Failed(info == null ? NetworkError.LobbyNotFound : NetworkError.LobbyClosed));
            }
            Join(info, false);
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse { success = true });
        }

        public Async<AsyncNetworkResponse> LeaveOnlineLobby()
        {
            if (!isInLobby)
            {
                return Async<AsyncNetworkResponse>.MakePrecompleted(AsyncNetworkResponse.Failed(NetworkError.NotInLobby));
            }
            NetworkGameInfo info = _lobbyServer.Find(currentLobby);
            if (info != null && --info.PlayerCount <= 0)
            {
                _lobbyServer.Games.Remove(info);
            }
            _namedLobby = null;
            LeaveGame();
            return Async<AsyncNetworkResponse>.MakePrecompleted(new AsyncNetworkResponse { success = true });
        }

        // Joins the first joinable game listed in the lobby this client is in, or lists a new one there that this client hosts.
        public Async<AsyncNetworkResponse<IGame>> JoinOnlineRandomOrCreateGame(int gameType)
        {
            NetworkGameInfo info = _lobbyServer.Games.FirstOrDefault(x => _lobbyServer.CanJoin(x) && !x.IsInviteOnly && x.Lobby == _namedLobby);
            if (info == null)
            {
                return CreateOnlineGame(gameType);
            }
            Join(info, false);
            return Async<AsyncNetworkResponse<IGame>>.MakePrecompleted(AsyncNetworkResponse<IGame>.Succeeded(_game));
        }

        // Lists a new game that this client hosts, in the lobby this client is in.
        public Async<AsyncNetworkResponse<IGame>> CreateOnlineGame(int gameType)
        {
            var info = new NetworkGameInfo { GameId = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), PlayerCount = 0, Lobby = _namedLobby };
            info.GameName = info.GameId;
            _lobbyServer.Games.Add(info);
            Join(info, true);
            return Async<AsyncNetworkResponse<IGame>>.MakePrecompleted(AsyncNetworkResponse<IGame>.Succeeded(_game));
        }

        public Async<AsyncNetworkResponse<INetworkGameInfo[]>> GetGameList()
        {
            return Async<AsyncNetworkResponse<INetworkGameInfo[]>>.MakePrecompleted(AsyncNetworkResponse<INetworkGameInfo[]>.Succeeded(_lobbyServer.Games.ToArray<INetworkGameInfo>()));
        }

        private void Join(NetworkGameInfo info, bool hosting)
        {
            LeaveGame();
            _game = new LocalGame((byte)info.MaxPlayers, info.GameId, hosting);
            _game.properties.gameName = info.GameName;
            _game.properties.isInviteOnly = info.IsInviteOnly;
            info.PlayerCount++;
            currentLobby = info.GameId;
            if (!hosting)
            {
                // The other player, who hosts the listed game, has set up its new lobby.
                global::SongsOfConquest.Common.Lobby.LobbySetupCallbacks.SetupNewGameLobby(null, global::SongsOfConquest.Common.NetworkLocation.Online, null);
            }
        }

        // Ends the current game: its client leaves and both sides are dropped.
        public void LeaveGame()
        {
            _game?.Dispose();
            _game = null;
            currentLobby = null;
        }

        // Host helper: makes the client side of a game injectable in a scene's container.
        public static void BindClientServices(DiContainer container, IGame game)
        {
            var context = game.client.Context;
            container.Bind<IClient>().FromInstance(game.client);
            container.Bind<IClientCommandProcessor>().FromInstance(game.client.Commands);
            container.Bind<ICommandLookup>().FromInstance(context.GetInstance<ICommandLookup>());
            container.Bind<INetworkClient>().FromInstance(context.GetInstance<INetworkClient>());
            container.Bind<IMessageProcessor>().FromInstance(context.GetInstance<IMessageProcessor>());
            container.Bind<IInputReporter>().FromInstance(context.GetInstance<IInputReporter>());
        }
    }

    public class LocalGame : IGame, IDisposable
    {
        private readonly LocalClient _client;
        private LocalServer _server;

        private readonly bool _online;
        private bool _hosting = true;

        // An online game keeps its host's side in this process too: only whether this client hosts it differs.
        public LocalGame(byte maxPlayers, string onlineGameId = null, bool hosting = true)
        {
            _online = onlineGameId != null;
            _hosting = hosting;
            properties = new GameProperties(onlineGameId ?? Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), maxPlayers);
            _server = new LocalServer(this);
            // A joined game's host is its own client (id 0) on the same server; this client comes after it.
            _client = new LocalClient(this, hosting ? 0 : 1);
            if (!hosting)
            {
                Connect(0, string.Empty);
            }
            _server.Connect(_client);
            _server.Install();
            _client.Install();
        }

        // Another player's client joins this game's server under its own id, with its player set up (signed in as the platform user of its name).
        public LocalClient Connect(int clientId, string name)
        {
            var other = new LocalClient(this, clientId);
            _server.Connect(other);
            other.Install();
            other.ClientPlayers.UserID = name;
            other.Players.Setup(name, 0);
            return other;
        }

        // That client leaves the game's server.
        public void Disconnect(int clientId)
        {
            var other = _server?.Clients.FirstOrDefault(x => x.ClientID == clientId);
            if (other == null)
            {
                return;
            }
            bool hostLeft = clientId == _server.HostClientId;
            _server.Disconnect(other);
            // The host takes its server with it; the library names the first client left the new host.
            var left = _server?.Clients.ToList();
            if (hostLeft && !IsDisposed && left.Count > 0)
            {
                _server = null;
                left.ForEach(x => x.Network.SwitchHost(new NetworkPlayer(left[0].ClientID, string.Empty)));
            }
        }

        public IClient client => _client;

        public IServer server => _server;

        public bool isHosting => _hosting && _server != null;

        public bool isOnline => _online;

        public string gameCode => properties.gameId;

        public GameProperties properties { get; }

        public bool IsDisposed { get; private set; }

        internal LocalServer Host => _server;

        public INetworkPlayer GetNetworkPlayer(int clientId)
        {
            var player = _client.Players.All.FirstOrDefault(x => x.ClientID == clientId);
            return player == null ? null : new NetworkPlayer(player.ClientID, player.UserID);
        }

        public void CreateServer()
        {
            if (_server != null)
            {
                return;
            }
            _server = new LocalServer(this);
            _hosting = true;
            _server.Connect(_client);
            _server.Install();
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            _server?.Disconnect(_client);
        }

        internal static DiContainer NewContainer()
        {
            return ProjectContext.HasInstance ? ProjectContext.Instance.Container.CreateSubContainer() : new DiContainer();
        }
    }

    public class LocalServer : IServer, ICommandServer
    {
        private readonly LocalGame _game;
        private readonly List<LocalClient> _clients = new List<LocalClient>();
        private readonly CommandLookup _lookup = new CommandLookup();

        public LocalServer(LocalGame game)
        {
            _game = game;
            Context = new GameContext(LocalGame.NewContainer());
            ServerCommands = new ServerCommandProcessor(this, _lookup, Context.Container);
            ServerTeams = new ServerTeamManager(SyncTeams);
            ServerPlayers = new ServerPlayerManager(SyncPlayers);
            Network = new NetworkServerEndpoint(this);
            ServerCommands.OnResponseExecuted += AnswerJoiningClient;
        }

        // The host answers a joining client's realms; the lobby has no cross-play setting to change for them.
        private void AnswerJoiningClient(ICommandResponse response)
        {
            if (response is global::SongsOfConquest.Common.Lobby.Commands.RequestLobbySettingsOnJoinCommand.Response join)
            {
                ServerCommands.ProcessServerRequest(new global::SongsOfConquest.Common.Lobby.Commands.ServerResponseToLobbySettingsOnJoinCommand.Request(join.ClientId, false));
            }
        }

        public GameContext Context { get; }

        public IServerCommandProcessor Commands => ServerCommands;

        public IServerTeamManager Teams => ServerTeams;

        public IServerPlayerManager Players => ServerPlayers;

        public ServerCommandProcessor ServerCommands { get; }

        public ServerTeamManager ServerTeams { get; }

        public ServerPlayerManager ServerPlayers { get; }

        public NetworkServerEndpoint Network { get; }

        public IEnumerable<LocalClient> Clients => _clients;

        public int HostClientId => _clients.Count > 0 ? _clients[0].ClientID : -1;

        public int[] ClientIds => _clients.Select(x => x.ClientID).ToArray();

        public void Install()
        {
            var container = Context.Container;
            container.Bind<IGame>().FromInstance(_game);
            container.Bind<IServer>().FromInstance(this);
            container.Bind(typeof(IServerCommandProcessor), typeof(ICommandProcessor)).FromInstance(ServerCommands);
            container.Bind<ICommandLookup>().FromInstance(_lookup);
            container.Bind<INetworkServer>().FromInstance(Network);
            container.BindInterfacesAndSelfTo<global::SongsOfConquest.Common.Lobby.LobbyFacade>().AsSingle();
            // What the server keeps for its lobby: the save that a loaded game's lobby goes on with.
            container.BindInterfacesAndSelfTo<global::SongsOfConquest.Client.Adventure.Menu.Lobby.ServerLobbyCache>().AsSingle();
            // The server's adventure state, made when first asked for: in memory, on the level of the lobby's chosen map.
            container.Bind(typeof(global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade), typeof(global::SongsOfConquest.Server.Gamestate.IServerAdventureFacade))
                .FromMethod(_ => NewAdventureState(container)).AsSingle();
            container.Bind<global::SongsOfConquest.Common.Map.Cache.ICacheManager>().WithId(global::SongsOfConquest.Common.ContextIdentifier.AdventureScene)
                .To<global::SongsOfConquest.Common.Map.Cache.CacheManager>().AsSingle();
            foreach (var installer in LavaNetManager.ServerInstallers)
            {
                installer(_game, container);
            }
        }

        private global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade NewAdventureState(DiContainer container)
        {
            var facade = new global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade(null,
                container.TryResolve<global::SongsOfConquest.Common.IFactionLookup>(), container.TryResolve<global::SongsOfConquest.Common.IWielderLookup>(),
                new global::SongsOfConquest.Common.Artifacts.ArtifactFacade(container.TryResolve<global::SongsOfConquest.Common.Artifacts.IArtifactLookup>()));
            foreach (var blueprint in container.TryResolve<global::SongsOfConquest.Common.Entities.MapEntityManifest>()?.All ?? Enumerable.Empty<global::SongsOfConquest.Common.Entities.IMapEntityBlueprint>())
            {
                facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            }
            var lobby = container.Resolve<global::SongsOfConquest.Common.Lobby.LobbyFacade>();
            facade.LevelState.Map = container.TryResolve<global::SongsOfConquest.Server.Adventure.Map.Provider.AdventureMapProvider>()?.GetFormat(lobby.CurrentMapProviderData);
            if (facade.LevelState.Map != null && facade.WielderLookup is global::SongsOfConquest.Common.WielderLookup wielders)
            {
                EnginePlayer.AdventureContent.AddCommanders(wielders, facade.LevelState.Map.Metadata.GetTotalPlayerCount());
            }
            // The game's neutral team, which holds what no player holds, joins the server's teams.
            container.Resolve<IServer>().Teams.SetName(global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade.FirstNeutralTeamId, "Neutral");
            var network = container.Resolve<INetworkServer>();
            facade.CommandsState.OnNewTurn += turn => BeginTurn(facade, turn.NewTurn);
            return facade;
        }

        // With turn timers on and two or more human teams, the host gives each turn its time (the base, more per commander
        // and town of the teams whose turn it is, at most the maximum) and sends it to every client.
        // Whether a turn of the adventure's teams has begun: a game that the factory started before its teams were there has not.
        private bool _turnBegun;

        // The first turn of a game whose start came before its teams begins once the host's adventure is up.
        public void BeginFirstTurn(global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade facade)
        {
            if (!_turnBegun)
            {
                BeginTurn(facade, facade.State.Round.CurrentTurn);
            }
        }

        private void BeginTurn(global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade facade, global::SongsOfConquest.Common.Gamestate.Facade.AdventureTurnData turn)
        {
            _turnBegun |= turn.Teams.Count > 0;
            _turnTimeLeft = SendTurnTime(facade, turn, Network);
        }

        // The time left of the turn whose time the host sent (negative: the turn is not timed).
        private float _turnTimeLeft = -1f;

        // Counts the timed turn down; when its time runs out, the clients are told and the teams whose turn it is end it, as their end-turn buttons do.
        public void TickTurnTime(global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade facade, float deltaSeconds)
        {
            if (_turnTimeLeft < 0f || (_turnTimeLeft -= deltaSeconds) > 0f)
            {
                return;
            }
            _turnTimeLeft = -1f;
            var teams = facade.State.Round.CurrentTurn.Teams.Select(t => t.TeamId).Where(id => facade.Commands.CanSetReadyToEndTurn(id, true)).ToList();
            Network.SendAll(new NetworkMessage("AdvTurnTimerEndTurn", string.Join(",", teams)));
            teams.ForEach(id => facade.Commands.SetReadyToEndTurn(id, true));
        }

        private static float SendTurnTime(global::SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade facade, global::SongsOfConquest.Common.Gamestate.Facade.AdventureTurnData turn, INetworkServer network)
        {
            var settings = facade.MapSettings;
            if (settings == null || !settings.TurnTimesEnabled || facade.Teams.HumanControlledTeamsCount < 2)
            {
                return -1f;
            }
            int commanders = turn.Teams.Sum(t => facade.MapEntities.GetAllOwnedEntitiesWithinCategory(t.TeamId, global::SongsOfConquest.Common.Entities.Adventure.MapEntityCategory.Commander).Count());
            int towns = turn.Teams.Sum(t => facade.MapEntities.GetAllOwnedEntitiesWithinCategory(t.TeamId, global::SongsOfConquest.Common.Entities.Adventure.MapEntityCategory.Town).Count());
            int seconds = settings.TurnTimeBase + settings.TurnTimePerCommander * commanders + settings.TurnTimePerTown * towns;
            if (settings.TurnTimeMax > 0)
            {
                seconds = Math.Min(seconds, settings.TurnTimeMax);
            }
            network.SendAll(new NetworkMessage("AdvTurnTimerSync", seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            return seconds;
        }

        public void Connect(LocalClient client)
        {
            if (!_clients.Contains(client))
            {
                _clients.Add(client);
            }
            SyncTeams();
            SyncPlayers();
        }

        public void Disconnect(LocalClient client)
        {
            if (!_clients.Remove(client))
            {
                return;
            }
            client.ClientPlayers.Receive(Array.Empty<Games.Players.Player>());
            // The others hear of the player leaving while its teams still name it; then the teams let it go.
            ServerPlayers.Remove(client.ClientID);
            ServerTeams.RemoveClient(client.ClientID);
        }

        public void SendResponse(ICommandResponse response, int clientId, int senderId)
        {
            _clients.FirstOrDefault(x => x.ClientID == clientId)?.ClientCommands.Receive(response, senderId);
        }

        public void Relay(Message message, int[] clientIds)
        {
            foreach (var id in clientIds.Distinct())
            {
                _clients.FirstOrDefault(x => x.ClientID == id)?.Messages.Receive(message);
            }
        }

        private void SyncTeams()
        {
            var teams = ServerTeams.All;
            foreach (var client in _clients.ToList())
            {
                client.ClientTeams.Receive(teams);
            }
        }

        private void SyncPlayers()
        {
            var players = ServerPlayers.All;
            _game.properties.playerCount = players.Length;
            foreach (var client in _clients.ToList())
            {
                client.ClientPlayers.Receive(players);
            }
        }
    }

    public class LocalClient : IClient
    {
        private readonly LocalGame _game;

        public LocalClient(LocalGame game, int clientId)
        {
            _game = game;
            ClientID = clientId;
            Context = new GameContext(LocalGame.NewContainer());
            ClientCommands = new ClientCommandProcessor(clientId, () => game.Host?.ServerCommands, Lookup, Context.Container);
            ClientTeams = new ClientTeamManager(clientId, () => game.Host?.ServerTeams);
            ClientPlayers = new ClientPlayerManager(clientId, () => game.Host?.ServerPlayers);
            Network = new NetworkClientEndpoint(message => game.Host?.Network.Receive(clientId, message));
            Messages = new MessageProcessor((message, clientIds) => game.Host?.Relay(message, clientIds));
        }

        public int ClientID { get; }

        public GameContext Context { get; }

        public IClientCommandProcessor Commands => ClientCommands;

        public IClientTeamManager Teams => ClientTeams;

        public IClientPlayerManager Players => ClientPlayers;

        public CommandLookup Lookup { get; } = new CommandLookup();

        public ClientCommandProcessor ClientCommands { get; }

        public ClientTeamManager ClientTeams { get; }

        public ClientPlayerManager ClientPlayers { get; }

        public NetworkClientEndpoint Network { get; }

        public MessageProcessor Messages { get; }

        public InputReporter InputReporter { get; } = new InputReporter();

        public ClientChatSystem Chat { get; } = new ClientChatSystem();

        public void Install()
        {
            var container = Context.Container;
            container.Bind<IGame>().FromInstance(_game);
            container.Bind<IClient>().FromInstance(this);
            container.Bind(typeof(IClientCommandProcessor), typeof(ICommandProcessor)).FromInstance(ClientCommands);
            container.Bind<ICommandLookup>().FromInstance(Lookup);
            container.Bind<INetworkClient>().FromInstance(Network);
            container.Bind<IMessageProcessor>().FromInstance(Messages);
            container.Bind<IInputReporter>().FromInstance(InputReporter);
            container.Bind<IClientChatSystem>().FromInstance(Chat);
            // No battle is fought until a battle scene's facade takes over.
            container.Bind<global::SongsOfConquest.Client.Battle.IClientBattleFacade>().FromInstance(new global::SongsOfConquest.Client.Battle.InMemoryClientBattle(new global::SongsOfConquest.Common.Battle.InMemoryBattle()));
            // The lobby is kept by the server: a client's lobby facade is the server's, so the lobby commands a client sends change the server's lobby.
            var lobby = _game.Host?.Context.GetInstance<global::SongsOfConquest.Common.Lobby.LobbyFacade>();
            if (lobby != null)
            {
                container.BindInterfacesAndSelfTo<global::SongsOfConquest.Common.Lobby.LobbyFacade>().FromInstance(lobby);
            }
            else
            {
                container.BindInterfacesAndSelfTo<global::SongsOfConquest.Common.Lobby.LobbyFacade>().AsSingle();
            }
            container.BindInterfacesTo<global::SongsOfConquest.Common.Ai.AiAdventureDifficultySettings>().AsSingle();
            foreach (var installer in LavaNetManager.ClientInstallers)
            {
                installer(_game, container);
            }
        }
    }

    public class NetworkServerEndpoint : INetworkServer
    {
        private readonly LocalServer _server;

        public NetworkServerEndpoint(LocalServer server)
        {
            _server = server;
        }

        public event Action<int, NetworkMessage> onMessageReceived;

        public void SendAll(NetworkMessage message)
        {
            foreach (var client in _server.Clients.ToList())
            {
                client.Network.Receive(message);
            }
        }

        public void Receive(int clientId, NetworkMessage message)
        {
            onMessageReceived?.Invoke(clientId, message);
        }
    }

    public class NetworkClientEndpoint : INetworkClient
    {
        private readonly Action<NetworkMessage> _send;
        private Action<INetworkPlayer> _hostSwitched;

        public NetworkClientEndpoint(Action<NetworkMessage> send)
        {
            _send = send;
        }

        public event Action<NetworkMessage> onMessageReceived;

        // Announced when the game's host leaves (LocalGame.Disconnect).
        public event Action<INetworkPlayer> OnHostSwitched
        {
            add => _hostSwitched += value;
            remove => _hostSwitched -= value;
        }

        public void Send(NetworkMessage message)
        {
            _send(message);
        }

        public void SwitchHost(INetworkPlayer newHost)
        {
            _hostSwitched?.Invoke(newHost);
        }

        public void Receive(NetworkMessage message)
        {
            onMessageReceived?.Invoke(message);
        }
    }
}
