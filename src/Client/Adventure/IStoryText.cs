/*
 * Declares a story text display taking a localized header, body and sound key, with a forced hide.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure {
    public interface IStoryText {
        public Async Show(string localizedHeader, string localizedBody, string soundKey);
        public void ForceHide();
    }
}
