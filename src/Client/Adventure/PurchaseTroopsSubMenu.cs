/*
 * Builds and keeps up to date a grid of troop purchase entries for one recruitment pool, with
 * optional tooltips for each entry. Show records the pool, its parent and team, then calls
 * Refresh, which clears the grid and rebuilds it. Refresh uses either the team faction's full
 * roster or the pool's own entries, pairing base units with their regular upgrades. Entries come
 * from two SimplePools, one for produced troops and one for non-produced troops, and empty
 * placeholder objects fill the gaps in a pair. In gamepad mode, the first selection can open an
 * integrated tooltip that narrows and shifts the scroll area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Implements IControlChangeHandler so OnControlsChanged can re-arm the gamepad tooltip swap;
    /// it is registered in Awake and unregistered in OnDestroy.
    /// </summary>
    public class PurchaseTroopsSubMenu : MonoBehaviour, IControlChangeHandler
    {
        [SerializeField] private UITransform _troopContainer;
        [SerializeField] private GameObject _activeEntryPrefab;
        [SerializeField] private GameObject _inactiveEntryPrefab;
        [SerializeField] private GridLayoutGroup _gridLayout;
        
        [Header("Gamepad")]
        [SerializeField] private RectTransform _scrollContainer;
        [SerializeField] private RectTransform _tooltipContainer;
        [SerializeField] private AutoScrollToSelected _autoScroll;
        
        [Header("Integrated Tooltip")]
        [SerializeField] private bool _integrateTooltip;
        [SerializeField] private UITransform _integrateTooltipContainer;
        [SerializeField] private UITransform _integrateTooltipIcons;
        [SerializeField] private SettingsForIntegratedTooltip _integratedTooltipSettings;

        [Header("Static Tooltip")]
        [SerializeField] private bool _staticTooltip;
        [SerializeField] private RectTransform _staticTooltipLocation;
        
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private DiContainer _container;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IInputManager _inputManager;
        [Inject] private SongsOfConquest.Common.Details.DetailsDrawer _detailsDrawer;
        
        /// <summary>
        /// Created lazily on the first Show; its activator and deactivator subscribe and
        /// unsubscribe OnEntrySelected, so only taken entries report selection.
        /// </summary>
        private SimplePool<IPurchaseTroopsEntry> _purchaseActiveEntryPool;
        private SimplePool<IPurchaseTroopsEntry> _purchaseInactiveEntryPool;
        /// <summary>
        /// Entries in creation order, which is also sibling order because PoolActivator moves each
        /// taken object last; FindFirstSelectable and GetLastSelectedEntry index into it.
        /// </summary>
        private readonly List<IPurchaseTroopsEntry> _currentEntries = new List<IPurchaseTroopsEntry>();
        /// <summary>
        /// Placeholders are not pooled: ClearEntries destroys them on every rebuild.
        /// </summary>
        private readonly List<GameObject> _noUpgradePlaceholders = new List<GameObject>();
        private int _parentId;
        private TroopParentType _parentType;
        private int _teamId;
        private int _teamColorIndex;
        private bool _isOccupied;
        private Transform _loreNode;
        private IRecruitmentPoolComponent _recruitmentPool;
        /// <summary>
        /// One-shot flag: set by Show or OnControlsChanged in gamepad mode and cleared by the first
        /// selection that opens the integrated tooltip.
        /// </summary>
        private bool _swapToIntegratedTooltipOnSelect;
        private bool _isShowingIntegratedTooltips;
        /// <summary>
        /// Remembered across Refresh calls so gamepad focus can go back to the same troop after the
        /// grid is rebuilt.
        /// </summary>
        private TroopReference _lastSelectedTroopReference;

        /// <summary>
        /// Copied onto each entry's StaticTooltipLocation at creation, but only while the input
        /// mode is gamepad.
        /// </summary>
        public RectTransform GamepadStaticTooltipLocation { get; set; }

        private void Awake()
        {
            // Subscribed for the component's whole lifetime; HandleTroopsUpdated ignores events
            // while the object is inactive.
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;
            
            InputManagerStaticAccessUnsafe.RegisterControlChangeHandler(this);
        }

        private void OnDestroy()
        {
            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);
            
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;
        }

        /// <summary>
        /// Must run before Refresh, which reads the pool, team and colour set here. Returns the
        /// number of grid cells (entries plus placeholders), as Refresh does.
        /// </summary>
        public int Show(IRecruitmentPoolComponent recruitmentPool, int parentId,
            TroopParentType troopParentType)
        {
            gameObject.SetActive(true);

            if (_purchaseActiveEntryPool == null)
            {
                _purchaseActiveEntryPool = new SimplePool<IPurchaseTroopsEntry>(() => PoolCreator(_activeEntryPrefab), 8,
                    true, PoolActivator, PoolDeactivator, PoolDestructor);
            }

            if (_purchaseInactiveEntryPool == null)
            {
                _purchaseInactiveEntryPool = new SimplePool<IPurchaseTroopsEntry>(() => PoolCreator(_inactiveEntryPrefab),
                    8, true, PoolActivator, PoolDeactivator, PoolDestructor);
            }

            _recruitmentPool = recruitmentPool;
            _parentId = parentId;
            _parentType = troopParentType;

            // The team comes from the commander for commander parents, or from the claim on the
            // pool's map entity for purchasable parents.
            switch (_parentType)
            {
                case TroopParentType.Commander:
                    _teamId = _adventureFacade.Commanders.Get(_parentId).TeamId;
                    break;

                case TroopParentType.Purchasable:
                    var claimable = _recruitmentPool.MapEntity.GetComponent<IClaimableComponent>();
                    _teamId = claimable.ClaimedTeamId;
                    break;

                default:
                    // Any other parent type is rejected before any state that depends on the team
                    // is set.
                    throw new ArgumentOutOfRangeException();
            }

            // Neutral pools skip the team lookup and use colour index 16.
            _teamColorIndex = _recruitmentPool.IsNeutral ? 16 : _adventureFacade.Teams.Get(_teamId).Color;

            // The null-conditional makes an entity without a claimable component count as not
            // occupied.
            _isOccupied = _recruitmentPool.MapEntity.GetComponent<IClaimableComponent>()
                ?.Status == MapEntityClaimState.Occupied;

            // The tooltip is hidden first so the rebuild lays out at full width. The swap flag is
            // set after Refresh, so a selection raised during Refresh cannot open the tooltip.
            ShowIntegratedTooltip(false);
            var numEntries = Refresh();

            _swapToIntegratedTooltipOnSelect = _integrateTooltip && _inputManager.CurrentInputMode == InputMode.GAMEPAD;
            return numEntries;
        }

        /// <summary>
        /// Cell width plus the horizontal spacing counted twice; for example, a 100 wide cell with
        /// spacing 10 gives 120.
        /// </summary>
        public float EntryWidth => _gridLayout.cellSize.x + _gridLayout.spacing.x * 2;
        /// <summary>
        /// Exposes the constraint count that Refresh sets to 1 or 2.
        /// </summary>
        public float RowCount => _gridLayout.constraintCount;

        public IUISelectableHolder FindFirstSelectable()
        {
            if (_currentEntries.Count > 0)
                return _currentEntries[0];
            else
                return null;
        }

        /// <summary>
        /// Pooled entries are recycled and placeholders destroyed whenever the menu is hidden, so
        /// the next Show starts from an empty grid.
        /// </summary>
        private void OnDisable()
        {
            _inputManager.Unregister(this);
            ClearEntries();
        }

        /// <summary>
        /// Updates that arrive while the menu is hidden are dropped; the next Show rebuilds anyway.
        /// </summary>
        private void HandleTroopsUpdated(OnTroopsUpdatedPayload a)
        {
            if (gameObject.activeInHierarchy)
                Refresh();
        }

        public int Refresh()
        {
            ClearEntries();
            
            var gameData = _adventureFacade.Level.GetMap();
            
            // The full-roster branch applies only to town and rally point pools; for other pools
            // the same flag decides whether non-produced troops appear as inactive entries or as
            // placeholders.
            var showFullRozster = gameData.Metadata.ShowFullTroopRosterInTowns;
            if ((_recruitmentPool is ITownRecruitmentPoolComponent || _recruitmentPool is IRallyPointRecruitmentPoolComponent) && showFullRozster)
            {
                // The roster is taken from the faction of the owning team, not from the pool's
                // current entries.
                var faction = _adventureFacade.Teams.Get(_teamId).FactionIndex;
                var purchasableTroopRefs = _factionLookup.GetPurchasableUnitsAsReferences(faction);
                SetupFullRosterPurchaseEntries(purchasableTroopRefs);
            }
            else
            {
                SetupPurchaseEntries(_recruitmentPool.AllEntries, showFullRozster);
            }

            _autoScroll.Refresh();
            // An occupied spot still builds its entries and returns their count; only the
            // container is hidden.
            _troopContainer.MonoTransform.gameObject.SetActive(!_isOccupied);

            if (_inputManager.CurrentInputMode == InputMode.GAMEPAD)
            {
                var entry = GetLastSelectedEntry();

                // The layout is rebuilt before focusing so the auto-scroll reads the final
                // positions of the new entries.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_gridLayout.transform as RectTransform);
                if (entry != null)
                {
                    _autoScroll.ForceFocusOn(entry.GetSelectable(), true);
                    entry.FocusOn();
                }
            }

            // Counts every grid cell. Neutral pools never add placeholders, so 5 entries keep one
            // constraint line and 6 entries switch to two.
            var index = _currentEntries.Count + _noUpgradePlaceholders.Count;
            if (_recruitmentPool.IsNeutral)
            {
                _gridLayout.constraintCount = index > 5 ? 2 : 1;
            }
            else
            {
                _gridLayout.constraintCount = 2;
            }

            return index;
        }

        /// <summary>
        /// Toggles the integrated tooltip panel and resizes the scroll area around it.
        /// OnEntrySelected measures the effect of this call on entry positions.
        /// </summary>
        private void ShowIntegratedTooltip(bool showIntegratedTooltip)
        {
            _isShowingIntegratedTooltips = showIntegratedTooltip;
            _tooltipContainer.gameObject.SetActive(showIntegratedTooltip);

            if (showIntegratedTooltip)
            {
                var leftScrollOffset = _integratedTooltipSettings.LeftScrollOffset;
                var rightScrollOffset = _integratedTooltipSettings.RightScrollOffset;
                var width = _tooltipContainer.sizeDelta.x;
                // Reduce the container's size by the width of the tooltip, the left offset, and the right offset.
                var containerSize = _scrollContainer.sizeDelta;
                // Sets the size difference from scratch. For example, width 300 with offsets 20
                // and 40 gives -300 - 60 = -360.
                containerSize.x = -width;
                containerSize.x -= leftScrollOffset + rightScrollOffset;
                _scrollContainer.sizeDelta = containerSize;

                // Move the container to the left a bit to make properly align.
                var containerAnchoredPosition = _scrollContainer.anchoredPosition;
                // Shifts by half the tooltip width, then by half the offset difference; with the
                // same numbers, -150 + (20 - 40) / 2 = -160.
                containerAnchoredPosition.x = -width * 0.5f;
                containerAnchoredPosition.x += (leftScrollOffset - rightScrollOffset) * 0.5f;
                _scrollContainer.anchoredPosition = containerAnchoredPosition;

                // Edits the padding object returned by the layout group in place.
                var padding = _gridLayout.padding;
                padding.left = _integratedTooltipSettings.LeftScrollPadding;
                padding.right = _integratedTooltipSettings.RightScrollPadding;
            }
            else
            {
                // Hiding resets both the width difference and the horizontal position to 0.
                var containerSize = _scrollContainer.sizeDelta;
                containerSize.x = 0f;
                _scrollContainer.sizeDelta = containerSize;

                var containerAnchoredPosition = _scrollContainer.anchoredPosition;
                containerAnchoredPosition.x = 0f;
                _scrollContainer.anchoredPosition = containerAnchoredPosition;
            }
        }

        /// <summary>
        /// The first pass adds every non-special roster unit and the second adds each unit's
        /// regular upgrade, so, when nothing is skipped, each upgrade cell comes exactly one
        /// pass-length after its base.
        /// </summary>
        private void SetupFullRosterPurchaseEntries(IEnumerable<TroopReference> troopReferences)
        {
            var troopList = new List<TroopReference>(troopReferences);
            troopList.RemoveAll(tr => tr.UpgradeType == TroopUpgradeType.Special);

            troopList.ForEach(x =>
            {
                CreateTroop(x, true);
            });

            troopList.ForEach(troop =>
            {
                // An upgrade counts as missing when the lookup returns null or reports the unit as
                // special; a placeholder keeps the cell slot in that case.
                var regularUnit = _factionLookup.GetUnit(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Regular, out var isSpecial);

                if (regularUnit != null && !isSpecial)
                {
                    CreateTroop(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Regular, true);
                }
                else
                {
                    AddEmptySpacePlaceholder();
                }
            });
        }

        /// <summary>
        /// Keeps grid alignment when an upgrade cell is absent. Neutral pools return early, so
        /// their grids collapse instead.
        /// </summary>
        private void AddEmptySpacePlaceholder()
        {
            if (_recruitmentPool.IsNeutral)
            {
                return;
            }

            // An empty object with a RectTransform under the troop container takes a grid cell
            // like an entry does.
            var placeholder = new GameObject();
            placeholder.AddComponent<RectTransform>();
            placeholder.transform.SetParent(_troopContainer.MonoTransform);
            placeholder.name = "NoUpgradePlaceholder";
            _noUpgradePlaceholders.Add(placeholder);
        }

        /// <summary>
        /// Builds base and upgrade pairs from the pool's own references. Special upgrades are
        /// dropped and each half that is missing from a pair is added as an extra reference.
        /// </summary>
        private void SetupPurchaseEntries(IEnumerable<TroopReference> troopReferences, bool showNonProducedUpgrades)
        {
            var troopList = new List<TroopReference>(troopReferences);
            troopList.RemoveAll(tr => tr.UpgradeType == TroopUpgradeType.Special);

            var additionalTroops = new List<TroopReference>();
            // For example, if the pool lists only the base of unit 3, a regular reference for unit
            // 3 is added; if it lists only the regular upgrade, a base reference is added.
            foreach (var initialTroop in troopList)
            {
                if (initialTroop.UpgradeType == TroopUpgradeType.None)
                {
                    if (!troopList.Any(t =>
                            t.FactionIndex == initialTroop.FactionIndex &&
                            t.UnitIndex == initialTroop.UnitIndex &&
                            t.UpgradeType == TroopUpgradeType.Regular))
                    {
                        additionalTroops.Add(new TroopReference(
                            initialTroop.FactionIndex,
                            initialTroop.UnitIndex,
                            0,
                            TroopUpgradeType.Regular));
                    }
                }
                else if (initialTroop.UpgradeType == TroopUpgradeType.Regular)
                {
                    // If we don't have the base unit, add it as non produced
                    if (!troopList.Any(t =>
                            t.FactionIndex == initialTroop.FactionIndex &&
                            t.UnitIndex == initialTroop.UnitIndex &&
                            t.UpgradeType == TroopUpgradeType.None))
                    {
                        additionalTroops.Add(new TroopReference(
                            initialTroop.FactionIndex,
                            initialTroop.UnitIndex,
                            0,
                            TroopUpgradeType.None));
                    }
                }
            }

            // Added after the loop so the Any checks above look only at the pool's own references.
            troopList.AddRange(additionalTroops);

            // Orders by the UpgradeType enum order, then by unit index within each type, so each
            // type forms a contiguous run.
            troopList.Sort((a, b) =>
            {
                var typeCompare = a.UpgradeType.CompareTo(b.UpgradeType);
                if (typeCompare != 0)
                {
                    return typeCompare;
                }

                return a.UnitIndex.CompareTo(b.UnitIndex);
            });

            // Every reference that is not a base is turned into the regular upgrade of its faction
            // and unit, or into a placeholder if that upgrade is missing or special.
            troopList.ForEach(troop =>
            {
                if (troop.UpgradeType == TroopUpgradeType.None)
                {
                    CreateTroop(troop, showNonProducedUpgrades);
                    return;
                }

                var regularUnit = _factionLookup.GetUnit(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Regular, out var isSpecial);

                if (regularUnit != null && !isSpecial)
                {
                    CreateTroop(troop.FactionIndex, troop.UnitIndex, TroopUpgradeType.Regular, showNonProducedUpgrades);
                }
                else
                {
                    AddEmptySpacePlaceholder();
                }
            });
        }

        /// <summary>
        /// The pools are null until the first Show, hence the null checks for an OnDisable that
        /// comes earlier.
        /// </summary>
        private void ClearEntries()
        {
            _purchaseActiveEntryPool?.RecycleAll();
            _purchaseInactiveEntryPool?.RecycleAll();
            _currentEntries.Clear();

            foreach (var placeholder in _noUpgradePlaceholders)
            {
                // Destroy is deferred until the end of the frame, so deactivating first takes the
                // placeholder out of the layout immediately.
                placeholder.SetActive(false);
                UnityEngine.Object.Destroy(placeholder);
            }

            _noUpgradePlaceholders.Clear();
        }

        private void CreateTroop(TroopReference reference, bool showNonProduced) =>
            CreateTroop(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType, showNonProduced);

        /// <summary>
        /// Produced troops use the active pool. Non-produced troops are skipped for neutral pools,
        /// become a placeholder when not shown, and otherwise use the inactive pool.
        /// </summary>
        private void CreateTroop(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, bool showNonProduced)
        {
            var isProduced = _recruitmentPool.GetIsProducing(new TroopReference(factionIndex, unitIndex, upgradeType));
            if (!isProduced && _recruitmentPool.IsNeutral)
            {
                // Do not show non-produced options for neutral spots
                return;
            }
            else if (!isProduced && !showNonProduced)
            {
                AddEmptySpacePlaceholder();
                return;
            }

            var pool = isProduced ? _purchaseActiveEntryPool : _purchaseInactiveEntryPool;
            var entry = pool.Take();
            entry.SetTroop(_teamId, factionIndex, unitIndex, upgradeType, _parentId, _parentType, _recruitmentPool, _teamColorIndex);

            if (_inputManager.CurrentInputMode == InputMode.GAMEPAD)
            {
                // Set only in gamepad mode, so an entry reused after a mode change may keep an
                // earlier value here.
                entry.transform
                    .GetComponent<StaticTooltipLocation>()
                    .GamepadLocation = GamepadStaticTooltipLocation;
            }

            // Pooled entries are reused, so each branch sets every tooltip field again. The
            // integrated tooltip takes precedence over the static one.
            if (_integrateTooltip)
            {
                entry.IntegrateTooltipable.IntegrateTooltip = new IntegratedTooltip(_detailsDrawer, _integrateTooltipContainer, _integrateTooltipIcons);
            }
            else if (_staticTooltip)
            {
                entry.IntegrateTooltipable.IntegrateTooltip = null;
                entry.StaticTooltipLocation.GamepadLocation = _staticTooltipLocation;
                entry.StaticTooltipLocation.Use = true;
            }
            else
            {
                entry.IntegrateTooltipable.IntegrateTooltip = null;
                entry.StaticTooltipLocation.GamepadLocation = null;
                entry.StaticTooltipLocation.Use = false;
            }

            _currentEntries.Add(entry);
        }

        /// <summary>
        /// Falls back to the first entry when the remembered troop is not in the grid; returns null
        /// only when the grid is empty.
        /// </summary>
        private IPurchaseTroopsEntry GetLastSelectedEntry()
        {
            int index = _currentEntries.FindIndex(entry => entry.TroopReference == _lastSelectedTroopReference);
            if (index == -1)
            {
                index = 0;
            }
            
            if (_currentEntries.Count > 0)
                return _currentEntries[index];
            else
                return null;
        }

        /// <summary>
        /// Runs for every selection change but acts only on selections. The tooltip swap happens at
        /// most once per arming.
        /// </summary>
        private void OnEntrySelected(IPurchaseTroopsEntry entry, bool selected)
        {
            if (!selected) { return; }
            _lastSelectedTroopReference = entry.TroopReference;
            if (_swapToIntegratedTooltipOnSelect && _integrateTooltip && _inputManager.CurrentInputMode == InputMode.GAMEPAD)
            {
                _swapToIntegratedTooltipOnSelect = false;

                // Measures the selected entry before and after the tooltip resizes the layout,
                // then moves the grid horizontally by the difference. For example, an entry moving
                // from x 500 to 340 shifts the grid by +160, so it stays under the cursor.
                var transform = entry.transform;
                var startingPoint = (Vector2)transform.position;
                ShowIntegratedTooltip(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(_gridLayout.transform as RectTransform);
                var endingPoint = (Vector2)transform.position;

                var offset = startingPoint - endingPoint;
                offset.y = 0;
                _gridLayout.transform.position += (Vector3)offset;
            }
        }
        
        /// <summary>
        /// Instantiated through the container so the entry receives its injections, then
        /// deactivated at once; the unsubscribe in PoolDeactivator has nothing to remove at that
        /// point.
        /// </summary>
        private IPurchaseTroopsEntry PoolCreator(GameObject prefab)
        {
            var obj = _container.InstantiatePrefabForComponent<IPurchaseTroopsEntry>(prefab, _troopContainer.MonoTransform);
            PoolDeactivator(obj);
            return obj;
        }

        private void PoolActivator(IPurchaseTroopsEntry obj)
        {
            obj.transform.gameObject.SetActive(true);
            // A reused object keeps its old sibling index, so moving it last makes the grid order
            // match the order in which entries are taken.
            obj.transform.SetAsLastSibling();
            // Subscribed on take and removed in PoolDeactivator, so a recycled entry does not
            // report selections.
            obj.OnSelected += OnEntrySelected;
        }

        private void PoolDeactivator(IPurchaseTroopsEntry obj)
        {
            obj.transform.gameObject.SetActive(false);
            obj.OnSelected -= OnEntrySelected;
        }

        private void PoolDestructor(IPurchaseTroopsEntry obj) { UnityEngine.Object.Destroy(obj.transform.gameObject); }

        /// <summary>
        /// Reads the injected input manager rather than the argument; leaving gamepad mode disarms
        /// the swap.
        /// </summary>
        public void OnControlsChanged(IInputManager inputManager)
        {
            if (_integrateTooltip && _inputManager.CurrentInputMode == InputMode.GAMEPAD)
            {
                _swapToIntegratedTooltipOnSelect = true;
            }
            else
            {
                _swapToIntegratedTooltipOnSelect = false;
            }
        }

        /// <summary>
        /// Serialized tooltip layout values. The offsets adjust the scroll area's size and
        /// position, and the paddings are integers to fit the grid's padding.
        /// </summary>
        [Serializable]
        private struct SettingsForIntegratedTooltip
        {
            public float LeftScrollOffset;
            public float RightScrollOffset;
            public int LeftScrollPadding;
            public int RightScrollPadding;
        }
    }
}
