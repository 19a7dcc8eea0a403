/*
 * Plain data carrying the state, details and large-image tooltip for a rich presence update.
 */
using Zenject;

namespace SongsOfConquest.RichPresence
{
    public class RichPresenceActivity
    {
        public string State;
        public string Details;
        public string LargeImageTooltip;
    }
}
