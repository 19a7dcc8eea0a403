/*
 * A manager and a service that declare the same UpdateActivity method, which takes a
 * RichPresenceActivity.
 */
namespace SongsOfConquest.RichPresence
{
    public interface IRichPresenceManager
    {
        void UpdateActivity(RichPresenceActivity data);

    }

    public interface IRichPresenceService
    {
        void UpdateActivity(RichPresenceActivity data);
    }
}
