// Stand-in for the game's lobby state: the teams a lobby sets up, the chosen map and rules, and the lobby facade whose commands change that state in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common.Lobby
{
    public enum LobbyStateType
    {
        BeforeLobbyMenu,
        New,
        Loaded,
        Dormant,
    }

    public enum LobbyHandshakeState
    {
        WaitingForPlayer,
        Done,
        Disconnected,
    }

    public enum KickReason
    {
        Kicked,
        Abandon,
    }

    // What a team starts with beyond the map: extra resources, its income, troop production and experience rates and a marketplace.
    [Serializable]
    public class TeamPlayerSettings
    {
        public Resource[] StartingResources = Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Distinct().Select(x => new Resource(x, 0)).ToArray();
        public float TroopProductionMultiple = 1f;
        public float IncomeMultiple = 1f;
        public bool StartWithMarketPlace;
        public float XPBonusMultiple = 1f;
        public AiDifficulty Difficulty;

        // Difficulty settings do not carry per-team bonuses here, so only the difficulty is kept.
        public void SetFromAiDifficulty(IAiAdventureDifficultySettings settings, AiDifficulty difficulty)
        {
            Difficulty = difficulty;
        }
    }

    public interface ILobbyTeamState
    {
        int Id { get; }
        bool IsAlive { get; }
        bool IsReadyToStart { get; }
        string StoredName { get; }
        int FactionIndex { get; }
        int Color { get; }
        int PartnershipIndex { get; }
        AiMode AiMode { get; set; }
        AiDifficulty AiDifficulty { get; }
        CommanderReference StartingCommander { get; set; }
        TeamPlayerSettings PlayerSettings { get; set; }
    }

    // One team of the lobby: who plays it and how.
    [Serializable]
    public class LobbyTeamState : ILobbyTeamState
    {
        public int Id { get; set; }
        public bool IsAlive { get; set; } = true;
        public bool IsReadyToStart { get; set; }
        public string StoredName { get; set; }
        public int FactionIndex { get; set; }
        public int Color { get; set; }
        public int PartnershipIndex { get; set; } = -1;
        public AiMode AiMode { get; set; }
        public AiDifficulty AiDifficulty { get; set; }
        public CommanderReference StartingCommander { get; set; } = CommanderReference.Random;
        public TeamPlayerSettings PlayerSettings { get; set; } = new TeamPlayerSettings();
    }

    // Everything a lobby has decided: map, rules and teams.
    [Serializable]
    public class LobbyState
    {
        public LobbyStateType StateType = LobbyStateType.New;
        public LobbyHandshakeState HandshakeState = LobbyHandshakeState.Done;
        public MapProviderData CurrentMapProviderData;
        public MapFormat.AdventureMapMetadata CurrentMap = new MapFormat.AdventureMapMetadata();
        public MapSettings MapSettings = new MapSettings();
        public List<MiniMapPreviewStartingLocation> StartingLocations = new List<MiniMapPreviewStartingLocation>();
        // A lobby holds every team slot a map can have; a map shows the first of them.
        public const int MaxTeams = 8;
        public List<LobbyTeamState> Teams = Slots(MaxTeams);

        public static List<LobbyTeamState> Slots(int count) => Enumerable.Range(0, Math.Max(MaxTeams, count)).Select(Slot).ToList();

        // A team slot as a new lobby holds it: open, in the colour and partnership of its number and named after it.
        public static LobbyTeamState Slot(int id) => new LobbyTeamState { Id = id, Color = id, PartnershipIndex = id, StoredName = "Team " + (id + 1) };
    }

    public interface ILobbyState
    {
        IEnumerable<ILobbyTeamState> Teams { get; }
    }

    public class OnMapChangedPayload
    {
        public MapProviderData MapData;
        public MapFormat.AdventureMapMetadata Metadata;
    }

    public class OnTeamUpdatedPayload
    {
        public int TeamId;
    }

    public class OnClientKickedPayload
    {
        public int ClientId;
        public KickReason Reason;
    }

    // The lobby's commands: each changes the lobby state and raises its event.
    public class LobbyCommands
    {
        private readonly LobbyFacade _facade;

        public LobbyCommands(LobbyFacade facade)
        {
            _facade = facade;
        }

        public event Action<OnTeamUpdatedPayload> OnTeamUpdated;
        public event Action<OnMapChangedPayload> OnMapChanged;
        public event Action OnHandshakeStateChanged;
        public event Action OnTeamNameChanged;
        public event Action<MapSettings> OnMapSettingsChanged;
        public event Action<ICommandResponse> OnCommand;
        public event Action<OnClientKickedPayload> OnClientKicked;

        public ValidationResult CanSetReady(int clientId, bool ready)
        {
            return _facade.GetForClient(clientId).Length > 0 ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
        }

        public void SetReady(int clientId, bool ready)
        {
            foreach (LobbyTeamState team in _facade.State.Teams.Where(x => _facade.IsClientInTeam(x.Id, clientId)))
            {
                team.IsReadyToStart = ready;
                RaiseTeamUpdated(team.Id);
            }
        }

        public ValidationResult CanSetTeamName(int teamId, string name)
        {
            return _facade.Find(teamId) != null && !string.IsNullOrWhiteSpace(name) ? ValidationResult.Succeed() : ValidationResult.Fail(ValidationResult.NOT_ALLOWED);
        }

        public void SetTeamName(int teamId, string name)
        {
            Change(teamId, x => x.StoredName = name);
            OnTeamNameChanged?.Invoke();
        }

        public void SetTeamColor(int teamId, int color)
        {
            Change(teamId, x => x.Color = color);
            // The game built from the lobby takes the colour of the server's team.
            if (_facade.Game.server != null)
            {
                _facade.Game.server.Teams.Get(teamId).Color = color;
            }
        }

        public void SetFaction(int teamId, int factionIndex)
        {
            Change(teamId, x => x.FactionIndex = factionIndex);
        }

        public void SetStartingWielder(int teamId, CommanderReference wielder)
        {
            Change(teamId, x => x.StartingCommander = wielder);
        }

        public void SetPartnershipIndex(int teamId, int partnershipIndex)
        {
            Change(teamId, x => x.PartnershipIndex = partnershipIndex);
        }

        public void SetAiMode(int teamId, AiMode aiMode, AiDifficulty difficulty)
        {
            Change(teamId, x =>
            {
                x.AiMode = aiMode;
                x.AiDifficulty = difficulty;
            });
            // The game's server hands a team with a computer player to the computer.
            _facade.Game.server?.Teams.SetComputerControlled(teamId, aiMode != AiMode.None);
        }

        public void SetMapSettings(MapSettings settings)
        {
            _facade.State.MapSettings.CopyFrom(settings);
            OnMapSettingsChanged?.Invoke(_facade.State.MapSettings);
        }

        // A new map: its teams replace the lobby's (one per team slot of the map); no team is ready for it yet.
        public void SetNewMap(MapProviderData mapData, MapFormat.AdventureMapMetadata metadata, List<MiniMapPreviewStartingLocation> startingLocations, bool isServer)
        {
            LobbyState state = _facade.State;
            state.Teams.ForEach(x => x.IsReadyToStart = false);
            state.CurrentMapProviderData = mapData;
            state.CurrentMap = metadata;
            state.StartingLocations = startingLocations ?? new List<MiniMapPreviewStartingLocation>();
            state.Teams.AddRange(LobbyState.Slots(metadata.GetTotalPlayerCount()).Skip(state.Teams.Count));
            OnMapChanged?.Invoke(new OnMapChangedPayload { MapData = mapData, Metadata = metadata });
        }

        // Clients without a team are sent away.
        public void PurgeUnassignedClients()
        {
            foreach (int clientId in _facade.GetAllClients().Where(x => _facade.GetForClient(x).Length == 0).ToList())
            {
                OnClientKicked?.Invoke(new OnClientKickedPayload { ClientId = clientId, Reason = KickReason.Kicked });
            }
        }

        // The team goes back to how a new lobby starts it: open, not ready, default settings.
        public void ResetTeam(int teamId)
        {
            LobbyTeamState team = _facade.Find(teamId);
            if (team == null)
            {
                return;
            }
            // Reset in place: callers may be walking the teams.
            LobbyTeamState fresh = LobbyState.Slot(team.Id);
            fresh.Color = team.Color;
            foreach (var property in typeof(LobbyTeamState).GetProperties())
            {
                property.SetValue(team, property.GetValue(fresh));
            }
            RaiseTeamUpdated(teamId);
        }

        public void SetHandshakeState(LobbyHandshakeState handshakeState)
        {
            _facade.State.HandshakeState = handshakeState;
            OnHandshakeStateChanged?.Invoke();
        }

        public void RaiseCommand(ICommandResponse response)
        {
            OnCommand?.Invoke(response);
        }

        private void Change(int teamId, Action<LobbyTeamState> change)
        {
            LobbyTeamState team = _facade.Find(teamId);
            if (team == null)
            {
                return;
            }
            change(team);
            RaiseTeamUpdated(teamId);
        }

        public void RaiseTeamUpdated(int teamId)
        {
            OnTeamUpdated?.Invoke(new OnTeamUpdatedPayload { TeamId = teamId });
        }
    }

    public interface ICommonLobbyFacade
    {
        bool IsHosting { get; }
        LobbyStateType StateType { get; }
        MapSettings MapSettings { get; }
        MapFormat.AdventureMapMetadata CurrentMap { get; }
        IEnumerable<ILobbyTeamState> AllTeams { get; }
        LobbyCommands Commands { get; }
        IClientPlayerManager NetworkPlayerManager { get; }
        int GetClientForTeam(int teamId);
    }

    public interface IClientLobbyFacade : ICommonLobbyFacade
    {
        int LocalClientId { get; }
        int LocalTeamIdInControl { get; }
        LobbyHandshakeState HandshakeState { get; }
        MapProviderData CurrentMapProviderData { get; }
        List<MiniMapPreviewStartingLocation> StartingLocations { get; }
        IClientTeamManager NetworkTeamManager { get; }
        ILobbyTeamState[] GetForClient(int clientId);
        ILobbyTeamState GetTeamState(int teamId);
        bool HasClient(int teamId);
        bool IsClientInTeam(int teamId, int clientId);
        Team GetNetworkTeam(int teamId);
        string GetClientName(int clientId);
        int[] GetAllClients();
        int[] GetAllTeamColors();
        void Deserialize(string json);
    }

    public interface IServerLobbyFacade : ICommonLobbyFacade
    {
        void Deserialize(string json);
    }

    // The lobby kept in memory; teams and clients come from the game's network teams and players.
    public class LobbyFacade : IClientLobbyFacade, IServerLobbyFacade, ILobbyState
    {
        private readonly IGame _game;
        private readonly IJsonSerializer _serializer;

        public IGame Game => _game;

        public LobbyFacade(IGame game, IJsonSerializer serializer)
        {
            _game = game;
            _serializer = serializer;
            Commands = new LobbyCommands(this);
            if (_game.client != null)
            {
                _game.client.Teams.OnSynced += RaiseTeamsWithNewClients;
            }
        }

        // The clients of each network team, as last synced.
        private readonly Dictionary<int, string> _teamClients = new Dictionary<int, string>();

        // A team that a client took or left is an updated team of the lobby.
        private void RaiseTeamsWithNewClients()
        {
            foreach (Team team in _game.client.Teams.All)
            {
                string clients = string.Join(",", team.Clients);
                if (_teamClients.TryGetValue(team.TeamID, out string before) ? before != clients : team.HasClient)
                {
                    _teamClients[team.TeamID] = clients;
                    Commands.RaiseTeamUpdated(team.TeamID);
                }
            }
        }

        public LobbyState State { get; private set; } = new LobbyState();
        public LobbyCommands Commands { get; }
        public bool IsHosting => _game.isHosting;
        public int LocalClientId => _game.client.ClientID;
        public int LocalTeamIdInControl => GetForClient(LocalClientId).Select(x => x.Id).DefaultIfEmpty(-1).First();
        public LobbyStateType StateType => State.StateType;
        public LobbyHandshakeState HandshakeState => State.HandshakeState;
        public MapSettings MapSettings => State.MapSettings;
        public MapFormat.AdventureMapMetadata CurrentMap => State.CurrentMap;
        public MapProviderData CurrentMapProviderData => State.CurrentMapProviderData;
        public List<MiniMapPreviewStartingLocation> StartingLocations => State.StartingLocations;
        public IEnumerable<ILobbyTeamState> AllTeams => State.Teams;
        public IEnumerable<ILobbyTeamState> Teams => State.Teams;
        public IClientTeamManager NetworkTeamManager => _game.client.Teams;
        public IClientPlayerManager NetworkPlayerManager => _game.client.Players;

        public LobbyTeamState Find(int teamId)
        {
            return State.Teams.FirstOrDefault(x => x.Id == teamId);
        }

        public ILobbyTeamState GetTeamState(int teamId)
        {
            return Find(teamId);
        }

        public Team GetNetworkTeam(int teamId)
        {
            return _game.client.Teams.All.FirstOrDefault(x => x.TeamID == teamId);
        }

        public ILobbyTeamState[] GetForClient(int clientId)
        {
            return State.Teams.Where(x => IsClientInTeam(x.Id, clientId)).Cast<ILobbyTeamState>().ToArray();
        }

        public int GetClientForTeam(int teamId)
        {
            return GetNetworkTeam(teamId)?.Client ?? -1;
        }

        public bool HasClient(int teamId)
        {
            return GetNetworkTeam(teamId)?.HasClient ?? false;
        }

        public bool IsClientInTeam(int teamId, int clientId)
        {
            return GetNetworkTeam(teamId)?.Clients.Contains(clientId) ?? false;
        }

        public string GetClientName(int clientId)
        {
            return _game.client.Players.All.FirstOrDefault(x => x.ClientID == clientId)?.Name;
        }

        public int[] GetAllClients()
        {
            return _game.client.Players.All.Select(x => x.ClientID).ToArray();
        }

        public int[] GetAllTeamColors()
        {
            return State.Teams.Select(x => x.Color).ToArray();
        }

        public void Deserialize(string json)
        {
            State = _serializer.FromJson<LobbyState>(json) ?? new LobbyState();
        }
    }

    public interface ILobbyStateFactory
    {
        Async<LobbyState> Create(IGame game, MapProviderData mapData, Action<OnProgressPayload> onProgress);
    }

    // A new lobby for a map: its metadata, one team per team slot, default rules.
    public class LobbyStateFactory : ILobbyStateFactory
    {
        public static bool DisableAsyncLoading;

        private readonly IAdventureMapProvider _mapProvider;

        public LobbyStateFactory(IAdventureMapProvider mapProvider)
        {
            _mapProvider = mapProvider;
        }

        public Async<LobbyState> Create(IGame game, MapProviderData mapData, Action<OnProgressPayload> onProgress)
        {
            if (mapData == null)
            {
                return Async.MakePrecompleted(new LobbyState());
            }
            var result = new Async<LobbyState>();
            _mapProvider.GetLevelMetadata(mapData).FromUniTask().Wait(metadata =>
            {
                var state = new LobbyState { CurrentMapProviderData = mapData, CurrentMap = metadata ?? new MapFormat.AdventureMapMetadata() };
                state.Teams = LobbyState.Slots(state.CurrentMap.GetTotalPlayerCount());
                onProgress?.Invoke(new OnProgressPayload { ProgressPercent = 1f });
                result.Complete(state);
            });
            return result;
        }
    }

    public static class NameGenerator
    {
        // "Team" and the next free number.
        public static string GetTeamName(ILocalizationHandler localization)
        {
            return localization.GetText("Lobby/DefaultTeamName");
        }

        // A player name not yet used: the default name, numbered when taken.
        public static string GetPlayerName(ILocalizationHandler localization, IEnumerable<string> usedNames)
        {
            string baseName = localization.GetText("Lobby/DefaultPlayerName");
            HashSet<string> used = new HashSet<string>(usedNames ?? Enumerable.Empty<string>());
            string name = baseName;
            for (int i = 2; used.Contains(name); i++)
            {
                name = baseName + " " + i;
            }
            return name;
        }
    }
}

