/*
 * Declares a map select menu whose Show yields a nullable MapProviderData, and a method that
 * builds info text from map data and its metadata.
 */
using SongsOfConquest.Client.Basic;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public interface ILobbyMapSelectMenu
    {
        Async<MapProviderData?> Show();
        
        string GetMapInfoText(MapProviderData mapData, AdventureMapMetadata metadata);
    }
}
