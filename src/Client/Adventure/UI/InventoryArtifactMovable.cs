/*
 * Drives one artifact icon in an inventory grid: Init binds it to a shared InventoryHUD, and that
 * HUD carries out the equip, drop, sell, destroy, selection and drag-end actions. Button events
 * hooked in Awake send clicks and hovers either to the HUD or to the public callbacks. Hover
 * callbacks and right-clicks are ignored while the primary screen input is active. Dragging
 * reparents the icon into a drag zone and clamps it there until OnEndDrag hands control back to
 * the HUD. One tooltip details object is fetched at Init and adjusted by each GetDetails call, and
 * GetAllSecondaryDetails reads the hint that GetDetails last set.
 */
using System;
using Fennelia.Networking.Commands;
using Fennelia.Sound;
using SongsOfConquest.Client.Input;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class InventoryArtifactMovable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        ITooltipable,
        IUISelectableHolder,
        ISelectHandler,
        IDeselectHandler
    {
        [SerializeField] private Image _iconImage;
        [SerializeField] private Image _powerLevelImage;
        [SerializeField] private UIButton _button;
        [SerializeField] private GameObject _selectionMarker;

        [SerializeField] private RectTransformMover _highlightMover;

        public IArtifactState State { get; private set; }

        /// <summary>
        /// Together with PositionIndex, identifies this item to the HUD when selection changes in
        /// SetSelected.
        /// </summary>
        public InventorySlot InventorySlot;

        public int PositionIndex;
        
        public Action<InventoryArtifactMovable> OnLeftClick;
        
        public Action<InventoryArtifactMovable> OnHoverEnter;
        
        public Action<InventoryArtifactMovable> OnHoverExit;
        
        public Action<InventoryArtifactMovable, bool> OnSelected;
        
        public InventoryHUD InventoryHud { get; set; }

        private IInputManager _inputManager;
        private IArtifactFacade _artifactFacade;
        private ArtifactDetails _tooltipDetails;
        private RectTransform _dragZone;
        private ISoundManager _soundManager;
        private IArtifactLookup _artifactLookup;
        /// <summary>
        /// Owner whose equipped artifacts GetAllSecondaryDetails looks up for the comparison
        /// tooltips.
        /// </summary>
        private int _ownerId;

        public Selectable GetSelectable() => _button.GetSelectable();
        
        public IntegratedTooltip? IntegrateTooltip { get; set; }
        
        /// <summary>
        /// Must run before any input reaches the item, because the handlers dereference
        /// _inputManager and InventoryHud; SetSelected alone guards against a null input manager.
        /// </summary>
        public void Init(IArtifactState state, InventoryHUD inventoryHud, IArtifactLookup lookup, RectTransform dragZone, ISoundManager soundManager, ICommandProcessor commandProcessor, IInputManager inputManager, IArtifactFacade artifactFacade, int ownerId)
        {
            _inputManager = inputManager;
            _soundManager = soundManager;
            _artifactLookup = lookup;
            _artifactFacade = artifactFacade;
            State = state;
            InventoryHud = inventoryHud;
            _dragZone = dragZone;

            _iconImage.sprite = lookup.GetIcon(state.Type);
            _powerLevelImage.color = lookup.GetPowerLevelColor(state.Type);
            _tooltipDetails = lookup.GetDetails(State.Type, commandProcessor);
            // In a shop inventory the tooltip describes selling this artifact, so the purchase
            // flag is cleared and the cost becomes the market sell value.
            if (InventoryHud.IsArtifactShopInventory)
            {
                _tooltipDetails.ShownInArtifactMarket = true;
                _tooltipDetails.IsPurchase = false;
                _tooltipDetails.Cost = _artifactFacade.GetArtifactMarketSellValue(State.Type);
            }

            _tooltipDetails.Icon = null;

            _ownerId = ownerId;
            
            // Syncs the HUD with the EventSystem in case this object already holds focus when it
            // is initialised.
            RefreshSelected();
        }

        private void Awake()
        {
            // Each subscription here has a matching removal in OnDestroy.
            _button.OnRightClicked += HandleRightClick;
            _button.OnClicked += HandleLeftClick;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;
            
            _selectionMarker.SetActive(false);
        }

        private void OnDestroy()
        {
            _button.OnClicked -= HandleLeftClick;
            _button.OnRightClicked -= HandleRightClick;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;
        }

        private void HandleHoverExit(IUIButton obj)
        {
            if (!_inputManager.Screen.Primary.IsActive)
            {
                OnHoverExit.SafeInvoke(this);
            }
        }

        private void HandleHoverEnter(IUIButton obj)
        {
            if (!_inputManager.Screen.Primary.IsActive)
            {
                OnHoverEnter.SafeInvoke(this);
            }
        }

        /// <summary>
        /// Clears the HUD selection and the shop marker so a hidden item does not stay marked as
        /// selected.
        /// </summary>
        private void OnDisable()
        {
            SetSelected(false);
            ShowShopSelection(false);
        }

        private void HandleLeftClick()
        {
            // Ctrl plus left-click drops the artifact, and OnLeftClick still fires afterwards in
            // both cases.
            if (_inputManager.IsCtrlHeld())
            {
                InventoryHud.DropArtifact(this);
            }
            
            OnLeftClick?.Invoke(this);
        }

        private void HandleRightClick()
        {
            if (_inputManager.Screen.Primary.IsActive) return;
            
            // Ctrl plus right-click sells in a shop inventory and destroys elsewhere; a plain
            // right-click asks the HUD to equip.
            if (_inputManager.IsCtrlHeld())
            {
                if (InventoryHud.IsArtifactShopInventory)
                {
                    InventoryHud.SellArtifact(this);  
                }
                else
                {
                    InventoryHud.DestroyArtifact(this);   
                }

            }
            else
            {
                InventoryHud.EquipArtifact(this);    
            }
        }
        
        private void RefreshSelected()
        {
            // True only when an EventSystem exists and this exact GameObject is its current
            // selection.
            SetSelected(EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject);
        }

        public void SetSelected(bool selected)
        {
            // Before Init there is no input manager, so the call does nothing.
            if (_inputManager == null)
            {
                return;
            }

            // Only keyboard and mouse mode forwards selection to the HUD and hides the local
            // marker; in any other input mode this method changes nothing.
            if (_inputManager.CurrentInputMode == InputMode.KeyboardMouse && InventoryHud != null)
            {
                _selectionMarker.SetActive(false);
                InventoryHud.SetArtifactSelected(selected, InventorySlot, PositionIndex);
            }
        
            
        }

        public void ShowShopSelection(bool show)
        {
            _selectionMarker.SetActive(show);
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            // Focus events from other input modes are ignored, so neither the HUD nor OnSelected
            // hears about them.
            if (_inputManager.CurrentInputMode != InputMode.KeyboardMouse) return;
            
            SetSelected(true);
            OnSelected?.Invoke(this, true);
        }

        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
             if (_inputManager.CurrentInputMode != InputMode.KeyboardMouse) return;
            
            SetSelected(false);
            OnSelected?.Invoke(this, false);
        }

        public void Activate()
        {
            // Restores the power-level image that Deactivate and drag starts disable.
            _powerLevelImage.raycastTarget = true;
            _powerLevelImage.enabled = true;
            
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            // With State null, GetDetails would dereference null, so the item must be
            // re-initialised before its tooltip is shown again.
            State = null;
            
            _iconImage.sprite = null;
            _powerLevelImage.enabled = false;
            transform.SetParent(null);
            
            gameObject.SetActive(false);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only left-button drags pick the artifact up, although OnEndDrag runs for any button.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnHoverEnter.SafeInvoke(this);
                _powerLevelImage.enabled = false;
                _selectionMarker.SetActive(false);
                // Reparenting makes localPosition relative to the drag zone, which the clamp in
                // OnDrag relies on.
                transform.SetParent(_dragZone);
                _soundManager?.PostEvent("Adventure_InventoryPickupArtifact");
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Follows the pointer, then clamps; with a zone rect spanning x from -400 to 400,
                // a local x of 520 is pulled back to 400.
                transform.position = eventData.position;

                // Ensure we stay in the drag zone
                transform.localPosition = new Vector2(Mathf.Clamp(transform.localPosition.x, _dragZone.rect.xMin, _dragZone.rect.xMax), Mathf.Clamp(transform.localPosition.y, _dragZone.rect.yMin, _dragZone.rect.yMax));
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Does not restore the parent or the power-level image itself; that is left to
            // InventoryHud.ArtifactEndDrag.
            OnHoverExit.SafeInvoke(this);
            _powerLevelImage.raycastTarget = true;
            InventoryHud.ArtifactEndDrag();
        }

        /// <summary>
        /// Same visual pickup as OnBeginDrag, but without the hover callback or pointer tracking.
        /// </summary>
        public void BeginGamepadGrab()
        {
            _selectionMarker.SetActive(false);
            _powerLevelImage.enabled = false;
            transform.SetParent(_dragZone);
            _soundManager?.PostEvent("Adventure_InventoryPickupArtifact");

        }
        
        /// <summary>
        /// Picks the equip hint: unassigned artifacts get none, trade inventories get
        /// UsedDuringAdventure, artifacts with an action get CanUseDuringAdventure, and all others
        /// get CanEquip or CanUnequip.
        /// </summary>
        public IDetails GetDetails(Vector2 mousePosition)
        {
            if (!State.IsAssigned)
            {
                _tooltipDetails.EquipInteraction = ArtifactDetails.EquipInstruction.None;
            }
            else if (InventoryHud.IsTradeInventory)
            {
                _tooltipDetails.EquipInteraction =
                    ArtifactDetails.EquipInstruction.UsedDuringAdventure;
            }
            else
            {
                var def = _artifactLookup.GetDefinition(State.Type);

                // CanSell is updated only on this branch, so it keeps its earlier value for
                // unassigned or trade items.
                _tooltipDetails.CanSell = InventoryHud.IsArtifactShopInventory;

                if (def.Action != null)
                {
                    _tooltipDetails.EquipInteraction =
                        ArtifactDetails.EquipInstruction.CanUseDuringAdventure;
                }
                else
                {
                    _tooltipDetails.EquipInteraction = State.IsEquipped
                        ? ArtifactDetails.EquipInstruction.CanUnequip
                        : ArtifactDetails.EquipInstruction.CanEquip;

                    // In a shop using keyboard and mouse, the equip hint is hidden even though
                    // CanEquip or CanUnequip was just chosen.
                    if (InventoryHud.IsArtifactShopInventory &&
                        _inputManager.CurrentInputMode == InputMode.KeyboardMouse)
                    {
                        _tooltipDetails.EquipInteraction = ArtifactDetails.EquipInstruction.None;
                    }
                }
            }

            return _tooltipDetails;
        }

        public IDetails[] GetAllSecondaryDetails(Vector2 mousePosition)
        {
            // Comparison tooltips appear only when the latest GetDetails call produced CanEquip.
            if (_tooltipDetails.EquipInteraction != ArtifactDetails.EquipInstruction.CanEquip)
                return null;

            ArtifactSlot slot = _tooltipDetails.Slot;
            var currentlyEquipped = _artifactFacade.GetEquippedArtifactsFromSlot(slot, _ownerId);

            // An empty slot has nothing to compare against, so no secondary tooltips are returned.
            if (currentlyEquipped.Length < 1)
                return null;

            var details = new System.Collections.Generic.List<IDetails>();
        
            foreach (var equippedArtifact in currentlyEquipped)
            {
                // Each equipped artifact gets fresh details, fetched without a command processor
                // and marked as equipped and secondary.
                var equippedArtifactDetails = _artifactLookup.GetDetails(equippedArtifact.Type, null);
                equippedArtifactDetails.IsEquipped = true;
                equippedArtifactDetails.IsSecondary = true;

                // When two or more artifacts fill the slot, every entry is flagged so the tooltip
                // can show that several are equipped.
                if (currentlyEquipped.Length > 1)
                {
                    equippedArtifactDetails.HasMultipleEquipped = true;
                }
                
                details.Add(equippedArtifactDetails);
            }

            return details.ToArray();
        }

        /// <summary>
        /// Tooltip show and hide need no extra handling here.
        /// </summary>
        public void OnToolTipShown()
        {
        }

        public void OnToolTipHidden()
        {
        }

        public void TriggerHighlight()
        {
            // Plays the highlight movement on the configured mover.
            _highlightMover.Move();
        }
    }
}
