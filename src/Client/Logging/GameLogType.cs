/*
 * Names the categories that game log entries are added and fetched under.
 */
namespace SongsOfConquest.Client.Logging
{
    public enum GameLogType
    {
        AlwaysShow,
        AdventureOnly,
        BattleOnly,
        Chat
    }
}
