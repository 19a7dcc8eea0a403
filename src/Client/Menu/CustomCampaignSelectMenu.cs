using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class CustomCampaignSelectMenu : MonoInstaller<CustomCampaignSelectMenu>
    { // Intall the control script that handles all of the input and logic
        [SerializeField] CustomCampaignSelectMenuBehavior.Settings _settings;

        /// <summary>
        /// Settings are only visible to the menu behavior; NonLazy creates that behavior at install
        /// time instead of on first request.
        /// </summary>
        public override void InstallBindings()
        {
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<CustomCampaignSelectMenuBehavior>();

            Container.BindInterfacesAndSelfTo<CustomCampaignSelectMenuBehavior>().AsSingle().NonLazy();
        }
    }
}
