/*
 * Passes each activity update to every injected rich presence service in array order, so callers
 * deal with one manager instead of each service.
 */
namespace SongsOfConquest.RichPresence
{
    public class RichPresenceManager : IRichPresenceManager
    {
        private IRichPresenceService[] _allServices;

        public RichPresenceManager(IRichPresenceService[] allServices)
        {
            _allServices = allServices;
        }
        
        public void UpdateActivity(RichPresenceActivity data)
        {
            foreach (var service in _allServices)
            {
                service.UpdateActivity(data);
            }
        }
    }
}
