/*
 * Declares an online client menu with a single async open.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Menu
{
    public interface IOnlineClientMenu
    {
        Async Open();
    }
}
