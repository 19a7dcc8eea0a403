using SongsOfConquest.Client.Menu.Utils;

namespace SongsOfConquest.Client.Menu.Options
{
    /// <summary>
    /// The controls page: the gamepad settings, then the hotkey bindings below a divider. Both
    /// halves are the pages that draw them on their own, so opening and closing reach both.
    /// </summary>
    public class OptionsMenuControlsContent : IOptionsContent
    {
        private readonly OptionsMenuGamepadContent _gamepadContent;
        private readonly OptionsMenuKeyBindContent _keyBindContent;

        public OptionsMenuControlsContent(OptionsMenuGamepadContent gamepadContent, OptionsMenuKeyBindContent keyBindContent)
        {
            _gamepadContent = gamepadContent;
            _keyBindContent = keyBindContent;
        }

        public string NameKey => "Controls";

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            _gamepadContent.Draw(optionsMenu, controller);
            controller.AddDivider();
            _keyBindContent.Draw(optionsMenu, controller);
        }

        public void OnContentOpened()
        {
            _gamepadContent.OnContentOpened();
            _keyBindContent.OnContentOpened();
        }

        public void OnContentClosed()
        {
            _gamepadContent.OnContentClosed();
            _keyBindContent.OnContentClosed();
        }
    }
}
