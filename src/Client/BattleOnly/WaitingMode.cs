/*
 * Names what battle-only play may be waiting on.
 */
namespace SongsOfConquest.Client.BattleOnly
{
    public enum WaitingMode
    {
        CreatingRoom,
        JoiningRoom,
        MatchmakingOnline,
        SettingUpAIGame
    }
}
