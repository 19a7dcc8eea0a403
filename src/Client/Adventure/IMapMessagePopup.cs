/*
 * Declares a popup with a localized header and body, an option to show it to the right, and a hide
 * with optional sound.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure {
  public interface IMapMessagePopup {
    public Async Show(string localizedHeader, string localizedBody, bool showToTheRight);
    public void Hide(bool playSound);
  }
}
