/*
 * Accepts a multiplayer invite either as a raw connect string or as a parsed payload.
 */
namespace SongsOfConquest.SocialPlatforms
{
    public interface IHotlinkManager
    {
        void AcceptMultiplayerInvite(string connectString);
        void AcceptMultiplayerInvite(MultiplayerInvitePayload payload);
    }
}
