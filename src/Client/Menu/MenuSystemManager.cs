/*
 * Holds the current main and adventure menu systems so other code can reach both through one
 * service; each property stays null until its Set overload is called, and a later call replaces
 * the earlier value.
 */
namespace SongsOfConquest.Client.Menu
{
    using SongsOfConquest.Client.Adventure;

    public interface IMenuSystemManager
    {
        public IMenuSystem Main { get; }
        public IAdventureMenuSystem AdventureMenusystem { get; }

        void Set(IMenuSystem menuSystem);
        void Set(IAdventureMenuSystem adventureMenuSystem);
    }

    public class MenuSystemManager : IMenuSystemManager
    {
        private IMenuSystem _main;
        private IAdventureMenuSystem _adventureMenuSystem;

        public void Set(IMenuSystem menuSystem) { _main = menuSystem; }
        public void Set(IAdventureMenuSystem adventureMenuSystem) { _adventureMenuSystem = adventureMenuSystem; }

        public IMenuSystem Main => _main;
        public IAdventureMenuSystem AdventureMenusystem => _adventureMenuSystem;
    }
}
