/*
 * Names the actions a platform user button can perform.
 */
namespace SongsOfConquest.Client.Menu
{
    public enum PlatformUserButtonType
    {
        SetName,

        Mute,
        Unmute,

        Block,
        Unblock,

        ViewProfile,

        Report
    }
}
