/*
 * Registers the campaign map's selected information view together with its inspector-set settings,
 * which are bound only for injection into that view.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class CampaignMapSelectedInformationViewInstaller : MonoInstaller<CampaignMapSelectedInformationViewInstaller>
	{
		[SerializeField]
		private CampaignMapSelectedInformationView.Settings _settings = new CampaignMapSelectedInformationView.Settings();

		public override void InstallBindings()
		{
			Container.Bind<CampaignMapSelectedInformationView.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<CampaignMapSelectedInformationView>();
			// Only the view's interfaces are bound, all to one shared instance.
			Container.BindInterfacesTo<CampaignMapSelectedInformationView>().AsSingle();
		}
	}
}
