/*
 * Publishes rich presence to Steam by joining the activity's State and Details with " - " under a
 * single "steam_display" key.
 */
using Fennelia.SocialPlatforms.Steam;

namespace SongsOfConquest.RichPresence
{
    public class SteamRichPresenceService : IRichPresenceService
    {
        private readonly ISteamWrapper _steamWrapper;

        public SteamRichPresenceService(ISteamWrapper steamWrapper)
        {
            _steamWrapper = steamWrapper;
        }

        // Details: https://partner.steamgames.com/doc/api/ISteamFriends#SetRichPresence
        public void UpdateActivity(RichPresenceActivity data)
        {
            // For example, State "A" and Details "B" produce "A - B".
            _steamWrapper.UpdateRichPresenceStatus("steam_display", data.State + " - " + data.Details);
        }
    }
}
