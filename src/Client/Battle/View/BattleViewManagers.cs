/*
 * Builds the battle's figures and its tile tooltip. On Initialize, BattleViewManager spawns one
 * pooled troop view for each troop in the battle state and records it by troop id. It then gives
 * each attackable map entity a new scene object on its tile, carrying an attackable controller
 * and, where the entity's blueprint supplies one, its own view prefab. BattleTooltipUtility keeps
 * one inactive tooltip source whose callback returns whatever details are currently set. Showing a
 * tooltip therefore means setting the details first and then forcing the manager to display that
 * source at the pointer.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Session.Battle.Presentation.Session
{
    /// <summary>
    /// The figures of the battle's troops, by troop id: one troop view from the pool for each
    /// troop of the battle state, carrying its unit's figure art; and a figure on each attackable
    /// map entity's tile that shows its hits.
    /// </summary>
    public class BattleViewManager : IBattleViewManager, IInitializable
    {
        /// <summary>
        /// Filled once in Initialize; a second troop with the same id would replace the earlier
        /// view.
        /// </summary>
        private readonly Dictionary<int, IBattleTroopView> _troopViews = new Dictionary<int, IBattleTroopView>();
        private readonly IClientBattleFacade _battleFacade;
        private readonly BattleTroopViewMonoContainer.Pool _troopViewPool;
        private readonly ICartographyConverter _converter;
        private readonly DiContainer _container;
        private readonly SongsOfConquest.Common.IFactionLookup _factionLookup;

        public BattleViewManager(IClientBattleFacade battleFacade, BattleTroopViewMonoContainer.Pool troopViewPool, ICartographyConverter converter, DiContainer container, SongsOfConquest.Common.IFactionLookup factionLookup)
        {
            _battleFacade = battleFacade;
            _troopViewPool = troopViewPool;
            _converter = converter;
            _container = container;
            _factionLookup = factionLookup;
        }

        public void Initialize()
        {
            foreach (IBattleTroopState troop in _battleFacade.Troops.All)
            {
                BattleTroopView view = _troopViewPool.Spawn().TroopView;
                // If no visual definition is found for the troop's unit, the ?. hands Setup a null
                // prefab instead of throwing.
                view.Setup(troop, _converter, _factionLookup.GetUnitVisualDefinition(troop.Reference)?.Prefab);
                _troopViews[troop.Id] = view;
            }
            foreach (IMapEntity entity in _battleFacade.MapEntities.All.Where(x => x.GetComponent<IBattleAttackableComponent>() != null))
            {
                var figure = new GameObject(entity.NameKey);
                // The tile is turned into a world point by the same converter the troop views get,
                // so entity figures line up with the troops' grid.
                figure.transform.position = _converter.PointToWorld(entity.Position.ToInt2()).ToVector3();
                // Created through the container so the controller's dependencies are injected,
                // with the entity passed as an extra argument.
                _container.InstantiateComponent<SongsOfConquest.Client.Battle.MapEntities.BattleAttackableController>(figure, new object[] { entity });
                // The entity's own view (a siege's gate with its doors) stands on its figure, given the entity.
                GameObject prefab = (entity as MapEntity)?.Blueprint.GetComponentBlueprint<ViewComponent>()?._defaultPrefab;
                if (prefab != null)
                {
                    // A sub-container keeps the IMapEntity binding visible only to this prefab's
                    // components, not to the whole battle container.
                    DiContainer view = _container.CreateSubContainer();
                    view.Bind<IMapEntity>().FromInstance(entity);
                    view.InstantiatePrefab(prefab, figure.transform);
                }
            }
        }

        public IBattleTroopView GetTroopView(int troopId)
        {
            // Null for any id that had no troop at Initialize.
            return _troopViews.TryGetValue(troopId, out IBattleTroopView view) ? view : null;
        }
    }

    /// <summary>
    /// The one tooltip shown for a battle tile, and the details of an inspected troop.
    /// </summary>
    public class BattleTooltipUtility : IBattleTooltipUtility
    {
        private readonly IClientBattleFacade _battleFacade;
        private readonly SongsOfConquest.Client.Menu.Tooltip.ITooltipManager _tooltipManager;
        // The source of the shown details; kept inactive, so the pointer's hover tooltip never takes it.
        private readonly SongsOfConquest.Client.Menu.Tooltip.RuntimeSceneTooltipBehavior _source;
        private SongsOfConquest.Client.Menu.Tooltip.ITooltipManager.Handle _handle;

        public BattleTooltipUtility(IClientBattleFacade battleFacade, SongsOfConquest.Client.Menu.Tooltip.ITooltipManager tooltipManager)
        {
            _battleFacade = battleFacade;
            _tooltipManager = tooltipManager;
            _source = new GameObject("BattleTooltipSource").AddComponent<SongsOfConquest.Client.Menu.Tooltip.RuntimeSceneTooltipBehavior>();
            _source.gameObject.SetActive(false);
            // The lambda reads ShownDetails when the tooltip asks, not when the source is created,
            // so later ShowSpecific calls change what it shows.
            _source.OnGetTooltip = _ => ShownDetails;
        }

        public IDetails ShownDetails { get; private set; }
        public Vector2Int ShownTile { get; private set; }

        public void ShowSpecific(IDetails details, Vector2Int tilePosition)
        {
            ShownDetails = details;
            ShownTile = tilePosition;
            // Hiding the previous tooltip first keeps a single one open; ShownDetails is already
            // set, so the forced display's callback returns the new details.
            _tooltipManager.HideTooltip(_handle);
            _handle = _tooltipManager.ForceDisplayTooltip(_source, new SongsOfConquest.Client.Menu.Tooltip.TooltipLocation(UnityEngine.Input.mousePosition));
        }

        public void ClearSpecific()
        {
            // ShownTile keeps its last value; only the details are cleared.
            ShownDetails = null;
            _tooltipManager.HideTooltip(_handle);
        }

        public IDetails GetInspectTroopDetails(IBattleTroopState troopToInspect, Vector2Int? attackPosition = null)
        {
            // The troop's name for its current stack size, as plain text.
            return new PlainTextDetails { Text = _battleFacade.Troops.GetName(troopToInspect.Id, troopToInspect.Stats.Size) };
        }
    }
}
