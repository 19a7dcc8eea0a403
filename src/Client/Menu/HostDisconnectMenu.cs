/*
 * Shows a blocking notice that the host has disconnected, and tracks whether the notice is visible
 * through IsOpen. The installer gives the notice and the host migration handler their own
 * settings, each bound only into its own consumer. Both are created at startup as singletons.
 */
using System;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class HostDisconnectMenu : IHostDisconnectMenu
	{
		[Serializable]
		public class Settings
		{
			public UITransform MainTransform;
			public CanvasGroup ContainerCanvasGroup;

			public UITextMesh HeaderText;
			public UITextMesh DescriptionText;

			public UIButton UIBlocker;
		}

		private Settings _settings;
		private ILocalizationHandler _localization;

		public bool IsOpen { get; private set; }

		public HostDisconnectMenu(Settings settings, ILocalizationHandler localization)
		{
			_settings = settings;
			_localization = localization;
			// Hiding in the constructor means the notice starts hidden as soon as it is made.
			Hide();
		}

		public void Show()
		{
			IsOpen = true;
			// Moving to the last sibling draws the notice above the other UI under the same
			// parent.
			_settings.MainTransform.MakeLastSibling();
			_settings.UIBlocker.gameObject.SetActive(true);
			_settings.ContainerCanvasGroup.gameObject.SetActive(true);
			// The texts are looked up on each Show, so they follow the current localization.
			_settings.HeaderText.Text = _localization.GetText("Common/HostDisconnectMenu/Title");
			_settings.DescriptionText.Text = _localization.GetText($"Common/HostDisconnectMenu/Description");
		}

		public void Hide()
		{
			_settings.ContainerCanvasGroup.gameObject.SetActive(false);
			_settings.UIBlocker.gameObject.SetActive(false);
			IsOpen = false;
		}
	}

	public class HostDisconnectMenuInstaller : MonoInstaller<HostDisconnectMenuInstaller>
	{
		[SerializeField] private HostDisconnectMenu.Settings _settings;
		[SerializeField] private Client.Game.HostMigrationHandler.Settings _migrationSettings;

		public override void InstallBindings()
		{
			Container.Bind<HostDisconnectMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<HostDisconnectMenu>();
			// NonLazy creates the notice at install time, so the constructor's Hide runs before
			// anything asks for it.
			Container.BindInterfacesAndSelfTo<HostDisconnectMenu>().AsSingle().NonLazy();

			Container.Bind<Client.Game.HostMigrationHandler.Settings>().FromInstance(_migrationSettings).AsSingle().WhenInjectedInto<Client.Game.HostMigrationHandler>();
			Container.BindInterfacesAndSelfTo<Client.Game.HostMigrationHandler>().AsSingle().NonLazy();
		}
	}
}
