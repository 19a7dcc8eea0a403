using Fennelia.Sound;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Options
{
    /// <summary>
    /// The audio options page: the master volume, from 0 to 100. The value is kept in client
    /// settings and handed to the sound manager, both when it changes and when the page is
    /// installed, so the stored volume is in force from the first menu on.
    /// </summary>
    public class OptionsMenuAudioContent : IOptionsContent, IInitializable
    {
        private const float MaxVolume = 100f;

        private readonly IClientSettings _clientSettings;
        private readonly ISoundManager _soundManager;

        public OptionsMenuAudioContent(IClientSettings clientSettings, ISoundManager soundManager)
        {
            _clientSettings = clientSettings;
            _soundManager = soundManager;
        }

        public string NameKey => "Audio";

        public void Initialize()
        {
            ApplyMasterVolume();
        }

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            using (controller.SetAutoNavigationMode(false))
            {
                var slider = controller.AddSlider("MasterVolume", _clientSettings.MasterVolume, 0f, MaxVolume, HandleMasterVolumeChanged);
                slider.UseWholeNumbers = true;
            }
        }

        private void HandleMasterVolumeChanged(float value)
        {
            _clientSettings.MasterVolume = Mathf.Clamp(value, 0f, MaxVolume);
            ApplyMasterVolume();
        }

        private void ApplyMasterVolume()
        {
            _soundManager.SetMasterVolume(_clientSettings.MasterVolume);
        }

        public void OnContentOpened() { }

        public void OnContentClosed() { }
    }
}
