/*
 * Registers the battle view layer in the Zenject container: camera, audio listener, view managers,
 * highlighting, input controllers, effects, memory pools and logging. Scene objects and prefabs
 * set in the inspector reach the container through FromInstance and FromComponentInNewPrefab.
 * Bindings marked NonLazy are built as soon as the container finishes installing. The others are
 * built on first request. WhenInjectedInto conditions limit some settings objects, utilities and
 * pools to the classes named, so other consumers cannot resolve them from these bindings.
 */
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Selection;
using Fennelia.Sound;
using Fennelia.UtilityAI.Session.Battle;
using Fennelia.Utilities.Platform.General.Specialized;
using Fennelia.Utilities.Platform.General.Unity.Toggle;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.Controller;
using SongsOfConquest.Client.Battle.MapEntities;
using SongsOfConquest.Client.Battle.Shard;
using SongsOfConquest.Client.CommonMenu;
using SongsOfConquest.Client.Interface;
using SongsOfConquest.Client.Networking;
using SongsOfConquest.Client.Session.Battle.Facade;
using SongsOfConquest.Client.Session.Battle.Presentation.Session;
using SongsOfConquest.Client.Session.Battle.Presentation.Session.Renderer;
using SongsOfConquest.Client.Session.Battle.Presentation.State;
using SongsOfConquest.Client.Session.Campaign.Facade;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.Shard;
using SongsOfConquest.Client.View.Battle;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.AudioListenerPositioner;
using SongsOfConquest.DTO;
using SongsOfConquest.UILayer.Common.Attribute;
using Zenject;
using _5_UtilitiesLayer.Common.Attribute;
using _6_GameLogicLayer.Battle.Client.View;
using CCC.Location.Common;
using DynamicPanels;
using UnityEngine;
using _5_UtilitiesLayer.Common.Extension;
using Fennelia.Networking;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Battle.Effect;
using SongsOfConquest.Client.View.Effects.SFX;
using SongsOfConquest.Client.View.Effects.VFX;

namespace SongsOfConquest.Client.Battle.View
{
  public class BattleViewInstaller : MonoInstaller<BattleViewInstaller>
  {
    [Header("Settings")]
    [SerializeField] private AbstractCameraController.Settings _cameraSettings;
    /// <summary>
    /// Parent for the status panel, map entity status, damage indicator and attack trigger pools.
    /// Troop views instead go under a transform group named after their prefab.
    /// </summary>
    [SerializeField] private Transform _pooledObjectTransform;

    [Header("Audio")]
    [SerializeField] private AudioListenerPositioner.Settings _audioListenerSettings = new();

    [Header("Troops")]
    [SerializeField] private GameObject _battleTroopViewPrefab;
    [SerializeField] private BattleTroopStatusPanel _battleStackViewStatusPrefab;
    /// <summary>
    /// These two scene-assigned handlers are bound only by their interfaces, in InstallBindings.
    /// </summary>
    [SerializeField] private BattleSpellPreviewHandler battleSpellPreviewHandler;
    [SerializeField] private BattleAttackPreviewHandler battleAttackPreviewHandler;

    [Header("Effects")]
    [SerializeField] private SpecialEffectsManifest _specialEffectsManifest;
    [SerializeField] private BattleDamageIndicator _battleDamageIndicatorPrefab;
    [SerializeField] private AttackTriggerIndicator _attackTriggerIndicatorPrefab;
    [SerializeField] private ClientBattleColors _clientBattleColors;
    [SerializeField] private GroundSpecialEffectMappings _groundSpecialEffectMappings;

    [Header("Map Entities")]
    [SerializeField] private BattleMapEntityViewStatus battleMapEntityViewStatusPrefab;


    [Header("Debug")]
    public GameObject BattleConsoleCommandsPrefab;

    [Header("Input")]
    [SerializeField] private BattleCursorManager.Settings _cursorSettings;

    [Header("Gamepad")]
    [SerializeField] private BattleGamepadTileCursor _battleGamepadTileCursorPrefab;
    [SerializeField] private BattleGamepadTileInfo _battleGamepadTileInfo;

    [Inject] private IClientSettings _clientSettings;

