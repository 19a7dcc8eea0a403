/*
 * Declares a menu opened with a RandomEventResult that returns an Async, with a separate hide.
 */
using SongsOfConquest.Common.Adventure;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure {
  public interface IRandomEventMenu {
    Async Open(RandomEventResult result);
    void Hide();
  }
}
