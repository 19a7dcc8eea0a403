using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// A menu that the menu system opens and closes on its stack.
    /// </summary>
    public interface IMenu : IPoolable
    {
        bool ShowOnStart { get; }
        void OnOpened();
        void OnClosed();
    }
}
