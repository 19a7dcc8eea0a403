/*
 * Declares a poolable save/load menu opened async with a menu mode and an adventure game mode.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Menu
{
    public interface ISaveLoadGameMenu : IMenu, IPoolable
    {
        Async Open(SaveLoadGameMenu.Mode mode, AdventureGameMode gameMode);
    }
}
