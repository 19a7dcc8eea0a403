using Fennelia.Sound;

namespace SongsOfConquest.Client.Menu.Utils
{
    public enum MenuSounds
    {
        OPTION_CONFIRM
    }

    /// <summary>
    /// Plays the menu's own feedback sounds from places that have no injected sound manager,
    /// such as the controls built by the menu factory.
    /// </summary>
    public static class MenuSoundManager
    {
        public static void PlayMenuSound(MenuSounds sound)
        {
            switch (sound)
            {
                case MenuSounds.OPTION_CONFIRM:
                    SoundManager.Instance.PostEvent("Common_DefaultClick");
                    break;
            }
        }
    }
}
