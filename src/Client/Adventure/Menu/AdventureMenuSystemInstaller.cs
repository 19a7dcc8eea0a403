/*
 * Registers the adventure-mode menus, popups and panels with the Zenject container as single
 * instances that are created eagerly, each built from a prefab assigned on this asset.
 * InstallBindings first looks up two parent transforms under the container's default parent, then
 * binds each menu in one of two ways. Prefabs that carry their own context are instantiated as
 * sub-containers, and the interface is resolved from inside them. Plain prefabs are instantiated,
 * and the bound component is taken from them and injected from this container. A few non-prefab
 * services, the tooltip details drawer and the focus camera are bound alongside them.
 */
using SongsOfConquest.Client.Adventure.Menu;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Common.Details;
using Zenject;
using UnityEngine;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Adventure.UI.Trading;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Adventure.Menu
{
    /// <summary>
    /// Appears in the Unity create-asset menu, so the installer is a project asset whose prefab
    /// fields are filled in the inspector rather than in code.
    /// </summary>
    [CreateAssetMenu(fileName = "AdventureMenuSystem", menuName = "Commanders/Installers/AdventureMenuSystem Installer")]
    public class AdventureMenuSystemInstaller : ScriptableObjectInstaller<AdventureMenuSystemInstaller>
    {
        /// <summary>
        /// Each prefab below feeds exactly one binding in InstallBindings, so adding a menu means
        /// adding both a field here and a binding there.
        /// </summary>
        [Header("Menu prefabs")]
        public GameObject TeleportMenuPrefab;
        public GameObject ArtifactMarketMenuPrefab;
        public GameObject NewRoundPopupPrefab;
        public GameObject DwellingInteractionMenuPrefab;
        public GameObject RallyPointInteractionMenuPrefab;
        public GameObject DefenceMenuPrefab;
        public GameObject TownInteractionMenuPrefab;
        public GameObject CommanderLevelUpMenuPrefab;
        public GameObject TradingMenuPrefab;
        public GameObject BattleMenuPrefab;
        public GameObject ClaimMenuPrefab;
        public GameObject WorldMenuPrefab;
        public GameObject WorldConfirmMenuPrefab;
        public GameObject LoreWorldPanelPrefab;
        public GameObject PostAdventureMenuPrefab;
        public GameObject WorldRewardPanelPrefab;
        public GameObject LetterboxStoryTextPrefab;
        public GameObject StoryTextPrefab;
        public GameObject HintPopupPrefab;
        public GameObject RandomEventMenuPrefab;
        public GameObject AdventurePostGameMenuPrefab;
        public GameObject HostileJoinMenuPrefab;
        /// <summary>
        /// This prefab is parented under the misc canvas instead of the adventure menus parent.
        /// </summary>
        public GameObject OnlineClientStatusMenu;
        public GameObject MapEntityMiniMenuPrefab;
        public GameObject PurchaseWielderMenuPrefab;
        public GameObject BuildMenuPrefab;
        public GameObject GamepadTroopManagementPrefab;
        public GameObject CustomMessageMenuPrefab;

        /// <summary>
        /// Instantiated without UnderTransform, so Zenject places it under the container's default
        /// parent.
        /// </summary>
        [Header("Menu focus camera")]
        public GameObject MenuFocusCameraPrefab;
        
        /// <summary>
        /// These three manifests are not bound directly; they are only handed to
        /// DetailsDrawer.Install.
        /// </summary>
        [Header("Integrate tooltip")]
        [SerializeField] private DetailsComponentManifest _detailsComponentManifest;
        [SerializeField] private MenuIconManifest _menuIconManifest;
        [SerializeField] private MenuFactoryCollectionSettings _menuFactorySettings;

        /// <summary>
        /// Every binding uses AsSingle and NonLazy, so one instance of each menu exists per
        /// container and is created when the container starts, not on first injection.
        /// </summary>
        public override void InstallBindings()
        {
            // Parent transform for almost every instantiated menu below, found by child name under
            // the container's default parent.
            var adventureMenus = Container.DefaultParent.FindChildWithName("AdventureMenusParent");
            // Only the online client status menu uses this parent.
            var onlineClentMenuParent = Container.DefaultParent.FindChildWithName("MiscCanvas");

            // Bound to its own type and all of its interfaces, so consumers can inject it through
            // any of them.
            Container.BindInterfacesAndSelfTo<ReactiveAdventureMenuSystem>().AsSingle().NonLazy();
            
            // Receives this container and the three serialized manifests, so whatever it registers
            // is visible to the menus bound below.
            DetailsDrawer.Install(Container, _detailsComponentManifest, _menuIconManifest, _menuFactorySettings);

            // Sub-container binding: the prefab is instantiated with its own context, and
            // ICommanderLevelUpMenu is resolved from that inner container. The prefab must
            // therefore provide a binding for the interface.
            Container
                .Bind<ICommanderLevelUpMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(CommanderLevelUpMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<ITradingMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(TradingMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IAdventureBattleMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(BattleMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<IClaimMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(ClaimMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IWorldChoiceMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(WorldMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<IWorldConfirmMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(WorldConfirmMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<IPostAdventureStatsMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(AdventurePostGameMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            // Component binding: the prefab is instantiated, and the IPostAdventureMenu component
            // on it is injected from this container rather than from a sub-container.
            Container
                .Bind<IPostAdventureMenu>()
                .FromComponentInNewPrefab(PostAdventureMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<IWorldLorePanel>()
                .FromComponentInNewPrefab(LoreWorldPanelPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IAdventureNotification>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(WorldRewardPanelPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<ILetterboxStoryText>()
                .FromComponentInNewPrefab(LetterboxStoryTextPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IStoryText>()
                .FromComponentInNewPrefab(StoryTextPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IMapMessagePopup>()
                .FromComponentInNewPrefab(HintPopupPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IRandomEventMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(RandomEventMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IHostileJoinMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(HostileJoinMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            // Unlike most menus, this one is also bound as its concrete type and every interface
            // it implements.
            Container
                .BindInterfacesAndSelfTo<MapEntityMiniMenu>()
                .FromComponentInNewPrefab(MapEntityMiniMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<IBuildMenu>()
                .FromComponentInNewPrefab(BuildMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            // The next several menus are bound by concrete class, so consumers must inject the
            // class itself, not an interface.
            Container
                .Bind<PurchaseWielderMenu>()
                .FromComponentInNewPrefab(PurchaseWielderMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<TownInteractionMenu>()
                .FromComponentInNewPrefab(TownInteractionMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<DefenceMenu>()
                .FromComponentInNewPrefab(DefenceMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<DwellingInteractionMenu>()
                .FromComponentInNewPrefab(DwellingInteractionMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<AdventureNewRoundPopup>()
                .FromComponentInNewPrefab(NewRoundPopupPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<RallyPointInteractionMenu>()
                .FromComponentInNewPrefab(RallyPointInteractionMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<GamepadTroopManagementMenu>()
                .FromComponentInNewPrefab(GamepadTroopManagementPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<ArtifactMarketMenu>()
                .FromComponentInNewPrefab(ArtifactMarketMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();

            Container
                .Bind<TeleportMenu>()
                .FromComponentInNewPrefab(TeleportMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            Container
                .Bind<ICustomMessageMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(CustomMessageMenuPrefab)
                .UnderTransform(adventureMenus)
                .AsSingle()
                .NonLazy();
            
            // No prefab: Zenject constructs a plain instance and exposes it under its type and all
            // of its interfaces.
            Container
                .BindInterfacesAndSelfTo<GamepadInventoryDragAndDrop>()
                .AsSingle()
                .NonLazy();
            
            // Same sub-container pattern as the adventure menus, but placed under the misc canvas
            // looked up earlier.
            Container
                .Bind<IOnlineClientMenu>()
                .FromSubContainerResolve()
                .ByNewContextPrefab(OnlineClientStatusMenu)
                .UnderTransform(onlineClentMenuParent)
                .AsSingle()
                .NonLazy();
            
            // Gives AdventureMenuSystem a high execution order, so its Zenject lifecycle callbacks
            // run after those of bindings left at the default order.
            Container.BindExecutionOrder<AdventureMenuSystem>(9999);
            Container
                .BindInterfacesAndSelfTo<AdventureMenuSystem>()
                .AsSingle()
                .NonLazy();
            
            // Bound last and without a parent transform; the camera component is taken from the
            // instantiated prefab.
            Container
                .Bind<IAdventureFocusCameraSystem>()
                .FromComponentInNewPrefab(MenuFocusCameraPrefab)
                .AsSingle()
                .NonLazy();
        }
    }
}
