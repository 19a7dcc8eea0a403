using SongsOfConquest.Client.Adventure.Minimap;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    // The adventure scene's own parts that its HUDs and menus share: the map and its camera, the minimap's map, the menu icons and the marketplaces.
    public class AdventureSceneInstaller : MonoInstaller<AdventureSceneInstaller>
    {
        [SerializeField]
        private AbstractCameraController.Settings _cameraSettings;

        [SerializeField]
        private MenuIconManifest _menuIconManifest;

        [SerializeField]
        private GameObject _inventoryArtifactPrefab;

        [SerializeField]
        private SongsOfConquest.Client.View.Effects.SpecialEffectsManifest _specialEffectsManifest;

        [SerializeField]
        private SongsOfConquest.Client.NPC.NPCDefinition _npcDefinition;

        [SerializeField]
        private SongsOfConquest.Client.Adventure.Map.AdventureTooltipManager.Settings _tooltipSettings;

        [SerializeField]
        private SongsOfConquest.Client.Menu.Tooltip.GamepadAdventureHUDTooltip _gamepadHUDTooltip;

        [Inject]
        private IClientAdventureFacade _facade;

        public override void InstallBindings()
        {
            Container.Bind<IMapProvider>().FromInstance(new MapProvider(_facade.Level.GetMap())).AsSingle();
            Container.BindInterfacesTo<AdventureMinimapProvider>().AsSingle();
            AbstractCameraController.Install<AdventureCameraController>(Container, _cameraSettings);
            Container.Bind<IMenuIconFactory>().FromInstance(_menuIconManifest).AsSingle();
            Container.BindInterfacesTo<MarketplaceSystem>().AsSingle();
            Container.BindInterfacesTo<FogManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Client.Entities.Adventure.MapEntityViewManager>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Client.Adventure.Commander.CommanderViews>().AsSingle();
            Container.BindInterfacesTo<HumanAdventureController>().AsSingle();
            Container.Bind<GamepadHumanAdventureControllerModule>().AsSingle();
            Container.BindInterfacesTo<GamepadCrosshair>().FromComponentInHierarchy().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Client.UI.AdventureUI.Dialogue>().AsSingle();
            Container.BindInterfacesTo<AdventureGridProvider>().AsSingle();
            Container.BindInterfacesTo<MapManager>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Client.AtmosphereNS.AtmosphereAdapter>().AsSingle();
            Container.BindInterfacesTo<ResponseExecutionWaiter>().AsSingle();
            Container.Bind<SongsOfConquest.Client.View.Effects.ISpecialEffectsManifest>().FromInstance(_specialEffectsManifest).AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Client.View.Effects.SpecialEffectsManager>().AsSingle();
            // The critters' looks and speeds, which the critter spots on the map read.
            Container.Bind<SongsOfConquest.Client.NPC.INPCDefinition>().FromInstance(_npcDefinition).AsSingle();
            // The artifacts shown in every inventory (commander sheet, trading, market) come from one pool, so they can be dragged between them.
            Container.Bind<SimplePool<InventoryArtifactMovable>>().FromMethod(_ => new SimplePool<InventoryArtifactMovable>(
                () => Container.InstantiatePrefabForComponent<InventoryArtifactMovable>(_inventoryArtifactPrefab, transform), 0, true,
                x => x.gameObject.SetActive(true), x => x.gameObject.SetActive(false))).AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Client.Adventure.Commander.CommanderMovementDetector>().AsSingle();
            // The essence icons of the troop views (purchase entries, spellbook) come from one pool held under this installer.
            Container.BindInterfacesTo<SongsOfConquest.Client.UI.EssenceOrbPool>().AsSingle().WithArguments(transform);
            // The map's hover tooltips: the tile under the cursor, found through the map objects' hit boxes, shown by the tooltip manager or the gamepad HUD panel.
            Container.BindInterfacesTo<SongsOfConquest.Client.View.ObjectRaycaster>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Client.Menu.Tooltip.TooltipManager>().AsSingle();
            Container.Bind<SongsOfConquest.Client.Menu.Tooltip.GamepadAdventureHUDTooltip>().FromInstance(_gamepadHUDTooltip).AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Client.Adventure.Map.AdventureTooltipManager>().AsSingle().WithArguments(_tooltipSettings);
            // The game-wide events of the adventure (joins and leaves, defeated teams, beacons, chapters, saves) go to the game log.
            Container.BindInterfacesTo<SongsOfConquest.Client.Battle.GlobalLogCollector>().AsSingle();
        }
    }
}
