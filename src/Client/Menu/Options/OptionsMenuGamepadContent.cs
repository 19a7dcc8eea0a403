using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;

namespace SongsOfConquest.Client.Menu.Options
{
	/// <summary>
	/// Builds the Gamepad page of the options menu as three toggles.
	/// </summary>
	public class OptionsMenuGamepadContent : IOptionsContent
	{
		private IClientSettings _clientSettings;

		public OptionsMenuGamepadContent(IClientSettings clientSettings)
		{
			_clientSettings = clientSettings;
		}

		public string NameKey => "Gamepad";

		public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
		{
			// Auto-navigation is turned off only for the controls added inside this block.
			using (controller.SetAutoNavigationMode(false))
			{
				var settings = _clientSettings.Gamepad;

				// Each toggle starts from the current setting, and its callback writes the new
				// value straight back to the same gamepad settings object.
				controller.AddToggle("Enable",
					settings.EnableGamepad,
					(value) => settings.EnableGamepad = value
				);

				controller.AddToggle("Auto path on release",
					settings.AutoPathOnRelease,
					(value) => settings.AutoPathOnRelease = value
				);

				controller.AddToggle("Auto Path",
					settings.AutoPath,
					(value) => settings.AutoPath = value
				);
			}
		}

		public void OnContentOpened()
		{
		}

		public void OnContentClosed()
		{
		}
	}
}
