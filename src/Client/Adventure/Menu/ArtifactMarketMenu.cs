/*
 * Runs an adventure-map artifact market window. Show fills in the header, binds the commander's
 * inventory HUD, registers gamepad and confirm input, and opens the first category tab. Each tab
 * switch rebuilds a pooled grid of market entries from the market component's sale list and pads
 * it with empty entries. Picking a market entry fills the buy panel, and picking an inventory
 * artifact fills the sell panel; SetArtifact routes to separate mouse and gamepad panels by input
 * mode. Buying sends a facade command, and the market update for this entity rebuilds the current
 * tab. Close recycles entries, drops input, pops the selection layer and completes the Async that
 * Show returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu
{
    public class ArtifactMarketMenu : AdventureMenuBackground, IControlChangeHandler
    {
        [Header("Misc")]
        [SerializeField] private UITextMesh _headerText;
        [SerializeField] private UITextMesh _descriptionText;
        [SerializeField] private InventoryHUD _inventoryHUD;
        [SerializeField] private WielderInteractHeader _wielderInteractHeader;
        [SerializeField] private GameObject _noSelectionContainer;
        [SerializeField] private UISelectionLayer _selectionLayer;
        [SerializeField] private GameObject _selectionContainer;
        [Header("Filters")]
        [SerializeField] private UIToggleGroup _categoryTabGroup;
        [Header("Grid")]
        [SerializeField] private ArtifactMarketEntry _artifactEntryPrefab;
        [SerializeField] private GameObject _gridContainer;
        [SerializeField] private ScrollRect _scrollRect;
        [Header("Buy")]
        [SerializeField] private GameObject _buyContainer;
        [SerializeField] private UITextMesh _buyItemTitle;
        [SerializeField] private UIImage _buyItemIcon;
        [SerializeField] private PurchaseButton _buyButton;
        [Header("Sell")]
        [SerializeField] private GameObject _sellContainer;
        [SerializeField] private UITextMesh _sellItemTitle;
        [SerializeField] private UIImage _sellItemIcon;
        [SerializeField] private PurchaseButton _sellButton;
        [Header("Gamepad")]
        [SerializeField] private GameObject _gamepadSelectionContainer;
        [SerializeField] private UIImage _gamepadItemIcon;
        [SerializeField] private UITextMesh _gamepadItemTitle;
        [SerializeField] private GameObject _gamepadBuyContainer;
        [SerializeField] private PurchaseButton _gamepadBuyButton;
        [SerializeField] private HoldToSubmit _gamepadBuyButtonHold;
        [SerializeField] private GameObject _gamepadSellContainer;
        [SerializeField] private PurchaseButton _gamepadSellButton;
        [SerializeField] private HoldToSubmit _gamepadSellButtonHold;
        [SerializeField] private GameObject _gamepadNoSelectionContainer;
        [SerializeField] private Image _gamepadTooltipTopFade;
        [SerializeField] private Image _gamepadTooltipBotFade;
        [SerializeField] private UITransform _gamepadTooltipContainer;
        [SerializeField] private UITransform _gamepadTooltipIconContainer;

        [Inject] private IArtifactLookup _artifactLookup;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IAdventureNotification _adventureNotification;
        [Inject] private DiContainer _container;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private readonly GamepadInventoryDragAndDrop _gamepadInventoryDragAndDrop;
        [Inject] private readonly DetailsDrawer _detailsDrawer;
        [Inject] private readonly IUISelectionLayerStack _selectionLayerStack;

        /// <summary>
        /// Grid entries for the current tab. Start or Show creates the pool through CreatePool, and
        /// most handlers below dereference it, so they assume one of those two has run first.
        /// </summary>
        private SimplePool<ArtifactMarketEntry> _artifactPool;
        /// <summary>
        /// Maps each artifact listed in the current tab to its entry, and is cleared every time the
        /// pool recycles. Dictionary.Add throws if the same artifact state is added twice in one
        /// rebuild.
        /// </summary>
        private Dictionary<IArtifactState, ArtifactMarketEntry> _artifactToEntry;
        /// <summary>
        /// Handle returned by Show. Close completes it and sets it to null, so a non-null,
        /// unfinished value means the window is open.
        /// </summary>
        private Async _async;
        /// <summary>
        /// Artifact shown in the buy panel. BuyOrSellSelected checks it before the sell artifact,
        /// so buy wins whenever both are set.
        /// </summary>
        private IArtifactState _selectedBuyArtifact;
        private ICommanderState _interactingCommander;
        private IArtifactState _selectedSellArtifact;
        /// <summary>
        /// Map entity id of the open market. It filters OnArtifactMarketUpdated payloads and is
        /// passed to the buy commands.
        /// </summary>
        private int _entityId;
        /// <summary>
        /// Tab index that a market update rebuilds. Close sets it to -1.
        /// </summary>
        private int _currentCategoryIndex;
        private IArtifactMarketComponent _artifactMarketComponent;
        private IntegratedTooltip? _integratedTooltip;
        /// <summary>
        /// Artifact to focus after the next grid rebuild. Only the gamepad buy path sets it, and
        /// HandleSwitchedCategory always resets it to null once it has been used.
        /// </summary>
        private IArtifactState _selectEntryOnSwitchCategory;
        /// <summary>
        /// Set when gamepad focus lands on an empty grid slot. ClearSelection resets it, and the
        /// next rebuild reads it to decide whether to focus the first slot.
        /// </summary>
        private bool _selectedEmptyEntry;

        protected override void Start()
        {
            // Show may already have built the pool if it ran before Start, so the pool is only
            // created when missing.
            if (_artifactPool == null)
            {
                CreatePool();
            }

            _categoryTabGroup.OnToggleValueUpdated += HandleSwitchedCategory;
            _wielderInteractHeader.OnCloseButtonClicked += HandleCloseClicked;
            _buyButton.OnClickedPurchase += HandleBuyClicked;
            _sellButton.OnClickedPurchase += HandleSellClicked;
            _adventureFacade.Commands.OnArtifactChanged += HandleArtifactChanged;
            _adventureFacade.Commands.OnArtifactMarketUpdated += HandleArtifactMarketUpdated;
            _inventoryHUD.OnLeftClicked += HandleInventoryArtifactClicked;
            _gamepadBuyButton.OnClickedPurchase += HandleBuyClicked;
            _gamepadSellButton.OnClickedPurchase += HandleSellClicked;
            // Relies on CreatePool having run above, because that is where the shared integrated
            // tooltip is built.
            _inventoryHUD.ArtifactIntegratedTooltip = _integratedTooltip;
            _inventoryHUD.OnSelected += HandleHUDSelectionChanged;
            _gamepadBuyButton.GetComponent<UIButton>().SetInputIcon(InputActions.Gamepad.UIExtraButton1);
            _gamepadSellButton.GetComponent<UIButton>().SetInputIcon(InputActions.Gamepad.UIExtraButton1);
            base.Start();
        }

        protected override void OnDestroy()
        {
            _wielderInteractHeader.OnCloseButtonClicked -= HandleCloseClicked;
            _categoryTabGroup.OnToggleValueUpdated -= HandleSwitchedCategory;
            _buyButton.OnClickedPurchase -= HandleBuyClicked;
            _sellButton.OnClickedPurchase -= HandleSellClicked;
            _gamepadBuyButton.OnClickedPurchase -= HandleBuyClicked;
            _gamepadSellButton.OnClickedPurchase -= HandleSellClicked;
            _adventureFacade.Commands.OnArtifactChanged -= HandleArtifactChanged;
            _adventureFacade.Commands.OnArtifactMarketUpdated -= HandleArtifactMarketUpdated;
            _inventoryHUD.OnLeftClicked -= HandleInventoryArtifactClicked;
            _inventoryHUD.OnSelected -= HandleHUDSelectionChanged;
            // Also unregistered here, so the handler is dropped even if the window is destroyed
            // without Close.
            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);
            base.OnDestroy();
        }

        /// <summary>
        /// Gamepad only. Focus on an inventory artifact shows it in the sell panel. Losing focus
        /// clears the selection only when the artifact losing focus is the current sell artifact,
        /// so a deselect event for some other artifact leaves the panels alone.
        /// </summary>
        private void HandleHUDSelectionChanged(InventoryArtifactMovable inventoryArtifactMovable, bool selected)
        {
            if (_inputManager.CurrentInputMode != InputMode.GamePad)
            {
                return;
            }

            if (selected)
            {
                SetArtifact(inventoryArtifactMovable.State, false);
            }
            else if (inventoryArtifactMovable.State == _selectedSellArtifact)
            {
                ClearSelection();
            }
        }

        private void HandleInventoryArtifactClicked(InventoryArtifactMovable artifactMovable)
        {
            // Mouse clicks only. Gamepad selection comes through HandleHUDSelectionChanged
            // instead.
            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                return;
            }

            // Cleared first, so the shop highlight shown next is the only one in the HUD.
            ClearSelection();
            artifactMovable.ShowShopSelection(true);
            SetArtifact(artifactMovable.State, isBuy: false);
        }

        /// <summary>
        /// Any artifact change clears the mouse-mode selection. In gamepad mode the selection is
        /// left for the focus handlers and the market rebuild to reset.
        /// </summary>
        private void HandleArtifactChanged(int arg1, bool arg2)
        {
            if (_inputManager.CurrentInputMode != InputMode.GamePad)
            {
                ClearSelection();
            }
        }

        private void HandleArtifactMarketUpdated(ArtifactMarketUpdatedPayoad payload)
        {
            // Ignores updates for other markets and updates that arrive while the window is
            // hidden. Otherwise it rebuilds the open tab with the same index, which also consumes
            // _selectEntryOnSwitchCategory.
            if (gameObject.activeInHierarchy && _entityId == payload.MapEntityId)
            {
                HandleSwitchedCategory(_currentCategoryIndex);
            }
        }

        /// <summary>
        /// The cost argument is not read; the facade checks affordability itself. BuyOrSellSelected
        /// passes null here.
        /// </summary>
        private void HandleBuyClicked(Cost cost)
        {
            var canBuy = _adventureFacade.Commands.CanBuyArtifactFromMarket(_interactingCommander.Id, _entityId, _selectedBuyArtifact.Id);
            if (_selectedBuyArtifact != null && canBuy.success)
            {
                // Determine what artifact to switch to after currently selected item is bought
                if (_inputManager.CurrentInputMode == InputMode.GamePad)
                {
                    // Starts as the bought artifact, so if no other listed entry exists the later
                    // rebuild falls back to the first grid entry. In pool order, each other
                    // non-empty entry overwrites the target until both the bought entry and
                    // another one have been seen. Example: with A, B (bought), C, A is taken and
                    // the loop stops at B, so the target is A. With B (bought), C, D the loop
                    // stops at C, so the target is C.
                    _selectEntryOnSwitchCategory = _selectedBuyArtifact;
                    var foundOtherEntry = false;
                    var foundSelectedEntry = false;
                    foreach (var entry in _artifactPool.GetActive())
                    {
                        if (entry.ArtifactState == _selectedBuyArtifact)
                        {
                            foundSelectedEntry = true;
                        }
                        else if (entry.ArtifactState != null)
                        {
                            _selectEntryOnSwitchCategory = entry.ArtifactState;
                            foundOtherEntry = true;
                        }

                        if (foundSelectedEntry && foundOtherEntry)
                        {
                            break;
                        }
                    }
                }

                _adventureFacade.Commands.BuyArtifactFromMarket(_interactingCommander.Id, _entityId, _selectedBuyArtifact.Id);
                _soundManager.PostEvent("Adventure_ArtifactMarket_Buy");

                // Gamepad keeps the selection after a buy, so the rebuild started by the market
                // update can move focus to the target chosen above.
                if (_inputManager.CurrentInputMode != InputMode.GamePad)
                {
                    ClearSelection();
                }
            }
        }

        private void HandleSellClicked(Cost cost)
        {
            if (_selectedSellArtifact == null)
            {
                Debug.LogWarning("No selected artifact to sell");
                return;
            }

            // Asks the HUD to refocus the same slot and position after it refreshes, so gamepad
            // focus stays where the sold artifact was.
            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                _inventoryHUD.SelectOnRefresh(_selectedSellArtifact.EquippedInSlot, _selectedSellArtifact.PositionIndex);
            }

            // The HUD carries out the sale. The cost argument is ignored here as well.
            _inventoryHUD.SellArtifact(_selectedSellArtifact);
            ClearSelection();
        }

        public Async Show(int entityId, int interactorId)
        {
            if (_async != null && !_async.IsCompleted)
            {
                Debug.LogWarning("Artifact market was opened twice. Pls fix this");
            }

            _async = new Async();

            // Show can run before Start, so the pool is created on whichever call comes first.
            if (_artifactPool == null)
            {
                CreatePool();
            }

            InputManagerStaticAccessUnsafe.TryRegisterControlChangeHandler(this);

            var entity = _adventureFacade.MapEntities.Get(entityId);
            _headerText.Text = _localizationHandler.GetText(entity.NameKey);
            _descriptionText.Text = _localizationHandler.GetText(entity.NameKey);
            var blueprint = _adventureFacade.MapEntities.GetBlueprint(entity.BlueprintId);
            _descriptionText.Text = _localizationHandler.GetText(blueprint.DescriptionKey);
            _artifactMarketComponent = entity.GetComponent<IArtifactMarketComponent>();

            // The HUD is bound to this commander and market before any grid is built, so that sell
            // and shop-selection calls refer to this market.
            _inventoryHUD.SetOwnerAndArtifactMarket(interactorId, entityId);

            // The commander and entity id must be set before HandleSwitchedCategory, because the
            // entries and the player-listings tab read the commander.
            _interactingCommander = _adventureFacade.Commanders.Get(interactorId);
            _entityId = entityId;
            _wielderInteractHeader.Setup(_interactingCommander, entity);
            _soundManager.PostEvent("Adventure_ArtifactMarket_Open");
            AnimateEntry(true);

            _categoryTabGroup.SetActiveToggle(0);
            // Sets the toggle and also rebuilds the grid directly. ClearSelection then resets the
            // panels to the empty state for both input modes.
            HandleSwitchedCategory(0);
            ClearSelection();

            _selectionContainer.SetActive(_inputManager.CurrentInputMode != InputMode.GamePad);
            _gamepadSelectionContainer.SetActive(_inputManager.CurrentInputMode == InputMode.GamePad);

            // The HUD list comes from a collection pool and goes back to it when the using block
            // ends, so Open receives it only for the duration of the call.
            using (CollectionPool<List<InventoryHUD>, InventoryHUD>.Get(out var huds))
            {
                huds.Add(_inventoryHUD);
                // Gamepad drag-and-drop is opened with equip moved to UIExtraButton2 and with no
                // drop or destroy binding. UIExtraButton1 is the key registered below for
                // hold-to-buy and hold-to-sell.
                var bindings = GamepadInventoryDragAndDrop.DefaultInputs;
                bindings.equip = InputActions.Gamepad.UIExtraButton2;
                bindings.drop = null;
                bindings.destroy = null;
                _gamepadInventoryDragAndDrop.Open(huds, InputLevel.ModalWindow, bindings);
                _inputManager.AddInputCallback(InputLevel.ModalWindow, new ClickAxisCallback(InputActions.UI.SwitchTab, HandleGamepadSwitchTab));
            }

            _inputManager.AddInputCallback(InputLevel.ModalWindow, InputActions.UI.Confirm, HandleConfirmHotkey);


            // Gamepad focus starts on the first selectable of the belt inventory slot when the
            // layer is pushed.
            _selectionLayer.DefaultSelectable = _inventoryHUD.GetSlot(InventorySlot.Belt).GetFirstSelectable();
            _selectionLayerStack.Push(_selectionLayer);

            return _async;
        }

        private void HandleConfirmHotkey()
        {
            // Confirm only buys or sells in mouse mode. Gamepad uses the hold buttons registered
            // in SetArtifactGamepad.
            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                return;
            }

            BuyOrSellSelected();
        }

        private void BuyOrSellSelected()
        {
            // Buy takes priority if both fields are set. Null is passed as the cost because
            // neither handler reads it.
            if (_selectedBuyArtifact != null)
            {
                HandleBuyClicked(null);
                return;
            }

            if (_selectedSellArtifact != null)
            {
                HandleSellClicked(null);
            }
        }

        private void HandleCloseClicked()
        {
            Close();
        }

        private void HandleGamepadSwitchTab(int direction)
        {
            _categoryTabGroup.SetToggleByDirection(direction);
        }

        public override void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            // The pool can still be null if Close runs before Start or Show, so entry cleanup is
            // skipped in that case.
            if (_artifactPool != null)
            {
                // Hover listeners are added per rebuild and are not removed by the pool's recycle
                // callback, so they are detached before recycling.
                RemoveEntryListeners();
                _artifactPool.RecycleAll();
                _artifactToEntry.Clear();
            }

            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);
            _gamepadInventoryDragAndDrop.Close();
            _gamepadSellButtonHold.UnregisterInput();
            _gamepadBuyButtonHold.UnregisterInput();
            _inputManager.Unregister(this);
            _inventoryHUD.Dispose();
            // Set to -1 so no real tab index is kept while the window is closed.
            _currentCategoryIndex = -1;
            _selectedBuyArtifact = null;
            _selectedSellArtifact = null;
            if (playCloseSound)
            {
                _soundManager.PostEvent("Adventure_ArtifactMarket_Close");
            }

            _selectionLayerStack.TryPop(_selectionLayer);

            // Completed after all the cleanup above, which means anything waiting on Show finds
            // the window already reset.
            if (_async != null)
            {
                _async.Complete();
                _async = null;
            }

            base.Close(triggerCloseAction, playCloseSound);
        }

        private void RemoveEntryListeners()
        {
            foreach (var entry in _artifactPool.GetActive())
            {
                entry.OnHoverEnter -= HandleEntryHoverEnter;
                entry.OnHoverExit -= HandleEntryHoverExit;
            }
        }

        /// <summary>
        /// Resets both the mouse and the gamepad panels whatever the input mode is. It also
        /// unregisters the hold inputs, so a buy or sell hold cannot fire for an artifact that is
        /// no longer selected.
        /// </summary>
        private void ClearSelection()
        {
            foreach (var entry in _artifactPool.GetActive())
            {
                entry.SetSelected(false);
            }

            _inventoryHUD.ClearShopSelections();
            _selectedBuyArtifact = null;
            _selectedSellArtifact = null;
            _buyContainer.SetActive(false);
            _sellContainer.SetActive(false);
            _noSelectionContainer.SetActive(true);
            _selectedEmptyEntry = false;
            _gamepadNoSelectionContainer.SetActive(true);
            _gamepadBuyContainer.SetActive(false);
            _gamepadSellContainer.SetActive(false);
            _gamepadItemIcon.gameObject.SetActive(false);
            _gamepadItemTitle.gameObject.SetActive(false);
            _gamepadTooltipTopFade.gameObject.SetActive(false);
            _gamepadTooltipBotFade.gameObject.SetActive(false);
            _gamepadBuyButtonHold.UnregisterInput();
            _gamepadSellButtonHold.UnregisterInput();
        }

        private void HandleEntryClicked(ArtifactMarketEntry clickedEntry)
        {
            ClearSelection();
            // In gamepad mode the highlight follows event-system focus, so the explicit per-entry
            // highlight is skipped.
            if (_inputManager.CurrentInputMode != InputMode.GamePad)
            {
                foreach (var entry in _artifactPool.GetActive())
                {
                    entry.SetSelected(entry == clickedEntry);
                }
            }

            SetArtifact(clickedEntry.ArtifactState, isBuy: true);
        }

        /// <summary>
        /// Runs on both select and deselect. An event on the entry holding the current buy artifact
        /// clears the selection first. A select on an entry with no artifact only sets the
        /// empty-entry flag that HandleSwitchedCategory reads.
        /// </summary>
        private void HandleEntrySelected(ArtifactMarketEntry entry, bool selected)
        {
            // Deselect
            if (_selectedBuyArtifact == entry.ArtifactState)
            {
                ClearSelection();
            }

            if (selected)
            {
                if (entry.ArtifactState != null)
                {
                    SetArtifact(entry.ArtifactState, isBuy: true);
                }
                else
                {
                    _selectedEmptyEntry = true;
                }
            }
        }

        private void SetArtifact(IArtifactState artifact, bool isBuy)
        {
            // The select sound plays in both modes before the gamepad dispatch.
            _soundManager.PostEvent("Adventure_ArtifactMarket_Select");
            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                SetArtifactGamepad(artifact, isBuy);
                return;
            }

            _buyContainer.SetActive(isBuy);
            _sellContainer.SetActive(!isBuy);
            _noSelectionContainer.SetActive(false);

            var resources = _adventureFacade.Teams.Get(_interactingCommander.TeamId).Resources;
            if (isBuy)
            {
                _selectedBuyArtifact = artifact;
                _buyItemIcon.Sprite = _artifactLookup.GetIcon(artifact.Type);
                _buyItemIcon.SetDetails(_artifactLookup.GetDetails(artifact.Type));
                // Any running fade is killed before the alpha is reset to 0, then the icon fades
                // back to 1 over 0.2 seconds, so quick reselection restarts the fade cleanly.
                _buyItemIcon.GetImage().DOKill();
                _buyItemIcon.GetImage().color = new Color(1f, 1f, 1f, 0f);
                _buyItemIcon.GetImage().DOFade(1f, 0.2f);
                _buyItemTitle.color = _artifactLookup.GetPowerLevelColor(artifact.Type);
                _buyItemTitle.WriteText(_localizationHandler.GetText(_artifactLookup.GetDetails(artifact.Type).NameKey), 100);
                // The buy cost is computed per artifact and commander, and the button is given the
                // team's resources. The sell value below depends only on the artifact type.
                var buyCost = _adventureFacade.Artifacts.GetArtifactMarketBuyCost(artifact, _interactingCommander);
                _buyButton.Setup(buyCost, resources, false, "");

                return;
            }

            _selectedSellArtifact = artifact;
            _sellItemIcon.Sprite = _artifactLookup.GetIcon(artifact.Type);
            _sellItemIcon.SetDetails(_artifactLookup.GetDetails(artifact.Type));
            _sellItemIcon.GetImage().DOKill();
            _sellItemIcon.GetImage().color = new Color(1f, 1f, 1f, 0f);
            _sellItemIcon.GetImage().DOFade(1f, 0.2f);
            _sellItemTitle.color = _artifactLookup.GetPowerLevelColor(artifact.Type);
            _sellItemTitle.WriteText(_localizationHandler.GetText(_artifactLookup.GetDetails(artifact.Type).NameKey), 100);
            var sellCost = _adventureFacade.Artifacts.GetArtifactMarketSellValue(artifact.Type);
            _sellButton.Setup(sellCost, false, "");
        }

        /// <summary>
        /// A null artifact shows the gamepad empty state and returns. Unlike ClearSelection, it
        /// leaves both selected fields and the hold inputs untouched.
        /// </summary>
        private void SetArtifactGamepad(IArtifactState artifact, bool isBuy)
        {
            if (artifact == null)
            {
                _gamepadNoSelectionContainer.SetActive(true);
                _gamepadBuyContainer.SetActive(false);
                _gamepadSellContainer.SetActive(false);
                _gamepadItemTitle.gameObject.SetActive(false);
                _gamepadTooltipTopFade.gameObject.SetActive(false);
                _gamepadTooltipBotFade.gameObject.SetActive(false);
                return;
            }

            _gamepadBuyContainer.SetActive(isBuy);
            _gamepadSellContainer.SetActive(!isBuy);
            _gamepadNoSelectionContainer.SetActive(false);
            // Both hold inputs are dropped before one may be registered again, so at most one hold
            // callback is live.
            _gamepadSellButtonHold.UnregisterInput();
            _gamepadBuyButtonHold.UnregisterInput();
            _gamepadItemIcon.gameObject.SetActive(true);
            _gamepadItemIcon.Sprite = _artifactLookup.GetIcon(artifact.Type);
            var color = _artifactLookup.GetPowerLevelColor(artifact.Type);
            _gamepadItemTitle.gameObject.SetActive(true);
            _gamepadItemTitle.color = color;
            _gamepadItemTitle.WriteText(_localizationHandler.GetText(_artifactLookup.GetDetails(artifact.Type).NameKey), 100);
            _gamepadTooltipTopFade.color = color;
            _gamepadTooltipTopFade.gameObject.SetActive(true);
            _gamepadTooltipBotFade.color = color;
            _gamepadTooltipBotFade.gameObject.SetActive(true);

            var team = _adventureFacade.Teams.Get(_interactingCommander.TeamId);
            var teamResourcesState = team.Resources;

            if (isBuy)
            {
                // The gamepad path keeps buy and sell mutually exclusive by nulling the other
                // field.
                _selectedBuyArtifact = artifact;
                _selectedSellArtifact = null;
                var cost = _adventureFacade.Artifacts.GetArtifactMarketBuyCost(artifact, _interactingCommander);
                _gamepadBuyButton.Setup(cost, teamResourcesState, false, "");
                // The hold input is registered only when the button is interactable after Setup,
                // so holding on a disabled purchase does nothing.
                if (_gamepadBuyButton.Interactable)
                {
                    _gamepadBuyButtonHold.RegisterInput(InputLevel.ModalWindow, InputActions.Gamepad.UIExtraButton1, BuyOrSellSelected);
                }

                return;
            }

            _selectedSellArtifact = artifact;
            _selectedBuyArtifact = null;
            var sellCost = _adventureFacade.Artifacts.GetArtifactMarketSellValue(artifact.Type);
            _gamepadSellButton.Setup(sellCost, false, "");
            if (_gamepadSellButton.Interactable)
            {
                _gamepadSellButtonHold.RegisterInput(InputLevel.ModalWindow, InputActions.Gamepad.UIExtraButton1, BuyOrSellSelected);
            }
        }

        /// <summary>
        /// Rebuilds the whole grid for a tab index: 0 lists everything, 8 lists the interacting
        /// team's own listings, and 1 to 7 filter by slot through IsMatchingSlot.
        /// </summary>
        private void HandleSwitchedCategory(int selectedIndex)
        {
            _currentCategoryIndex = selectedIndex;
            RemoveEntryListeners();
            _artifactPool.RecycleAll();
            _artifactToEntry.Clear();

            _scrollRect.StopMovement();
            _scrollRect.verticalNormalizedPosition = 1f;

            // Captured before any ClearSelection below resets them, so gamepad focus can return to
            // the same artifact after the rebuild.
            var previouslySelectedArtifact = _selectedBuyArtifact;
            var selectedEmptyEntry = _selectedEmptyEntry;

            using (CollectionPool<List<IArtifactState>, IArtifactState>.Get(out var validArtifacts))
            {
                if (selectedIndex == 0)
                {
                    // 0 Category -> Total
                    foreach (var id in _artifactMarketComponent.ArtifactsForSale)
                    {
                        validArtifacts.Add(_adventureFacade.Artifacts.Get(id));
                    }
                }
                else if (selectedIndex == 8)
                {
                    // 8 Category -> Player Listings
                    foreach (var id in _artifactMarketComponent.ArtifactsForSale)
                    {
                        var artifact = _adventureFacade.Artifacts.Get(id);
                        if (artifact.MarketSellerTeamId == _interactingCommander.TeamId)
                        {
                            validArtifacts.Add(artifact);
                        }
                    }
                }
                else
                {
                    foreach (var id in _artifactMarketComponent.ArtifactsForSale)
                    {
                        var artifact = _adventureFacade.Artifacts.Get(id);
                        var definition = _artifactLookup.GetDefinition(artifact.Type);
                        if (IsMatchingSlot(selectedIndex, definition))
                        {
                            validArtifacts.Add(artifact);
                        }
                    }
                }

                foreach (var artifact in validArtifacts)
                {
                    var entry = _artifactPool.Take();
                    entry.SetArtifact(artifact, _interactingCommander);
                    entry.OnHoverEnter += HandleEntryHoverEnter;
                    entry.OnHoverExit += HandleEntryHoverExit;
                    // Positions each entry by its artifact Id, so the order of real entries comes
                    // from the ids and not from the order of the pool.
                    entry.transform.SetSiblingIndex(artifact.Id);
                    _artifactToEntry.Add(artifact, entry);
                }

                // Fill in the rest with empty entries
                if (_artifactPool.CountActive < 24) // We can fit 24 entries
                {
                    // Example: 5 matching artifacts leave 24 - 5 = 19 empty entries, each appended
                    // after the existing children. With 24 or more artifacts none are added.
                    var toFillIn = 24 - _artifactPool.CountActive;
                    for (var i = 0; i < toFillIn; i++)
                    {
                        var newEmptyEntry = _artifactPool.Take();
                        newEmptyEntry.SetEmpty();
                        newEmptyEntry.transform.SetSiblingIndex(_gridContainer.transform.childCount);
                    }
                }

                if (_inputManager.CurrentInputMode == InputMode.GamePad)
                {
                    // Ensure first entry is selectable otherwise the unity event system doesn't select it
                    var firstEntry = _artifactPool.GetActive().First();
                    if (validArtifacts.Count == 0)
                    {
                        firstEntry.GetSelectable().interactable = true;
                    }

                    // Focus falls back in order: the artifact selected before the rebuild, then
                    // the first matching artifact, then an empty slot. Example: if the previous
                    // artifact was bought and is no longer listed, focus moves to
                    // validArtifacts[0]. If the tab has no artifacts, focus goes to the first
                    // slot.
                    if (previouslySelectedArtifact == null || !TrySelectMarketEntry(previouslySelectedArtifact))
                    {
                        if (validArtifacts.Count <= 0 || !TrySelectMarketEntry(validArtifacts[0]))
                        {
                            selectedEmptyEntry = true;
                        }
                    }

                    // Select empty entry
                    if (selectedEmptyEntry)
                    {
                        ClearSelection();
                        EventSystem.current.SetSelectedGameObject(firstEntry.gameObject);
                    }
                }
                else
                {
                    ClearSelection();
                }

                // This runs in both input modes, but only the gamepad buy path sets the field. It
                // overrides the focus chosen above.
                if (_selectEntryOnSwitchCategory != null)
                {
                    var found = false;
                    foreach (var entry in _artifactPool.GetActive())
                    {
                        if (entry.ArtifactState == _selectEntryOnSwitchCategory)
                        {
                            found = true;
                            EventSystem.current.SetSelectedGameObject(entry.GetSelectable().gameObject);
                            break;
                        }
                    }

                    _selectEntryOnSwitchCategory = null;
                    if (!found)
                    {
                        // If the thing we wanted to select was specifically set to be bought, then pick anything
                        var firstEntry = _artifactPool.GetActive().First();
                        var go = firstEntry.GetSelectable().gameObject;
                        EventSystem.current.SetSelectedGameObject(go);
                    }
                }
            }
        }

        private void HandleEntryHoverExit(ArtifactMarketEntry entry)
        {
            _inventoryHUD.HandleHoverExit(entry.ArtifactState);
        }

        private void HandleEntryHoverEnter(ArtifactMarketEntry entry)
        {
            _inventoryHUD.HandleHoverEnter(entry.ArtifactState);
        }

        /// <summary>
        /// Maps a tab to artifact slots. Besides an exact match, the Shield tab also lists Sword
        /// and Mace artifacts, and the Ring tab also lists the three armor kinds.
        /// </summary>
        private bool IsMatchingSlot(int selectedIndex, IArtifactDataDefinition definition)
        {
            var slot = GetSlotFromIndex(selectedIndex);
            if (slot == definition.Slot)
            {
                return true;
            }

            if (slot == ArtifactSlot.Shield)
            {
                return definition.Slot == ArtifactSlot.Sword || definition.Slot == ArtifactSlot.Mace;
            }

            if (slot == ArtifactSlot.Ring)
            {
                return definition.Slot == ArtifactSlot.ArmorProtective || definition.Slot == ArtifactSlot.ArmorAgile ||
                       definition.Slot == ArtifactSlot.ArmorShadows;
            }

            return false;
        }

        /// <summary>
        /// Indices 0 and 8 are handled in HandleSwitchedCategory before this is called. Any index
        /// outside 1 to 7 maps to RingFirst.
        /// </summary>
        private ArtifactSlot GetSlotFromIndex(int selectedIndex)
        {
            return selectedIndex switch
            {
                0 => ArtifactSlot.RingFirst, // Unused
                1 => ArtifactSlot.Relic,
                2 => ArtifactSlot.Shield,
                3 => ArtifactSlot.BodyArmor,
                4 => ArtifactSlot.Helm,
                5 => ArtifactSlot.Chest,
                6 => ArtifactSlot.Boot,
                7 => ArtifactSlot.Ring,
                _ => ArtifactSlot.RingFirst
            };
        }

        /// <summary>
        /// Only finds artifacts in the current tab's map, so an artifact in another tab returns
        /// false and focus is left unchanged.
        /// </summary>
        private bool TrySelectMarketEntry(IArtifactState artifact)
        {
            if (_artifactToEntry.TryGetValue(artifact, out var entry))
            {
                EventSystem.current.SetSelectedGameObject(entry.gameObject);
                return true;
            }

            return false;
        }

        private void CreatePool()
        {
            // A single tooltip is shared by every entry and, through Start, by the inventory HUD.
            _integratedTooltip = new IntegratedTooltip(_detailsDrawer, _gamepadTooltipContainer, _gamepadTooltipIconContainer);


            _artifactToEntry = new Dictionary<IArtifactState, ArtifactMarketEntry>();
            _artifactPool = new SimplePool<ArtifactMarketEntry>(() =>
            {
                // Created through the Zenject container so the entry's injected fields are filled,
                // then parented under the grid.
                var newEntry = _container.InstantiatePrefabForComponent<ArtifactMarketEntry>(_artifactEntryPrefab, _gridContainer.transform);
                newEntry.transform.localScale = Vector3.one;
                newEntry.Clear();
                return newEntry;
            }
            , 0, true, entry =>
            {
                // Click and select handlers are attached on every take and removed on recycle.
                // Hover handlers are handled separately in HandleSwitchedCategory, for real
                // artifacts only.
                entry.OnClicked += HandleEntryClicked;
                entry.OnSelected += HandleEntrySelected;
                entry.SelectionTransform.IntegrateTooltip = _integratedTooltip;
                entry.gameObject.SetActive(true);
            }, entry =>
            {
                entry.OnClicked -= HandleEntryClicked;
                entry.OnSelected -= HandleEntrySelected;
                entry.Clear();
                entry.gameObject.SetActive(false);
            }, entry =>
            {
                Destroy(entry.gameObject);
            });
        }

        /// <summary>
        /// Only swaps which selection panel is visible. The selected artifacts and registered hold
        /// inputs stay as they are until the next selection event.
        /// </summary>
        public void OnControlsChanged(IInputManager inputManager)
        {
            _selectionContainer.SetActive(_inputManager.CurrentInputMode != InputMode.GamePad);
            _gamepadSelectionContainer.SetActive(_inputManager.CurrentInputMode == InputMode.GamePad);
        }
    }
}
