/*
 * Declares a menu shown asynchronously for one team id and hidden synchronously.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventurePlayerMenu
    {
        public Async Show(int teamId);
        public void Hide();
    }
}
