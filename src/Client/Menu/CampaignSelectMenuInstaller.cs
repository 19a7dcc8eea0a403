/*
 * Binds the inspector-edited settings only into CampaignSelectMenu and registers the menu as a
 * single instance created at install time, with its interfaces bound so Zenject runs its
 * Initialize and Dispose.
 */
using SongsOfConquest.Client.UI;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
	[RequireComponent(typeof(UITransform))]
	public class CampaignSelectMenuInstaller : MonoInstaller<CampaignSelectMenuInstaller>
	{
		[SerializeField]
		private CampaignSelectMenu.Settings _settings = new CampaignSelectMenu.Settings();

		public override void InstallBindings()
		{
			Container.Bind<CampaignSelectMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<CampaignSelectMenu>();
			Container.BindInterfacesAndSelfTo<CampaignSelectMenu>().AsSingle().NonLazy();
		}
	}
}
