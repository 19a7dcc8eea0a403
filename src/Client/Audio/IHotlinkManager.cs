/*
 * Accepts a multiplayer invite from either a connect string or a payload.
 */
namespace SongsOfConquest.Client.Audio
{
    public interface IHotlinkManager
    {
        void AcceptMultiplayerInvite(string connectString);

        void AcceptMultiplayerInvite(MultiplayerInvitePayload payload);
    }
}