namespace SongsOfConquest.Common.Lobby
{
    using Fennelia.Networking.Commands;
    using Zenject;

    // The host starts the game: every side's lobby hears of it.
    public class StartGameCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public string GetDebugInfo() => string.Empty;
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(), ResponseProcessType.ProcessAndSend);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public string GetDebugInfo() => string.Empty;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [InjectOptional] private LobbyFacade _lobby;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _lobby?.Commands.RaiseCommand(response);
            }
        }
    }
}

namespace SongsOfConquest.Common.Lobby.Commands
{
    using Fennelia.Networking.Commands;
    using Zenject;

    // A team whose client left is freed on every side.
    public class ResetTeamLobbyCommand : ICommandContainer
    {
        public class Response : IDebuggableCommandResponse
        {
            public int TeamId;

            public Response(int teamId)
            {
                TeamId = teamId;
            }

            public string GetDebugInfo() => $"TeamId: {TeamId}";
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [InjectOptional] private LobbyFacade _lobby;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _lobby?.Commands.ResetTeam(response.TeamId);
                _lobby?.Commands.RaiseCommand(response);
            }
        }
    }
}

namespace SongsOfConquest.Common.Lobby
{
    using Client.Adventure.AsyncOperations;
    using Gamestate.Global;
    using Zenject;

