/*
 * Registers the kingdom information HUD and its four menus with the Zenject container, using menu
 * objects and HUD settings assigned in the inspector. Each menu is bound only for injection into
 * the HUD, so no other class can resolve it. The HUD itself is exposed under its own type and all
 * of its interfaces.
 */
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class KingdomInformationHUDInstaller : MonoInstaller<KingdomInformationHUDInstaller>
    {
        [SerializeField]
        private KingdomInformationHUD.Settings _hudSettings;

        [SerializeField] 
        private KingdomTroopOverviewMenu _troopOverviewMenu;

        [SerializeField] 
        private KingdomEntityOverviewMenu _entityOverviewMenu;
        
        [SerializeField] 
        private ResearchMenu _researchMenu;
        
        /// <summary>
        /// Both attributes let Unity load data serialized under either of these field names into
        /// this field.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("_coopMenu")]
        [UnityEngine.Serialization.FormerlySerializedAs("multiplayerMenu")]
        [SerializeField]
        private AdventurePlayerMenu adventurePlayerMenu;


        public override void InstallBindings()
        {
            Container.Bind<IKingdomTroopOverviewMenu>().FromInstance(_troopOverviewMenu).AsSingle().WhenInjectedInto<KingdomInformationHUD>();
            Container.Bind<IKingdomEntityOverviewMenu>().FromInstance(_entityOverviewMenu).AsSingle().WhenInjectedInto<KingdomInformationHUD>();
            Container.Bind<IResearchMenu>().FromInstance(_researchMenu).AsSingle().WhenInjectedInto<KingdomInformationHUD>();
            Container.Bind<IAdventurePlayerMenu>().FromInstance(adventurePlayerMenu).AsSingle().WhenInjectedInto<KingdomInformationHUD>();

            Container.Bind<KingdomInformationHUD.Settings>().FromInstance(_hudSettings).AsSingle();
            // NonLazy makes the container create the HUD while it is being built, not at the first
            // request.
            Container.BindInterfacesAndSelfTo<KingdomInformationHUD>().AsSingle().NonLazy();
        }
    }
}
