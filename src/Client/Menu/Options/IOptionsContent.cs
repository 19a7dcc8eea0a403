/*
 * Declares a named options page drawn into the options menu with a factory controller. It is
 * notified when opened and closed.
 */
using SongsOfConquest.Client.Menu.Utils;

namespace SongsOfConquest.Client.Menu.Options
{
    public interface IOptionsContent
    {
        string NameKey { get; }
        void Draw(OptionsMenu optionsMenu, MenuFactoryController controller);

        void OnContentOpened();
        void OnContentClosed();
    }
}
