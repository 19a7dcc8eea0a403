/*
 * Shows one commander's artifact inventory as a set of slot views, and keeps a map from each owned
 * artifact state to a pooled draggable movable. Artifact-change and market events only set flags;
 * Update then runs Refresh on the next frame the object is active. Refresh resyncs the map with
 * the facade when flagged, redraws the slots, grows the backpack, places the movables and restores
 * any pending selection. Drops, equip, give, destroy, drop-on-ground and sell each ask the
 * facade's Can... validation first. Rearranges and gives also apply the change locally through the
 * inventory's TryMove or TryGive before sending the command, so movables update at once. With a
 * paired _otherInventory, movables move between the two HUDs' maps during trades.
 */
using DG.Tweening;
using Fennelia.Networking.Commands;
using Fennelia.Networking.Validation;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Localization;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.ArtifactActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.IO.Art;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    /// <summary>
    /// Implements ISubmitHandler so that submitting on the HUD object moves gamepad or keyboard
    /// focus into the grid. Implements IDisposable so that Dispose can hand every pooled movable
    /// and grid object back to its pool.
    /// </summary>
    public class InventoryHUD : MonoBehaviour, IDisposable, ISubmitHandler
    {
        [SerializeField] private Image _fullBodySketch;
        [SerializeField] private RectTransform _artifactDragZone;
        /// <summary>
        /// When set, IsTradeInventory is true, EquipArtifact sends items to this partner's
        /// backpack, and the give paths reach into the partner's private map and slots to hand
        /// movables across.
        /// </summary>
        [SerializeField] private InventoryHUD _otherInventory;
        [SerializeField] private InventoryHUDGridEntry _gridEntryPrefab;
        [SerializeField] private RectTransform _gridSelectionPrefab;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IArtifactInventory _inventory;
        [Inject] private IClientCommandProcessor _commandProcessor;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IInputManager _inputManager;
        /// <summary>
        /// ClearShopSelections filters this pool's active items by InventoryHud, so the code does
        /// not assume that every active movable belongs to this HUD.
        /// </summary>
        [Inject] private SimplePool<InventoryArtifactMovable> _artifactPool;
        [Inject] private IMenuSystem _menuSystem;
        [Inject] private IAdventureNotification _adventureNotification;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private IArtifactLookup _lookup;

        /// <summary>
        /// Assigned in Setup. It is compared with event payloads and artifact owners to decide
        /// between a rearrange and a give.
        /// </summary>
        public int OwnerId;
        private SimplePool<InventoryHUDGridEntry> _gridEntryPool;
        private SimplePool<RectTransform> _gridSelectionPool;
        /// <summary>
        /// Filled once in Init from child components, keyed by each slot's Slot value. Two children
        /// with the same Slot would make Add throw.
        /// </summary>
        private Dictionary<InventorySlot, InventoryHUDSlot> _slots = new Dictionary<InventorySlot, InventoryHUDSlot>();
        /// <summary>
        /// Deferred refresh request. Update consumes it, so many requests in one frame collapse
        /// into a single Refresh.
        /// </summary>
        private bool _refreshNeeded = false;
        /// <summary>
        /// Tells Refresh to resync the movable map with the facade's owned artifacts before
        /// redrawing. Refresh clears it.
        /// </summary>
        private bool _updateInventoryArtifactMovablesFromSource = false;
        /// <summary>
        /// Holds at most one movable per owned artifact state. Removing an entry through
        /// RemoveInventoryArtifact also recycles the movable into _artifactPool.
        /// </summary>
        private Dictionary<IArtifactState, InventoryArtifactMovable> _artifactStateToGOMap = new Dictionary<IArtifactState, InventoryArtifactMovable>();
        /// <summary>
        /// Cell to select after the next Refresh. Refresh consumes it once, whether or not anything
        /// is found there.
        /// </summary>
        private (InventorySlot slot, int positionIndex)? _selectOnRefresh = null;

        public bool IsTradeInventory => _otherInventory != null;
        public bool IsArtifactShopInventory { get; private set; }

        public Action OnWantToClose;
        public Action<InventoryArtifactMovable> OnLeftClicked;
        public IntegratedTooltip? ArtifactIntegratedTooltip { get; set; }
        public Action<InventoryArtifactMovable, bool> OnSelected;

        /// <summary>
        /// Stays -1 when the HUD is not a shop inventory. SellArtifact passes it to the market
        /// commands.
        /// </summary>
        private int _artifactMarketEntityId;
        /// <summary>
        /// Ids of artifacts reported as new while the HUD was active. Each stays here until a
        /// Refresh finds a movable for it.
        /// </summary>
        private List<int> _newArtifacts = new List<int>();

        /// <summary>
        /// Called by Zenject at injection time, so it runs before SetOwner can reach Setup, which
        /// needs both pools. A grid entry's deactivation resets its tooltips, selection callbacks,
        /// navigation group and tint, so a reused entry carries nothing from its last use.
        /// </summary>
        [Inject]
        private void Init()
        {
            _gridEntryPool = new SimplePool<InventoryHUDGridEntry>(() =>
            {
                var newEntry = Instantiate(_gridEntryPrefab);
                newEntry.transform.SetParent(transform);
                newEntry.transform.localScale = Vector3.one;
                newEntry.ClearTooltips();
                return newEntry;
            }, activationCallback: (entry) =>
            {
                entry.gameObject.SetActive(true);
            }, deactivationCallback: (entry) =>
            {
                entry.ClearTooltips();
                entry.SelectionProxy.ClearCallbacks();
                entry.gameObject.SetActive(false);
                entry.navigationGroup = 0;
                entry.Image.SpriteColor = Color.white;
            }, destroyCallback: (entry) => Destroy(entry.gameObject));

            // Selection markers are created inactive, and their activation callback does nothing,
            // so taking one from the pool leaves it hidden.
            _gridSelectionPool = new SimplePool<RectTransform>(() =>
            {
                var newEntry = Instantiate(_gridSelectionPrefab);
                newEntry.SetParent(transform);
                newEntry.localScale = Vector3.one;
                newEntry.gameObject.SetActive(false);
                return newEntry;
            }, activationCallback: (_) =>
            {
            }, deactivationCallback: (entry) => entry.gameObject.SetActive(false), destroyCallback: (entry) => Destroy(entry.gameObject));

            // Passing true includes inactive children, so slots that are hidden at this point are
            // still registered.
            foreach (var item in  GetComponentsInChildren<InventoryHUDSlot>(true))
            {
                item.Init();

                _slots.Add(item.Slot, item);
            }
        }

        /// <summary>
        /// Puts the HUD in shop mode and stores the market entity used by both SellArtifact
        /// overloads, then runs the shared setup.
        /// </summary>
        public void SetOwnerAndArtifactMarket(int ownerId, int artifactMarketEntityId)
        {
            IsArtifactShopInventory = true;
            _artifactMarketEntityId = artifactMarketEntityId;

            Setup(ownerId);
        }

        /// <summary>
        /// Leaves shop mode and resets the market id to -1 before the shared setup.
        /// </summary>
        public void SetOwner(int ownerId)
        {
            _artifactMarketEntityId = -1;
            IsArtifactShopInventory = false;

            Setup(ownerId);
        }

        /// <summary>
        /// Binds every slot to this HUD and its pools, loads the commander's full-body sketch
        /// asynchronously, then forces a resync and an immediate Refresh instead of waiting for
        /// Update.
        /// </summary>
        private void Setup(int ownerId)
        {
            OwnerId = ownerId;
            foreach (var item in _slots.Values)
            {
                item.SetOwner(this, _gridEntryPool, _gridSelectionPool);
            }

            var commonFacade = _adventureFacade.Commanders;
            commonFacade.GetDefinition(ownerId).LoadFullBodySketch()
                .Wait((sprite) =>
                {
                    _fullBodySketch.sprite = sprite;
                    // A null sprite hides the image entirely rather than showing an empty frame.
                    _fullBodySketch.gameObject.SetActive(sprite != null);

                    // Stops a fade still running from an earlier Setup, then fades from alpha 0 to
                    // 0.85 over 0.2 seconds.
                    _fullBodySketch.DOKill();
                    _fullBodySketch.color = new Color(1, 1, 1, 0);
                    _fullBodySketch.DOFade(0.85f, 0.2f);
                });

            _updateInventoryArtifactMovablesFromSource = true;
            Refresh();
        }

        /// <summary>
        /// The indexer throws for a slot that was not registered in Init.
        /// </summary>
        public void SetArtifactSelected(bool selected, InventorySlot slot, int positionIndex)
        {
            _slots[slot].SetSelected(selected, positionIndex);
        }

        /// <summary>
        /// Returns null for a slot kind that has no HUD slot among the children.
        /// </summary>
        public InventoryHUDSlot GetSlot(InventorySlot slot)
        {
            if (_slots.TryGetValue(slot, out InventoryHUDSlot hudSlot))
            {
                return hudSlot;
            }

            return null;
        }

        /// <summary>
        /// Unregisters this HUD's input callbacks, recycles every movable, clears slot highlights
        /// and grids, and returns all grid entries and selection markers to their pools. The pools
        /// are accessed with ?. so the call does not throw when Init never created them.
        /// </summary>
        public void Dispose()
        {
            _inputManager.Unregister(this);

            // The keys are copied first because RemoveInventoryArtifact removes entries.
            // Enumerating the dictionary while it changes would throw InvalidOperationException.
            var allOwnedStates = _artifactStateToGOMap.Keys.ToList();
            foreach (var item in allOwnedStates)
            {
                RemoveInventoryArtifact(item);
            }

            foreach (var item in _slots)
            {
                item.Value.Highlight(false);
                item.Value.ClearGrid();
            }
            _gridEntryPool?.RecycleAll();
            _gridSelectionPool?.RecycleAll();
        }

        /// <summary>
        /// The same HandleArtifactChanged name is bound to three events. C# picks the overload that
        /// matches each event's delegate type.
        /// </summary>
        private void Awake()
        {
            _adventureFacade.Commands.OnArtifactChanged += HandleArtifactChanged;
            _adventureFacade.Commands.OnArtifactMarketUpdated += HandleArtifactMarketUpdated;
            _adventureFacade.Artifacts.OnArtifactChanged += HandleArtifactChanged;
        }

        private void OnDestroy()
        {
            // _adventureFacade is null if injection never happened, and then there is nothing to
            // unsubscribe.
            if (_adventureFacade != null)
            {
                _adventureFacade.Commands.OnArtifactChanged -= HandleArtifactChanged;
                _adventureFacade.Commands.OnArtifactMarketUpdated -= HandleArtifactMarketUpdated;
                _adventureFacade.Artifacts.OnArtifactChanged -= HandleArtifactChanged;
            }
        }

        /// <summary>
        /// An inactive HUD keeps the flag set and refreshes on its first active frame.
        /// </summary>
        private void Update()
        {
            if (_refreshNeeded
                && gameObject.activeInHierarchy)
            {
                _refreshNeeded = false;
                Refresh();
            }
        }

        /// <summary>
        /// Only market updates that involve this HUD's commander trigger a full resync.
        /// </summary>
        private void HandleArtifactMarketUpdated(ArtifactMarketUpdatedPayoad payload)
        {
            if (payload.InteractingCommanderId == OwnerId)
            {
                _refreshNeeded = true;
                _updateInventoryArtifactMovablesFromSource = true;
            }
        }

        /// <summary>
        /// New artifacts are recorded only while the HUD is active in the hierarchy, so the "new"
        /// notification appears only for artifacts that arrive while the inventory is shown.
        /// </summary>
        private void HandleArtifactChanged(int artifactId, bool isNewArtifact)
        {
            if (isNewArtifact
                && gameObject.activeInHierarchy)
            {
                _newArtifacts.Add(artifactId);
            }
            HandleArtifactChanged(artifactId);
        }
        /// <summary>
        /// Copies the state's slot and position into the existing movable only when the slot
        /// differs, then requests a resync. This matters because UpdateOwnedArtifacts never
        /// overwrites existing movables; GetInventoryArtifact seeds slot and position only on
        /// creation.
        /// </summary>
        private void HandleArtifactChanged(int artifactId)
        {
            var state = _adventureFacade.Artifacts.Get(artifactId);

            if (state != null
                && _artifactStateToGOMap.TryGetValue(state, out var artifactMovable)
                && state.EquippedInSlot != artifactMovable.InventorySlot)
            {
                artifactMovable.InventorySlot = state.EquippedInSlot;
                artifactMovable.PositionIndex = state.PositionIndex;
            }

            _refreshNeeded = true;
            _updateInventoryArtifactMovablesFromSource = true;
        }

        /// <summary>
        /// Requests a refresh on the next Update, so the slots lay out their movables again after a
        /// drag ends.
        /// </summary>
        public void ArtifactEndDrag()
        {
            _refreshNeeded = true;
        }

        /// <summary>
        /// An artifact owned by this HUD's commander is rearranged. Any other owner's artifact is
        /// given to this commander into the target cell.
        /// </summary>
        public void ArtifactDroppedOnSlot(InventoryArtifactMovable droppedArtifact, InventoryHUDSlot hudSlot, int positionIndex)
        {
            if (droppedArtifact.State.OwnerId == OwnerId)
            {
                OwnArtifactDroppedOnSlot(droppedArtifact.State, hudSlot, positionIndex);
            }
            else
            {
                OtherInventoryArtifactDroppedOnMySlot(droppedArtifact.State, hudSlot, positionIndex);
            }

            _refreshNeeded = true;
        }

        /// <summary>
        /// Validates the rearrange and plays the drop sound for the backpack or the equip sound
        /// otherwise. It then applies TryMove locally to learn every artifact whose place changed,
        /// such as one swapped out, updates and highlights those movables, and only then sends the
        /// command.
        /// </summary>
        private void OwnArtifactDroppedOnSlot(IArtifactState droppedArtifact, InventoryHUDSlot hudSlot, int positionIndex)
        {
            var validation = _adventureFacade
                .Commands
                .CanRearrangeArtifact(droppedArtifact.Id, hudSlot.Slot, positionIndex);

            if (!validation.success)
            {
                // Only error code 10 shows a notification, and the indexer expects the dropped
                // state to have a movable here. Other failures return silently.
                if (validation.errorCode == 10)
                {
                    ShowNotification("Common/CommanderInventory/RearrangeArtifact/CannotRearrangeBecauseOfCommand", _artifactStateToGOMap[droppedArtifact]);
                }
                return;
            }

            _soundManager?.PostEvent(hudSlot.Slot == InventorySlot.Backpack ? "Adventure_InventoryDropArtifact" : "Adventure_InventoryEquipArtifact");

            var result = _inventory.TryMove(OwnerId, droppedArtifact.Id, hudSlot.Slot, positionIndex);

            // The changes can include artifacts other than the dropped one. GetInventoryArtifact
            // creates a movable for any that this HUD does not show yet.
            foreach (var item in result.changes)
            {
                var artifactState = _adventureFacade.Artifacts.Get(item.artifactId);

                var artifactMovable = GetInventoryArtifact(artifactState);
                artifactMovable.InventorySlot = item.slot;
                artifactMovable.PositionIndex = item.positionIndex;
                artifactMovable.TriggerHighlight();
            }

            _adventureFacade.Commands.RearrangeArtifact(droppedArtifact.Id, hudSlot.Slot, positionIndex);
        }

        /// <summary>
        /// Validates and applies a give from the partner HUD into this commander's cell. A change
        /// with a non-negative newOwnerCommanderId moves its movable out of the partner's map into
        /// this one and rebinds its HUD. Any other change is looked up in, or added to, this HUD's
        /// map. Both HUDs refresh at once because both layouts changed, and then the command is
        /// sent.
        /// </summary>
        private void OtherInventoryArtifactDroppedOnMySlot(IArtifactState droppedArtifact, InventoryHUDSlot hudSlot, int positionIndex)
        {
            var validation = _adventureFacade
                .Commands
                .CanGiveArtifact(OwnerId, droppedArtifact.Id, hudSlot.Slot, positionIndex);

            if (!validation.success)
            {
                if (validation.errorCode == 10)
                {
                    // The notification is placed at the target cell rather than at the dragged
                    // movable, which belongs to the other HUD.
                    ShowNotification("Common/CommanderInventory/GiveArtifact/CannotGiveBecauseOfCommand", hudSlot, positionIndex);
                }

                return;
            }

            _soundManager?.PostEvent(hudSlot.Slot == InventorySlot.Backpack ? "Adventure_InventoryDropArtifact" : "Adventure_InventoryEquipArtifact");

            var result = _inventory.TryGive(OwnerId, droppedArtifact.Id, hudSlot.Slot, positionIndex);

            foreach (var item in result.changes)
            {
                var artifactState = _adventureFacade.Artifacts.Get(item.artifactId);

                InventoryArtifactMovable artifactMovable;

                if (item.newOwnerCommanderId >= 0)
                {
                    artifactMovable = _otherInventory._artifactStateToGOMap[artifactState];
                    _otherInventory._artifactStateToGOMap.Remove(artifactState);
                    _artifactStateToGOMap.Add(artifactState, artifactMovable);
                    artifactMovable.InventoryHud = this;
                }
                else
                {
                    artifactMovable = GetInventoryArtifact(artifactState);
                }

                artifactMovable.InventorySlot = item.slot;
                artifactMovable.PositionIndex = item.positionIndex;
                artifactMovable.TriggerHighlight();
            }

            Refresh();
            _otherInventory.Refresh();

            _adventureFacade.Commands.GiveArtifact(OwnerId, droppedArtifact.Id, hudSlot.Slot, positionIndex);
        }

        /// <summary>
        /// Diffs the map against the facade's artifacts for OwnerId. For example, with map keys {A,
        /// B} and owned {B, C}: A is recycled, B is kept unchanged, and C gets a new movable.
        /// </summary>
        private void UpdateOwnedArtifacts()
        {
            var artifacts = _adventureFacade
                .Artifacts
                .GetForOwner(OwnerId);

            var toRemove = _artifactStateToGOMap.Keys.ToList();
            foreach (var item in artifacts)
            {
                toRemove.Remove(item);
            }

            foreach (var item in toRemove)
            {
                RemoveInventoryArtifact(item);
            }

            foreach (var item in artifacts)
            {
                GetInventoryArtifact(item);
            }
        }

        /// <summary>
        /// Runs after the movables are placed, so each "Common/New" notification appears at the
        /// movable's current position. Each matching id is removed once shown; ids with no movable
        /// wait for a later refresh.
        /// </summary>
        private void TriggerNewNotifications()
        {
            foreach (var item in _artifactStateToGOMap.Values)
            {
                if (_newArtifacts.Contains(item.State.Id))
                {
                    _adventureNotification.ShowSimpleNotification("Common/New", item.transform.position);
                    item.TriggerHighlight();
                    _newArtifacts.Remove(item.State.Id);
                }
            }
        }

        /// <summary>
        /// The order is: resync if flagged, refresh the slots, grow the backpack, place each
        /// movable, autoscroll, tint the off hand, restore the selection, and show new-artifact
        /// notifications.
        /// </summary>
        private void Refresh()
        {
            if (_updateInventoryArtifactMovablesFromSource)
            {
                _updateInventoryArtifactMovablesFromSource = false;
                UpdateOwnedArtifacts();
            }

            foreach (var item in _slots.Values)
            {
                item.Refresh();
            }

            if (_artifactStateToGOMap != null
                && _artifactStateToGOMap.Count > 0)
            {
                // Takes the highest PositionIndex among all mapped artifacts. With 20 backpack
                // cells, a maximum of 19 or 18 rebuilds the backpack with that index, while 17
                // leaves it as is.
                var maxBackpackPositionIndex = _artifactStateToGOMap.Keys.Max(x => x.PositionIndex);

                if (maxBackpackPositionIndex == _slots[InventorySlot.Backpack].CellsCount - 1
                    || maxBackpackPositionIndex == _slots[InventorySlot.Backpack].CellsCount - 2)
                {
                    _slots[InventorySlot.Backpack].RecalculateAndRebuild(maxBackpackPositionIndex);
                }
            }

            InventoryArtifactMovable equippedArtifact = null;

            // Movables whose slot has no registered HUD slot are skipped. The main-hand movable is
            // remembered for the two-handed check below.
            foreach (var item in _artifactStateToGOMap.Values)
            {
                if (_slots.TryGetValue(item.InventorySlot, out InventoryHUDSlot hudSlot))
                {
                    hudSlot.AddArtifact(item);

                    if (item.InventorySlot == InventorySlot.MainHand)
                    {
                        equippedArtifact = item;
                    }
                }
            }

            _slots[InventorySlot.Backpack].RefreshAutoScroll();

            // A two-handed artifact in the main hand also shows a tinted copy of its image in the
            // off-hand slot.
            if (equippedArtifact != null
                && _lookup.GetSlot(equippedArtifact.State.Type) == ArtifactSlot.TwoHanded)
            {
                _slots[InventorySlot.OffHand].AddTintedArtifactImage(equippedArtifact.State, _lookup);
            }

            if (_selectOnRefresh.HasValue)
            {
                var (slot, positionIndex) = _selectOnRefresh.Value;
                _selectOnRefresh = null;
                if (_slots.TryGetValue(slot, out InventoryHUDSlot hudSlot))
                {
                    GameObject objectToSelect = null;

                    // The artifact lookup runs second, so an artifact at the index wins over the
                    // empty grid entry. If neither exists, the selection is left unchanged.
                    var gridEntry = hudSlot.TryGetEntry(positionIndex);

                    if (gridEntry != null)
                    {
                        objectToSelect = gridEntry.gameObject;
                    }

                    var artifact = hudSlot.TryGetArtifact(positionIndex);

                    if (artifact != null)
                    {
                        objectToSelect = artifact.gameObject;
                    }

                    if (objectToSelect != null)
                    {
                        EventSystem.current.SetSelectedGameObject(objectToSelect);
                    }
                }
            }

            TriggerNewNotifications();
        }

        /// <summary>
        /// Returns the existing movable, or takes one from the pool, registers it, seeds its slot
        /// and position from the state, initialises it and subscribes the four handlers. The
        /// tooltip is copied from ArtifactIntegratedTooltip only here, so setting that property
        /// later does not reach existing movables.
        /// </summary>
        private InventoryArtifactMovable GetInventoryArtifact(IArtifactState artifactState)
        {
            if (!_artifactStateToGOMap.TryGetValue(artifactState, out InventoryArtifactMovable artifactMovable))
            {
                artifactMovable = _artifactPool.Take();
                _artifactStateToGOMap.Add(artifactState, artifactMovable);
                artifactMovable.InventorySlot = artifactState.EquippedInSlot;
                artifactMovable.PositionIndex = artifactState.PositionIndex;
                artifactMovable.Init(artifactState, this, _lookup, _artifactDragZone, _soundManager, _commandProcessor, _inputManager, _adventureFacade.Artifacts, OwnerId);
                artifactMovable.OnHoverEnter += HandleHoverEnterMovable;
                artifactMovable.OnHoverExit += HandleHoverExitMovable;
                artifactMovable.IntegrateTooltip = ArtifactIntegratedTooltip;
                artifactMovable.OnSelected += HandleArtifactSelected;
                artifactMovable.OnLeftClick += HandleArtifactLeftClicked;
            }

            return artifactMovable;
        }

        /// <summary>
        /// Resolves the artifact's slot kind to one concrete slot, then highlights only that slot.
        /// The cast maps by underlying value, so each resolved ArtifactSlot must share its number
        /// with the InventorySlot of the same place.
        /// </summary>
        public void HandleHoverEnter(IArtifactState entryArtifactState)
        {
            var wantedSlot = _lookup.GetSlot(entryArtifactState.Type);

            wantedSlot = GetSlot(wantedSlot);

            var wantedInventorySlot = (InventorySlot)wantedSlot;

            foreach (var item in _slots)
            {
                item.Value.Highlight(item.Key == wantedInventorySlot);
            }
        }

        public void HandleHoverExit(IArtifactState entryArtifactState)
        {
            foreach (var item in _slots)
            {
                item.Value.Highlight(false);
            }
        }

        /// <summary>
        /// Highlights targets only when both the state and the movable are in the backpack.
        /// Hovering an equipped artifact highlights nothing.
        /// </summary>
        private void HandleHoverEnterMovable(InventoryArtifactMovable movable)
        {
            if (movable.State.EquippedInSlot == InventorySlot.Backpack
                && movable.InventorySlot == InventorySlot.Backpack)
            {
                HandleHoverEnter(movable.State);
            }
        }

        private void HandleHoverExitMovable(InventoryArtifactMovable movable)
            => HandleHoverExit(movable.State);

        /// <summary>
        /// Unsubscribes all handlers and clears the tooltip before recycling, so a reused movable
        /// cannot call back into this HUD. It does nothing for a state that has no movable.
        /// </summary>
        private void RemoveInventoryArtifact(IArtifactState artifactState)
        {
            if (_artifactStateToGOMap.TryGetValue(artifactState, out InventoryArtifactMovable artifactMovable))
            {
                artifactMovable.OnHoverEnter -= HandleHoverEnterMovable;
                artifactMovable.OnHoverExit -= HandleHoverExitMovable;
                artifactMovable.OnLeftClick -= HandleArtifactLeftClicked;
                artifactMovable.OnSelected -= HandleArtifactSelected;
                artifactMovable.IntegrateTooltip = null;
                _artifactPool.Recycle(artifactMovable);
                _artifactStateToGOMap.Remove(artifactState);
            }
        }

        /// <summary>
        /// Forwards clicks only in pointer mode. HandleArtifactSelected below forwards only in
        /// gamepad or keyboard mode, so each input mode reaches one of the two callbacks.
        /// </summary>
        private void HandleArtifactLeftClicked(InventoryArtifactMovable artifactMovable)
        {
            if (_inputManager.CurrentInputMode == InputMode.GamepadOrKeyboard)
            {
                return;
            }

            OnLeftClicked?.Invoke(artifactMovable);
        }

        private void HandleArtifactSelected(InventoryArtifactMovable artifactMovable, bool selected)
        {
            if (_inputManager.CurrentInputMode != InputMode.GamepadOrKeyboard)
            {
                return;
            }

            OnSelected.SafeInvoke(artifactMovable, selected);
        }

        /// <summary>
        /// Active pool items that belong to another HUD keep their shop selection.
        /// </summary>
        public void ClearShopSelections()
        {
            foreach (var item in _artifactPool.GetActive())
            {
                if (item.InventoryHud == this)
                {
                    item.ShowShopSelection(false);
                }
            }
        }

        /// <summary>
        /// An artifact with an action is used instead of moved, and nothing else happens. Otherwise
        /// the current cell is kept for reselection. A trade HUD sends the item to the partner's
        /// backpack. A backpack item goes to its resolved equip slot at position 0. An equipped
        /// item goes to the first free backpack index.
        /// </summary>
        public void EquipArtifact(InventoryArtifactMovable artifact)
        {
            if (TryExecuteArtifact(artifact.State))
            {
                return;
            }

            _selectOnRefresh = (artifact.InventorySlot, artifact.PositionIndex);

            if (_otherInventory != null)
            {
                MoveItemToOtherBackpack(artifact.State, _otherInventory.OwnerId);
                return;
            }

            var itemSlot = _lookup.GetSlot(artifact.State.Type);
            InventorySlot wantedInventorySlot;

            if (artifact.InventorySlot == InventorySlot.Backpack)
            {
                itemSlot = GetSlot(itemSlot);
                wantedInventorySlot = (InventorySlot)itemSlot;

                if (_slots.TryGetValue(wantedInventorySlot, out InventoryHUDSlot hudSlot))
                {
                    OwnArtifactDroppedOnSlot(artifact.State, hudSlot, 0);
                }
                else
                {
                    Debug.LogWarning("Couldn't fit item in " + itemSlot);
                }
            }
            else
            {
                wantedInventorySlot = InventorySlot.Backpack;
                // Uses the first entry, so at least one free backpack index is expected.
                var freePos = _inventory.GetFreeBackpackPositionIndexes(OwnerId);
                OwnArtifactDroppedOnSlot(artifact.State, _slots[wantedInventorySlot], freePos[0]);

                if (freePos[0] == _slots[wantedInventorySlot].CellsCount - 1 || freePos[0] == _slots[wantedInventorySlot].CellsCount - 2)
                {
                    // Grows the backpack when the artifact lands in one of the last two cells. The
                    // added slots ask for room past that cell.
                    _slots[wantedInventorySlot].RecalculateAndRebuild(freePos[0] + InventoryHUDSlot.AdditionalSlotsWhenFull);
                }
            }
        }

        /// <summary>
        /// Assigns one navigation group to the entries of every registered slot.
        /// </summary>
        public void SetSlotEntryNavigationGroups(int navigationGroup)
        {
            foreach (var item in _slots)
            {
                item.Value.SetEntryNavigationGroups(navigationGroup);
            }
        }

        /// <summary>
        /// Stores a cell for the next Refresh to select. It does not trigger a refresh by itself.
        /// </summary>
        public void SelectOnRefresh(InventorySlot slot, int positionIndex)
        {
            _selectOnRefresh = (slot, positionIndex);
        }

        /// <summary>
        /// Maps a slot kind to the HUD slots that can hold it: one-handed covers both hands,
        /// two-handed only the main hand, and ring all three rings. Any other kind is cast to the
        /// InventorySlot with the same value.
        /// </summary>
        public void SetNavigationGroupForSlot(ArtifactSlot allowedSlot, int navigationGroup)
        {
            switch (allowedSlot)
            {
                case ArtifactSlot.OneHanded:
                    _slots[InventorySlot.MainHand].SetEntryNavigationGroups(navigationGroup);
                    _slots[InventorySlot.OffHand].SetEntryNavigationGroups(navigationGroup);
                    break;
                case ArtifactSlot.TwoHanded:
                    _slots[InventorySlot.MainHand].SetEntryNavigationGroups(navigationGroup);
                    break;
                case ArtifactSlot.Ring:
                    _slots[InventorySlot.Ring1].SetEntryNavigationGroups(navigationGroup);
                    _slots[InventorySlot.Ring2].SetEntryNavigationGroups(navigationGroup);
                    _slots[InventorySlot.Ring3].SetEntryNavigationGroups(navigationGroup);
                    break;
                default:
                    _slots[(InventorySlot)allowedSlot].SetEntryNavigationGroups(navigationGroup);
                    break;
            }
        }

        /// <summary>
        /// Returns false only when the artifact has no action. Any attempt, successful or not,
        /// returns true, so EquipArtifact stops either way. Failures with codes 128, 4 and 3 close
        /// the inventory and show the commander notification named in each branch; any other code
        /// is only logged.
        /// </summary>
        private bool TryExecuteArtifact(IArtifactState state)
        {
            var data = _adventureFacade.Artifacts.GetDataFor(state);
            var artifactAction = data.Action;

            if (artifactAction == null)
            {
                return false;
            }

            var commanderState = _adventureFacade.Commanders.Get(OwnerId);

            var result = artifactAction.TryExecute(_commandProcessor, state, commanderState);

            if (!result.success)
            {
                if (result.errorKey == 128)
                {
                    OnWantToClose?.Invoke();
                    _adventureNotification.ShowCommanderNotification("Common/OutOfMovesNotification", OwnerId);
                }
                else if (result.errorKey == 4)
                {
                    OnWantToClose?.Invoke();
                    _adventureNotification.ShowCommanderNotification("Common/NoTownPortalDestinations", OwnerId);
                }
                else if (result.errorKey == 3)
                {
                    OnWantToClose?.Invoke();
                    _adventureNotification.ShowCommanderNotification("Common/NoPlaceToSpawnPortal", OwnerId);
                }
                else
                {
                    Debug.Log($"Failed to execute artifact {state.Type}: {result.errorKey}");
                }
            }
            else
            {
                // A successful treasure hunt action also asks the owner to close the inventory.
                if (artifactAction.Type == ArtifactActionType.TreasureHunt)
                {
                    OnWantToClose?.Invoke();
                }
            }

            // The sound event is the action's key plus "_Success" or "_Fail", and it is posted
            // only when a key is set.
            if (!string.IsNullOrEmpty(artifactAction.SoundKey))
            {
                var soundEvent = result.success ? "Success" : "Fail";

                _soundManager.PostEvent(artifactAction.SoundKey + "_" + soundEvent);
            }
            return true;
        }

        /// <summary>
        /// Picks the partner's first free backpack index, validates the give, plays the drop sound
        /// and applies TryGive toward the partner. Moved movables leave this map for the partner's
        /// and take the partner's HUD and tooltip. Both HUDs then refresh, and the command is sent
        /// last.
        /// </summary>
        private void MoveItemToOtherBackpack(IArtifactState artifactState, int otherInventoryOwnerId)
        {
            var otherSlot = InventorySlot.Backpack;
            var positionIndex = _inventory.GetFreeBackpackPositionIndexes(otherInventoryOwnerId)[0];

            var validation = _adventureFacade
                .Commands
                .CanGiveArtifact(otherInventoryOwnerId, artifactState.Id, otherSlot, positionIndex);

            if (!validation.success)
            {
                // The indexer expects the artifact to have a movable here. Only error code 10
                // shows a notification.
                var artifactMovable = _artifactStateToGOMap[artifactState];
                if (validation.errorCode == 10)
                {
                    ShowNotification("Common/CommanderInventory/GiveArtifact/CannotGiveBecauseOfCommand", artifactMovable);
                }

                return;
            }

            _soundManager?.PostEvent("Adventure_InventoryDropArtifact");

            var result = _inventory.TryGive(otherInventoryOwnerId, artifactState.Id, otherSlot, positionIndex);

            foreach (var item in result.changes)
            {
                var artifactState1 = _adventureFacade.Artifacts.Get(item.artifactId);
                InventoryArtifactMovable artifactMovable;
                if (item.newOwnerCommanderId >= 0)
                {
                    artifactMovable = _artifactStateToGOMap[artifactState1];
                    _artifactStateToGOMap.Remove(artifactState1);
                    _otherInventory._artifactStateToGOMap.Add(artifactState1, artifactMovable);
                    artifactMovable.InventoryHud = _otherInventory;
                    var otherHudSlot = _otherInventory._slots[otherSlot];
                    artifactMovable.IntegrateTooltip = _otherInventory.ArtifactIntegratedTooltip;
                    // With 20 partner backpack cells, an index of 18 or 19 rebuilds that backpack
                    // with room past the index by InventoryHUDSlot.AdditionalSlotsWhenFull.
                    if (positionIndex == otherHudSlot.CellsCount - 1 || positionIndex == otherHudSlot.CellsCount - 2)
                    {
                        otherHudSlot.RecalculateAndRebuild(positionIndex + InventoryHUDSlot.AdditionalSlotsWhenFull);
                    }
                }
                else
                {
                    artifactMovable = GetInventoryArtifact(artifactState1);
                }

                artifactMovable.InventorySlot = item.slot;
                artifactMovable.PositionIndex = item.positionIndex;
                artifactMovable.TriggerHighlight();

            }

            Refresh();
            _otherInventory.Refresh();

            _adventureFacade.Commands.GiveArtifact(otherInventoryOwnerId, artifactState.Id, otherSlot, positionIndex);
        }

        /// <summary>
        /// Resolves a generic slot kind to a concrete slot. One-handed prefers an empty off hand,
        /// then an empty main hand, and otherwise replaces the off hand. Rings take the first empty
        /// of Ring1 to Ring3, for example Ring3 when only Ring1 and Ring2 are filled, and fall back
        /// to Ring1 when all three are full.
        /// </summary>
        private ArtifactSlot GetSlot(ArtifactSlot wantedSlot)
        {
            switch (wantedSlot)
            {
                case ArtifactSlot.TwoHanded:
                    return ArtifactSlot.MainHand;
                case ArtifactSlot.OneHanded:
                    var equippedInOffHand = _adventureFacade.Artifacts.GetEquippedArtifactsFromSlot(ArtifactSlot.OffHand, OwnerId);
                    if (equippedInOffHand.Length == 0)
                    {
                        return ArtifactSlot.OffHand;
                    }
                    var equippedInMainHand = _adventureFacade.Artifacts.GetEquippedArtifactsFromSlot(ArtifactSlot.MainHand, OwnerId);
                    if (equippedInMainHand.Length == 0)
                    {
                        return ArtifactSlot.MainHand;
                    }
                    return ArtifactSlot.OffHand;
                case ArtifactSlot.Ring:
                    var ring1 = _adventureFacade.Artifacts.GetForOwner(OwnerId, InventorySlot.Ring1);
                    var ring2 = _adventureFacade.Artifacts.GetForOwner(OwnerId, InventorySlot.Ring2);
                    var ring3 = _adventureFacade.Artifacts.GetForOwner(OwnerId, InventorySlot.Ring3);

                    if (ring1 == null || ring1.Length == 0)
                    {
                        return ArtifactSlot.Ring1;
                    }

                    if (ring2 == null || ring2.Length == 0)
                    {
                        return ArtifactSlot.Ring2;
                    }

                    if (ring3 == null || ring3.Length == 0)
                    {
                        return ArtifactSlot.Ring3;
                    }

                    return ArtifactSlot.Ring1;
                default:
                    return wantedSlot;
            }
        }


        /// <summary>
        /// Only a failure with error code 3 stops here with a notification. Any other result goes
        /// on to the confirmation popup.
        /// </summary>
        public void DestroyArtifact(InventoryArtifactMovable artifact)
        {
            var validation = _adventureFacade.Commands.CanDestroyArtifact(artifact.State.Id);

            if (!validation.success && validation.errorCode == 3)
            {
                ShowNotification("Common/CommanderInventory/DestroyArtifact/CannotDestroyBecauseOfCommand", artifact);
                return;
            }

            var popupPos = artifact.transform.position;

            // Keeps the popup at or below 73% of the screen height. On a 1080-pixel-high screen, y
            // is capped at 788.4.
            var maxHeight = Screen.height * 0.73f;

            popupPos.y = Mathf.Min(popupPos.y, maxHeight);

            var wait = _menuSystem.ShowConfirmPopup("Common/CommanderInventory/DestroyArtifact/Header",
                "Common/CommanderInventory/DestroyArtifact/Description", popupPos, true, InputLevel.Popup);

            // Nothing is removed here. The movable disappears when a later resync no longer finds
            // the artifact among the owner's artifacts.
            wait.Wait(new Action<bool>((bool confirmed) =>
            {
                if (confirmed)
                {
                    _adventureNotification.ShowSimpleNotification("Common/CommanderInventory/DestroyArtifact/DestroyedNotification", artifact.transform.position);
                    _selectOnRefresh = (artifact.InventorySlot, artifact.PositionIndex);
                    _soundManager.PostEvent("Adventure_InventoryDestroyArtifact");
                    _adventureFacade.Commands.DestroyArtifact(artifact.State.Id);
                }
            }));
        }

        /// <summary>
        /// Looks for a spawn point around the owner's position and elevation. A point left at zero
        /// counts as not found.
        /// </summary>
        public void DropArtifact(InventoryArtifactMovable artifact)
        {
            var ownerState = _adventureFacade.Commanders.Get(artifact.State.OwnerId);

            var spawnPoint = Vector2Int.zero;

            DropArtifactOnGroundCommand.TryGetArtifactSpawnPoint(ownerState.Position,
                new List<Vector2Int>(),
                _adventureFacade.Level.GetElevation(ownerState.Position),
                out spawnPoint,
                adventureFacade: _adventureFacade,
                teamControlId: _adventureFacade.Teams.LocalTeamInControlId);

            var validation = _adventureFacade.Commands.CanDropArtifactOnGround(artifact.State.Id, spawnPoint);

            // A valid non-zero point drops the artifact. A failure with error code 10 shows its
            // own message. Every other case reports that no position was found.
            if (spawnPoint != Vector2Int.zero && validation.success)
            {
                _selectOnRefresh = (artifact.InventorySlot, artifact.PositionIndex);
                _soundManager.PostEvent("Adventure_InventoryDropArtifactOnGround");
                _adventureFacade.Commands.DropArtifactOnGround(artifact.State.Id, spawnPoint);
            }
            else if (!validation.success && validation.errorCode == 10)
            {
                ShowNotification("Common/CommanderInventory/DropArtifact/CannotDropBecauseOfCommand", artifact);
            }
            else
            {
                ShowNotification("Common/CommanderInventory/DropArtifact/CannotFindPosition", artifact);
            }
        }

        /// <summary>
        /// Focuses the first selectable in a slot that holds an artifact, or falls back to the head
        /// slot's first selectable. A Cancel callback is registered before selecting, so cancel can
        /// return focus to the HUD.
        /// </summary>
        void ISubmitHandler.OnSubmit(BaseEventData eventData)
        {
            var toSelect = FindFirstSelectable();

            if (toSelect == null)
            {
                toSelect = _slots[InventorySlot.Head].GetFirstSelectable();
            }

            if (toSelect != null)
            {
                _inputManager.AddInputCallback(InputLevel.InventoryArtifactActions, InputActions.UI.Cancel, HandleOnCancel);
                EventSystem.current.SetSelectedGameObject(toSelect.gameObject);
            }
        }

        /// <summary>
        /// Drops the cancel callback at this input level and selects the HUD object again, so the
        /// next submit passes through OnSubmit once more.
        /// </summary>
        private void HandleOnCancel()
        {
            _inputManager.Unregister(this, InputLevel.InventoryArtifactActions);
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Returns null when no mapped movable sits in a registered slot, or when none of those
        /// slots yields a selectable.
        /// </summary>
        private Selectable FindFirstSelectable()
        {
            foreach (var item in _artifactStateToGOMap.Values)
            {
                if (_slots.TryGetValue(item.InventorySlot, out InventoryHUDSlot hudSlot))
                {
                    var selectable = hudSlot.GetFirstSelectable();

                    if (selectable != null)
                    {
                        return selectable;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Looks up this HUD's movable for the state and sells it through the movable overload. A
        /// missing state is logged as an error.
        /// </summary>
        public void SellArtifact(IArtifactState artifactState)
        {
            InventoryArtifactMovable artifact = null;
            if (!_artifactStateToGOMap.ContainsKey(artifactState))
            {
                Debug.LogError("Artifact not in inventory " + artifactState.Type.ToString());
            }

            artifact = _artifactStateToGOMap[artifactState];
            SellArtifact(artifact);
        }

        /// <summary>
        /// Validates the sale against OwnerId and the stored market entity. Any failure shows the
        /// same notification; success plays the sell sound, shows the sold notification and sends
        /// the command.
        /// </summary>
        public void SellArtifact(InventoryArtifactMovable artifact)
        {
            var valid = _adventureFacade.Commands.CanSellArtifactToMarket(OwnerId, _artifactMarketEntityId, artifact.State.Id);

            if (!valid.success)
            {
                ShowNotification("Adventure/ArtifactMarket/CannotSellNotification", artifact);
                return;
            }

            _soundManager.PostEvent("Adventure_ArtifactMarket_Sell");

            _adventureNotification.ShowSimpleNotification("Adventure/ArtifactMarket/SoldNotification", artifact.transform.position);

            _adventureFacade.Commands.SellArtifactToMarket(OwnerId, _artifactMarketEntityId, artifact.State.Id);
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order.
        /// The notification starts at the top-left corner, offset by the cell's position within the
        /// slot.
        /// </summary>
        private void ShowNotification(string key, InventoryHUDSlot slot, int positionIndex)
        {
            var pos = new Vector3[4];
            ((RectTransform)slot.transform).GetWorldCorners(pos);
            var worldPos = pos[1];
            worldPos = worldPos + slot.IndexToPosition(positionIndex);
            ShowNotification(key, worldPos);
        }
        private void ShowNotification(string key, InventoryArtifactMovable artifact)
        {
            ShowNotification(key, artifact.transform.position);
        }
        /// <summary>
        /// In gamepad or keyboard mode the text appears at the given position. In pointer mode it
        /// follows the cursor and ignores the position.
        /// </summary>
        private void ShowNotification(string key, Vector3 screenPos)
        {
            var text = _localizationHandler.GetText(key);
            if (_inputManager.CurrentInputMode == InputMode.GamepadOrKeyboard)
            {
                _adventureNotification.ShowSimpleNotification(text, screenPos);
            }
            else
            {
                _adventureNotification.ShowCursorNotification(text);
            }
        }
    }
}
