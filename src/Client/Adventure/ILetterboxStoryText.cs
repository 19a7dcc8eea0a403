/*
 * Declares a story text display that takes a localized header, body and sound key, with a forced
 * hide that can play sound.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure {
    public interface ILetterboxStoryText {
        public Async Show(string localizedHeader, string localizedBody, string soundKey);
        public void ForceHide(bool playSound);
    }
}
