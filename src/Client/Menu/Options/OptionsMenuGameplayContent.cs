using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;

namespace SongsOfConquest.Client.Menu.Options
{
    /// <summary>
    /// The gameplay options page: the camera close-ups when entering menus and the slow-motion
    /// exit after a battle. Each toggle writes straight to client settings as it changes.
    /// </summary>
    public class OptionsMenuGameplayContent : IOptionsContent
    {
        private readonly IClientSettings _clientSettings;

        public OptionsMenuGameplayContent(IClientSettings clientSettings)
        {
            _clientSettings = clientSettings;
        }

        public string NameKey => "Gameplay";

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            using (controller.SetAutoNavigationMode(false))
            {
                controller.AddToggle("EnableCloseupCamera", _clientSettings.EnableCloseupCamera, value => _clientSettings.EnableCloseupCamera = value);
                controller.AddToggle("BattleSlowmotionExit", _clientSettings.BattleSlowmotionExit, value => _clientSettings.BattleSlowmotionExit = value);
            }
        }

        public void OnContentOpened() { }

        public void OnContentClosed() { }
    }
}
