using SongsOfConquest.Common.Gamestate.Global;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    // What the hosting server keeps for its lobby: the saved game being continued, if any.
    public interface IServerLobbyCache
    {
        IAdventureState LoadedState { get; set; }
    }

    public class ServerLobbyCache : IServerLobbyCache
    {
        public IAdventureState LoadedState { get; set; }
    }
}
