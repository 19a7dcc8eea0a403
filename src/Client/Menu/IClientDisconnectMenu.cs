/*
 * Declares a client disconnect menu whose Open returns an Async that callers can wait on.
 */
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI.Loading;
using SongsOfConquest.Client.UI.SettingsMenu;
using SongsOfConquest.Common.Network;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public interface IClientDisconnectMenu
    {
        Async Open();
    }
}