    // The host's lobby setup: the current game's lobby, on every side, starts over as a new lobby (on the game's first skirmish map) or as the lobby of a loaded save.
    public static class LobbySetupCallbacks
    {
        public static Async SetupNewGameLobby(this IAOUtils aoUtils, NetworkLocation networkLocation, Action<OnProgressPayload> onProgress)
        {
            return Setup(LobbyStateType.New, onProgress);
        }

        public static Async SetupLoadedGameLobby(this IAOUtils aoUtils, AdventureState loadedState, SaveGameMetadata metadata)
        {
            // The host's server keeps the loaded state for the lobby's start.
            var cache = ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame?.server?.Context.GetInstance<Client.Adventure.Menu.Lobby.IServerLobbyCache>();
            if (cache != null)
            {
                cache.LoadedState = loadedState;
            }
            return Setup(LobbyStateType.Loaded, null);
        }

        private static Async Setup(LobbyStateType stateType, Action<OnProgressPayload> onProgress)
        {
            IGame game = ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame;
            // A new lobby starts on the first of the game's skirmish maps.
            IAdventureMapProvider maps = ProjectContext.Instance.Container.Resolve<IAdventureMapProvider>();
            MapProviderData firstMap = stateType == LobbyStateType.New ? maps.GetInternalSkirmishLevelsData().GetAwaiter().GetResult().FirstOrDefault() : null;
            foreach (LobbyFacade lobby in new[] { game?.server?.Context.GetInstance<LobbyFacade>(), game?.client.Context.GetInstance<LobbyFacade>() })
            {
                if (lobby != null)
                {
                    lobby.State.StateType = stateType;
                    if (firstMap != null && lobby.CurrentMapProviderData == null)
                    {
                        lobby.Commands.SetNewMap(firstMap, maps.GetLevelMetadata(firstMap).GetAwaiter().GetResult(), null, lobby == game.server?.Context.GetInstance<LobbyFacade>());
                    }
                }
            }
            onProgress?.Invoke(new OnProgressPayload { ProgressPercent = 1f });
            return Async.MakePrecompleted();
        }
    }
}
