// Stand-in for the game's networking library: the game, its client and server sides, players, messages and results; nothing reaches a network.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Games;
using Fennelia.Utilities;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace Fennelia.Networking
{
    public enum GameMode
    {
        Standalone,
        Adventure,
        Battle,
        BattleOnly,
        OnlineBattle,
        MultiPlayer,
        Multiplayer = MultiPlayer,
        LanHostClient,
        CrossPlatform,
        PlayerVsPlayer
    }

    public enum NetworkRegion
    {
        Default,
        UnitedStates
    }

    public enum NetworkError
    {
        None,
        NoNetwork,
        NotConnected,
        NotInLobby,
        LobbyNotFound,
        LobbyClosed
    }

    public class AsyncNetworkResponse
    {
        public bool success;
        public NetworkError error;

        public static AsyncNetworkResponse Failed(NetworkError error)
        {
            return new AsyncNetworkResponse { error = error };
        }
    }

    public class AsyncNetworkResponse<T> : AsyncNetworkResponse
    {
        public T value;

        public static AsyncNetworkResponse<T> Succeeded(T value)
        {
            return new AsyncNetworkResponse<T> { success = true, value = value };
        }

        public new static AsyncNetworkResponse<T> Failed(NetworkError error)
        {
            return new AsyncNetworkResponse<T> { error = error };
        }
    }

    // A side's own container: the services of the client or of the server of one game.
    public class GameContext
    {
        public GameContext(DiContainer container)
        {
            Container = container;
        }

        public DiContainer Container { get; }

        public static implicit operator DiContainer(GameContext context)
        {
            return context?.Container;
        }

        public bool HasInstance<T>()
        {
            return Container.HasBinding<T>();
        }

        public T GetInstance<T>()
        {
            return Container.HasBinding<T>() ? Container.Resolve<T>() : default;
        }

        public T GetInstance<T>(object identifier)
        {
            return Container.ResolveId<T>(identifier);
        }

        public T[] GetAllInstances<T>()
        {
            return Container.ResolveAll<T>().ToArray();
        }
    }

    public interface IPlayer
    {
        int ClientID { get; }

        string Name { get; }
    }

    public interface INetworkPlayer
    {
        int id { get; }

        string userID { get; }
    }

    public class NetworkPlayer : INetworkPlayer
    {
        public NetworkPlayer(int id, string userID)
        {
            this.id = id;
            this.userID = userID;
        }

        public int id { get; }

        public string userID { get; }
    }

    public class NetworkMessage
    {
        public NetworkMessage(string identifier, string data)
        {
            Identifier = identifier;
            Data = data;
        }

        public string Identifier { get; }

        public string Data { get; }

        public string DataString => Data;
    }

    public interface INetworkClient
    {
        event Action<NetworkMessage> onMessageReceived;

        event Action<INetworkPlayer> OnHostSwitched;

        void Send(NetworkMessage message);
    }

    public interface INetworkServer
    {
        event Action<int, NetworkMessage> onMessageReceived;

        void SendAll(NetworkMessage message);
    }

    public class GameProperties
    {
        private string _gameName;
        private bool _isInviteOnly;
        private bool _isOpen = true;
        private int _playerCount;
        private int _maxPlayers;
        private bool _startedFromEditor;

        public GameProperties(string gameId, int maxPlayers)
        {
            this.gameId = gameId;
            _maxPlayers = maxPlayers;
        }

        public event Action OnUpdated;

        public string gameId { get; }

        public string gameName { get => _gameName; set => Set(ref _gameName, value); }

        public bool isInviteOnly { get => _isInviteOnly; set => Set(ref _isInviteOnly, value); }

        public bool isOpen { get => _isOpen; set => Set(ref _isOpen, value); }

        public int playerCount { get => _playerCount; set => Set(ref _playerCount, value); }

        public int maxPlayers { get => _maxPlayers; set => Set(ref _maxPlayers, value); }

        public void SetStartedFromEditor()
        {
            Set(ref _startedFromEditor, true);
        }

        public bool GetStartedFromEditor()
        {
            return _startedFromEditor;
        }

        private void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            OnUpdated?.Invoke();
        }
    }

    public interface IClient
    {
        int ClientID { get; }

        GameContext Context { get; }

        IClientCommandProcessor Commands { get; }

        IClientTeamManager Teams { get; }

        IClientPlayerManager Players { get; }
    }

    public interface IServer
    {
        GameContext Context { get; }

        IServerCommandProcessor Commands { get; }

        IServerTeamManager Teams { get; }

        IServerPlayerManager Players { get; }
    }

    public interface IGame
    {
        IClient client { get; }

        IServer server { get; }

        bool isHosting { get; }

        bool isOnline { get; }

        string gameCode { get; }

        GameProperties properties { get; }

        INetworkPlayer GetNetworkPlayer(int clientId);

        void CreateServer();
    }

    public interface ILavaNetManager
    {
        IGame currentGame { get; }

        bool isConnected { get; }

        bool isInLobby { get; }

        string currentLobby { get; }

        NetworkRegion currentRegion { get; }

        Async<AsyncNetworkResponse<IGame>> CreateLocalGame(byte maxPlayers = 8);

        Async<AsyncNetworkResponse> ConnectOnline(string userId, NetworkRegion region);

        void DisconnectOnline();

        Async<AsyncNetworkResponse> JoinOnlineLobby(string lobbyName);

        Async<AsyncNetworkResponse> LeaveOnlineLobby();

        Async<AsyncNetworkResponse<IGame>> JoinOnlineRandomOrCreateGame(int gameType);

        Async<AsyncNetworkResponse<IGame>> CreateOnlineGame(int gameType);

        Async<AsyncNetworkResponse<INetworkGameInfo[]>> GetGameList();
    }

    public interface INetworkGameInfo
    {
        string GameId { get; }

        string GameName { get; }

        string ApplicationVersion { get; }

        bool IsOpen { get; }

        bool IsInviteOnly { get; }

        int PlayerCount { get; }

        int MaxPlayers { get; }
    }

    public interface INetworkProjectUpdater
    {
        void SimulateClientTimeout(float seconds);
    }

    // A simulated timeout drops this client's connection to its game's host, as when the host stops answering:
    // a joined game loses its host, whose leaving the client's own handlers report.
    public class NetworkProjectUpdater : INetworkProjectUpdater
    {
        private readonly ILavaNetManager _lavaNetManager;

        public NetworkProjectUpdater(ILavaNetManager lavaNetManager)
        {
            _lavaNetManager = lavaNetManager;
        }

        public void SimulateClientTimeout(float seconds)
        {
            if (_lavaNetManager.currentGame is LocalGame game && !game.isHosting && game.Host != null)
            {
                game.Disconnect(game.Host.HostClientId);
            }
        }
    }

    public struct ValidationResult
    {
        public const int SUCCESS = 0;
        public const int NOT_ALLOWED = 1;
        public const int NOT_ENOUGH_RESOURCES = 2;
        public const int MAP_ENTITY_NOT_FOUND = 3;
        public const int MAP_ENTITY_LACKS_COMPONENT = 4;
        public const int NOT_ENOUGH_TROOPS = 5;
        public const int NOT_ENOUGH_TROOP_SLOTS = 7;
        public const int PURCHASER_ISNT_COMMANDER = 8;
        public const int COMMANDER_ISNT_NEAR = 9;
        public const int MAP_ENTITY_IS_RALLYPOINT = 11;

        public bool success;
        public int errorCode;

        public ValidationResult(bool success, int errorCode)
        {
            this.success = success;
            this.errorCode = errorCode;
        }

        public static ValidationResult Succeed()
        {
            return new ValidationResult(true, SUCCESS);
        }

        public static ValidationResult Fail(int errorCode)
        {
            return new ValidationResult(false, errorCode);
        }

        public override string ToString()
        {
            return success ? "Success" : $"Failed ({errorCode})";
        }
    }

    public interface ICommandRequest
    {
    }

    public interface ICommandResponse
    {
    }

    public class HostGameResult
    {
        public bool Success;
        public string ErrorMessage;
        public IGame Game;
    }

    public class JoinGameResult
    {
        public bool Success;
        public string ErrorMessage;
    }

    public class LocalAdventureResult
    {
        public bool Success;
        public string ErrorMessage;
    }

    public class ConnectAuthenticationPayload
    {
    }

    public static class OnlineExtensions
    {
        public static string GetLocalizedNetworkRegion(this NetworkRegion region, ILocalizationHandler localizationHandler)
        {
            return localizationHandler.GetText("Networking/Region/" + region);
        }

        public static string GetLocalizedNetworkRegion(this ILocalizationHandler localizationHandler, NetworkRegion region)
        {
            return region.GetLocalizedNetworkRegion(localizationHandler);
        }

        public static string GetLocalizedNetworkError(this NetworkError error, ILocalizationHandler localizationHandler)
        {
            return localizationHandler.GetText("Networking/Error/" + error);
        }

        public static string GetLocalizedGameModeName(this ILocalizationHandler localizationHandler, GameMode gameMode)
        {
            return localizationHandler.GetText("Networking/GameMode/" + gameMode);
        }
    }
}
