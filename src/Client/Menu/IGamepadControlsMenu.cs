/*
 * Declares a gamepad controls menu that is shown async for an input level, and hidden.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Client.Menu
{
    public interface IGamepadControlsMenu
    {
        Async Show(InputLevel inputLevel);
        void Hide();
    }
}
