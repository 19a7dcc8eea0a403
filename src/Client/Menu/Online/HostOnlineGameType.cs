/*
 * Names how an online game is hosted: new, loaded, or adventure session.
 */
namespace SongsOfConquest.Client.Menu.Online
{
    public enum HostOnlineGameType
    {
        New,
        LoadedGame,
        AdventureSession
    }
}
