/*
 * Names the game setup screens, with None as the default zero value.
 */
namespace SongsOfConquest.Client.Menu
{
    public enum GameSetupMenu
    {
        None,

        Lobby,

        MapType,
        AllMaps,
        RandomMap,
        ChallengeMap
    }
}
