/*
 * Declares a poolable post-adventure stats menu with an async show.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu
{
    public interface IPostAdventureStatsMenu : IMenu, IPoolable
    {
        Async ShowMenu();
    }
}