    /// <summary>
    /// Each binding only registers how to build or find an instance. Zenject creates nothing while
    /// this method runs, so the order of these calls does not decide construction order.
    /// </summary>
    public override void InstallBindings()
    {
      // Battle camera
      AbstractCameraController.Install<BattleCameraController>(
          Container, settings: _cameraSettings);

      // Init audio helper
      Container.BindInterfacesAndSelfTo<BattleParameterAudioReporter>().AsSingle().NonLazy();

      // Audio Listener
      Container
        .Bind<AudioListenerPositioner.Settings>()
        .FromInstance(_audioListenerSettings)
        .AsSingle()
        .WhenInjectedInto<AudioListenerPositioner>();

      // The settings bound just above can reach only this positioner because of the
      // WhenInjectedInto condition. NonLazy makes the listener start following the battle at once.
      Container.BindInterfacesAndSelfTo<AudioListenerPositioner>().AsSingle().NonLazy();

      // FromInstance hands out the serialized handler itself. Zenject does not create a new
      // object, so the handler must be assigned in the inspector.
      Container.Bind<IBattleSpellPreviewHandler>().
          FromInstance(battleSpellPreviewHandler).
          AsSingle().
          NonLazy();

      Container.Bind<IBattleAttackPreviewHandler>().
        FromInstance(battleAttackPreviewHandler).
        AsSingle().
        NonLazy();

      // Battle(View)
      Container.BindInterfacesAndSelfTo<BattleViewManager>().AsSingle().NonLazy();

      //Battle Puppet Master
      Container.BindInterfacesAndSelfTo<BattleTroopViewPuppetMaster>().AsSingle().NonLazy();
      // Shared signal hub. AsSingle gives every consumer the same instance.
      Container.BindInterfacesAndSelfTo<BattleSignals>().AsSingle().NonLazy();

      // Facade utilities
      Container.BindInterfacesTo<BattleGridProvider>().AsSingle().NonLazy();
      // Bound only by its interfaces and without NonLazy, so it is built the first time another
      // binding asks for one of them.
      Container.BindInterfacesTo<MapManager>().AsSingle();
      Container.BindInterfacesAndSelfTo<TroopHighlightUtility>().AsSingle().NonLazy();
      Container.BindInterfacesAndSelfTo<MapEntityHighlightUtility>().AsSingle().NonLazy();
      // The serialized colors asset is exposed both as its own type and through its interfaces.
      Container.BindInterfacesAndSelfTo<ClientBattleColors>().FromInstance(_clientBattleColors).AsSingle();

      // Outlines
      Container.BindInterfacesTo<OutlineUpdater>().AsSingle().NonLazy();

      // Input
      Container.BindInterfacesAndSelfTo<BattleCursorManager>().AsSingle().WithArguments(_cursorSettings);

      // Highlighting
      Container.BindInterfacesAndSelfTo<BattleHighlightManager>().AsSingle();

      // Path display
      Container.BindInterfacesAndSelfTo<BattlePathManager>().AsSingle();

      // Grid manipulation
      Container.BindInterfacesAndSelfTo<BattleGridManager>().AsSingle();

      // Simple tooltips
      Container.BindInterfacesAndSelfTo<BattleTooltipUtility>().AsSingle();

      // Gamepad tile cursor
      Container.BindInterfacesAndSelfTo<BattleGamepadTileCursor>().
        FromComponentInNewPrefab(_battleGamepadTileCursorPrefab).
        UnderTransform(transform).
        AsSingle();

      // Unlike the tile cursor above, which is created from a prefab under this installer's
      // transform, the tile info panel already exists in the scene and is bound as is.
      Container.BindInterfacesAndSelfTo<BattleGamepadTileInfo>().
        FromInstance(_battleGamepadTileInfo).
        AsSingle();

      // Controller
      Container.BindInterfacesTo<SongsOfConquest.Client.View.ObjectRaycaster>().AsSingle();
      Container.BindInterfacesTo<TroopAbilityUtility>().AsSingle();
      Container.BindInterfacesTo<HUD.BattleHUDNotificationManager>().AsSingle();
      // One shared utility, visible only to the three gamepad, mouse-and-keyboard and controller
      // classes below for both troop control and spells. Any other class asking for it finds no
      // binding here.
      Container.BindInterfacesAndSelfTo<HumanBattleControllerUtility>().AsSingle().
        WhenInjectedInto(
        typeof(GamepadHumanBattleControllerModule),
        typeof(MouseKeyboardHumanBattleControllerModule),
        typeof(HumanBattleController),
        typeof(GamepadHumanBattleSpellModule),
        typeof(MouseKeyboardHumanBattleSpellModule),
        typeof(HumanBattleSpellController));

      // Each input module and its controller is NonLazy, so all of them exist from the start of
      // the battle, whichever input device is active.
      Container.BindInterfacesAndSelfTo<GamepadHumanBattleControllerModule>().AsSingle().NonLazy();
      Container.BindInterfacesAndSelfTo<MouseKeyboardHumanBattleControllerModule>().AsSingle().NonLazy();
      Container.BindInterfacesAndSelfTo<HumanBattleController>().AsSingle().NonLazy();

      Container.BindInterfacesAndSelfTo<GamepadHumanBattleSpellModule>().AsSingle().NonLazy();
      Container.BindInterfacesAndSelfTo<MouseKeyboardHumanBattleSpellModule>().AsSingle().NonLazy();
      Container.BindInterfacesAndSelfTo<HumanBattleSpellController>().AsSingle().NonLazy();

      // Battle Facade Signals
      Container.BindInterfacesAndSelfTo<BattleHudSignals>().AsSingle().NonLazy();

      // Effects (VFX & FMOD SFX)
      Container.Bind<ISpecialEffectsManifest>().FromInstance(_specialEffectsManifest).AsSingle();
      // Built eagerly, so the effects manager is ready before any battle event asks for an effect.
      Container.BindInterfacesAndSelfTo<SpecialEffectsManager>().AsSingle().NonLazy();

      // Special effects (VFX & SFX)
      Container.BindInterfacesAndSelfTo<BattleEffectsSystem>().AsSingle().NonLazy();

      // The ground effect mappings asset is exposed only through its interface.
      Container.Bind<IGroundSpecialEffectMappings>().FromInstance(_groundSpecialEffectMappings).AsSingle();

      // Battle stack views
      Container.
          BindMemoryPool<BattleTroopViewMonoContainer, BattleTroopViewMonoContainer.Pool>().
          WithInitialSize(16).
          FromComponentInNewPrefab(_battleTroopViewPrefab.gameObject).
          UnderTransformGroup(_battleTroopViewPrefab.gameObject.name).
          NonLazy();

      // Map Entity Pooling
      Container.
          BindMemoryPool<BattleMapEntityViewStatus, BattleMapEntityViewStatus.Pool>().
          WithInitialSize(16).
          FromComponentInNewPrefab(battleMapEntityViewStatusPrefab.gameObject).
          UnderTransform(_pooledObjectTransform).
          NonLazy();

      // The manager is created eagerly, after its pool above, which pre-creates 16 status views
      // under the pooled object transform.
      Container.BindInterfacesAndSelfTo<BattleMapEntityViewStatusManager>().AsSingle().NonLazy();

      // Battle stack status renderer  
      Container.
          BindMemoryPool<BattleTroopStatusPanel, BattleTroopStatusPanel.Pool>().
          WithInitialSize(16).
          FromComponentInNewPrefab(_battleStackViewStatusPrefab.gameObject).
          UnderTransform(_pooledObjectTransform).
          NonLazy();

      // Damage numbers
      Container.
          BindMemoryPool<BattleDamageIndicator, BattleDamageIndicator.Pool>().
          WithInitialSize(8).
          FromComponentInNewPrefab(_battleDamageIndicatorPrefab.gameObject).
          UnderTransform(_pooledObjectTransform).
          WhenInjectedInto<BattleDamageNumberManager>().
          NonLazy();

      // This pool and the damage indicator pool above can be injected only into
      // BattleDamageNumberManager. They pre-create 2 and 8 instances.
      Container.
          BindMemoryPool<AttackTriggerIndicator, AttackTriggerIndicator.Pool>().
          WithInitialSize(2).
          FromComponentInNewPrefab(_attackTriggerIndicatorPrefab.gameObject).
          UnderTransform(_pooledObjectTransform).
          WhenInjectedInto<BattleDamageNumberManager>().
          NonLazy();

      // Text management
      Container.
          BindInterfacesAndSelfTo<BattleDamageNumberManager>().
          AsSingle().
          NonLazy();

      // The log collector and movement detector are bound by interface only and are built on first
      // request.
      Container.BindInterfacesTo<BattleLogCollector>().AsSingle();
      Container.BindInterfacesTo<BattleTroopMovementDetector>().AsSingle();
    }
  }
}
