// Stand-in for the online lobby server: the games it lists are kept in memory (one open game of another player from the start, and those its callers list), each in the default lobby or a named one (the online battles'); nothing reaches the network.
using System.Collections.Generic;
using System.Linq;

namespace Fennelia.Networking
{
    public class NetworkGameInfo : INetworkGameInfo
    {
        public string GameId { get; set; }
        public string GameName { get; set; }
        public string ApplicationVersion { get; set; } = UnityEngine.Application.version;
        public bool IsOpen { get; set; } = true;
        public bool IsInviteOnly { get; set; }
        public int PlayerCount { get; set; } = 1;
        public int MaxPlayers { get; set; } = 8;
        // The named lobby the game is listed in (null: the default lobby).
        public string Lobby { get; set; }
    }

    public class LobbyServer
    {
        // Another player's open game is listed from the start.
        public List<NetworkGameInfo> Games { get; } = new List<NetworkGameInfo> { new NetworkGameInfo { GameId = "FRIDAY01", GameName = "Friday game", PlayerCount = 1, MaxPlayers = 4 } };

        // The named lobbies, whose games are listed apart from the default lobby's: the online battles'.
        public List<string> Lobbies { get; } = new List<string> { "OnlineBattle" };

        public NetworkGameInfo Find(string gameId)
        {
            return Games.FirstOrDefault(x => x.GameId == gameId);
        }

        public bool CanJoin(NetworkGameInfo game)
        {
            return game != null && game.IsOpen && game.PlayerCount < game.MaxPlayers;
        }
    }
}
