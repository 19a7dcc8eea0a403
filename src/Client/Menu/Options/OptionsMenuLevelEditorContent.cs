/*
 * Shows the level editor page as four toggles. Each toggle reads its client setting when drawn and
 * writes each change straight back to that setting.
 */
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuLevelEditorContent : IOptionsContent
    {
        IClientSettings _clientSettings;
        public string NameKey => "LevelEditor";

        public OptionsMenuLevelEditorContent(IClientSettings clientSettings)
        {
            _clientSettings = clientSettings;
        }

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            // Auto navigation is switched off only for the scope of this using block, while the
            // toggles are added. Each toggle's label text is the same as its setting's name.
            using (controller.SetAutoNavigationMode(false))
            {
                controller.AddToggle("LevelEditorAutoLoadPrevious", _clientSettings.LevelEditorAutoLoadPrevious, value => _clientSettings.LevelEditorAutoLoadPrevious = value);
                controller.AddToggle("LevelEditorShowGizmos", _clientSettings.LevelEditorShowGizmos, value => _clientSettings.LevelEditorShowGizmos = value);
                controller.AddToggle("UseAdventureMusicInLevelEditor", _clientSettings.UseAdventureMusicInLevelEditor, value => _clientSettings.UseAdventureMusicInLevelEditor = value);
                controller.AddToggle("AllowLargerStackSizesInLevelEditor", _clientSettings.AllowLargerStackSizesInLevelEditor, value => _clientSettings.AllowLargerStackSizesInLevelEditor = value);
            }
        }

        /// <summary>
        /// There is nothing to subscribe or release, since the page keeps no state besides the
        /// settings reference.
        /// </summary>
        public void OnContentOpened() { }

        public void OnContentClosed() { }
    }
}
