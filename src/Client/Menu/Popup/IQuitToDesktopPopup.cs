/*
 * Declares a poolable quit-to-desktop popup whose async show returns a response.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu.Popup
{
    public interface IQuitToDesktopPopup : IMenu, IPoolable
    {
        Async<AsyncResponse> Show();
    }
}
