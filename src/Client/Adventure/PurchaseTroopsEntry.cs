/*
 * Shows one row of the troop purchase screen for a single unit type from a recruitment pool. The
 * player picks an amount with a slider, then buys troops or upgrades them in the pool through the
 * adventure facade commands. SetTroop stores the team, pool and per-unit gold and exotic costs,
 * and sets a default slider amount. RecalculateValues reads that state to redraw the tooltip,
 * texts, slider limits, purchase button and upgrade button. While enabled, the facade's pool,
 * resource and troop events rerun that redraw, and in gamepad mode the entry hooks its own
 * selectable and a selection proxy on the slider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using static SongsOfConquest.Common.Economy.Cost;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Adventure.UI;
using Fennelia.Sound;
using Zenject;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.Animation;

namespace SongsOfConquest.Client.Adventure
{
    public partial class PurchaseTroopsEntry : MonoBehaviour, IPurchaseTroopsEntry,  IUISelectableHolder
    {
        /// <summary>
        /// Shows the chosen amount, and _totalAmountText below shows "/" followed by the pool's
        /// available count.
        /// </summary>
        [SerializeField] private UITextMesh _amountText;
        [SerializeField] private UITextMesh _totalAmountText;
        /// <summary>
        /// Turned on by RecalculateValues when the parent's inventory has no room for the current
        /// selection.
        /// </summary>
        [SerializeField] private UIImage _noSlotsContainer;
        [SerializeField] private RectTransform _upgradeDecoration;
        /// <summary>
        /// Visible only when the pool is not producing this unit and holds none of it.
        /// </summary>
        [SerializeField] private GameObject _noProducedTroopsBackground;
        /// <summary>
        /// Shown only when the pool has zero of this unit; _noTroopsText then says whether the pool
        /// is empty or the unit is not produced.
        /// </summary>
        [SerializeField] private UITransform _noTroopsContainer;
        [SerializeField] private UITextMesh _noTroopsText;
        /// <summary>
        /// Active only when a nonzero affordable upgrade count exists and the facade reports that
        /// the upgrade is allowed.
        /// </summary>
        [SerializeField] private UIButton _upgradeButton;

        [Header("Portrait")]
        [SerializeField] private UITransform _tooltipTransform;
        /// <summary>
        /// In gamepad mode OnEnable points this proxy at _tooltipTransform, which carries the
        /// PurchaseTroopsEntryDetails.
        /// </summary>
        [SerializeField] private UITooltipProxy _tooltipProxy;
        [SerializeField] private TroopPortraitBehavior _portraitBehavior;
        [SerializeField] private UIImage _frameImage;
        /// <summary>
        /// The frame sprite is swapped between these two depending on whether any troops are
        /// available.
        /// </summary>
        [SerializeField] private Sprite _emptyPoolFrame;
        [SerializeField] private Sprite _availableTroopsFrame;
        /// <summary>
        /// Applied to the gold and exotic icons while the slider amount is zero, and cleared again
        /// once it is above zero.
        /// </summary>
        [SerializeField] private Material _greyscaleMaterial;
        /// <summary>
        /// Toggled by RefreshSelectionVisuals in gamepad mode; SetTroop hides it in mouse mode.
        /// </summary>
        [SerializeField] private GameObject _selectionFrame;

        [Header("Slider")]
        [SerializeField] private UIImage _fillSprite;
        [SerializeField] private UISlider _slider;

        [Header("Purchase button")]
        [SerializeField] private GameObject _purchaseButtonSelection;
        [SerializeField] private UIButton _purchaseButton;
        [SerializeField] private UIImage _purchaseButtonGoldIcon;
        [SerializeField] private UITextMesh _purchaseButtonGoldAmount;
        /// <summary>
        /// The exotic icon, its shadow and its amount are hidden whenever the exotic cost per unit
        /// is zero.
        /// </summary>
        [SerializeField] private UIImage _purchaseButtonExoticIcon;
        [SerializeField] private UIImage _purchaseButtonExoticShadow;
        [SerializeField] private UITextMesh _purchaseButtonExoticAmount;

        [Header("Essence Controller")]
        [SerializeField] private TroopViewEssenceController _essenceController;
        /// <summary>
        /// Its alpha is dimmed to 0.2 when nothing is produced or available, and set to 0.8
        /// otherwise.
        /// </summary>
        [SerializeField] private CanvasGroup _essenceContainer;


        [Header("Gamepad")]
        [SerializeField] private StaticTooltipLocation _staticTooltipLocation;
        
        /// <summary>
        /// Filled by Zenject injection; OnEnable and SetTroop rely on these being set before they
        /// run.
        /// </summary>
        [Zenject.Inject] private IFactionLookup _factionLookup;
        [Zenject.Inject] private IClientAdventureFacade _adventureFacade;
        [Zenject.Inject] private IMenuIconFactory _menuIconFactory;
        [Zenject.Inject] private ISoundManager _soundManager;
        [Zenject.Inject] private IBacteriaLookup _bacteriaLookup;
        [Zenject.Inject] private ILocalizationHandler _localizationHandler;
        [Zenject.Inject] private ITroopLookup _troopLookup;
        [Zenject.Inject] private IInputManager _inputManager;
        [Zenject.Inject] private IClientSettings _clientSettings;
        
        [Zenject.Inject] private ITeamColorManifest _teamColorManifest;
        
        /// <summary>
        /// Set by SetTroop; RecalculateValues and the cost helpers dereference it, so they need
        /// SetTroop to have run.
        /// </summary>
        private IRecruitmentPoolComponent _recruitmentPool;
        /// <summary>
        /// Identifies the unit. Its Size is overwritten with the slider amount on every
        /// RecalculateValues.
        /// </summary>
        private TroopReference _troopReference;
        private int _teamId;
        private ITeamState _teamState;
        /// <summary>
        /// Refreshed from the pool at the start of each RecalculateValues, and also read by the
        /// upgrade and slider helpers.
        /// </summary>
        private int _availableTroops;
        private IUnitDefinition _unitDefinition;
        private TroopParentType _parentType;
        private int _parentId;
        /// <summary>
        /// Whole-number amount taken from the slider, which itself holds a float.
        /// </summary>
        private int _sliderValue;
        /// <summary>
        /// A one-element array built in RecalculateValues and passed unchanged to the inventory
        /// room check and the buy command.
        /// </summary>
        private TroopReference[] _currentTroops;
        /// <summary>
        /// Per-unit costs, taken from the total cost of one troop in SetTroop.
        /// </summary>
        private CostEntry _goldCost;
        /// <summary>
        /// A zero Amount means the unit has no exotic cost; ClearExotic sets that state.
        /// </summary>
        private CostEntry _exoticCost;
        /// <summary>
        /// Fetched lazily in SetTroop and used to apply the team color after the portrait loads.
        /// </summary>
        private IUITransform _container;
        /// <summary>
        /// Fetched lazily on the first SetSelectableEnabled call and returned by GetSelectable.
        /// </summary>
        private UISelectable _selectable;

        /// <summary>
        /// Raised with this entry and the new selected state whenever the entry's own selectable is
        /// selected.
        /// </summary>
        public event IPurchaseTroopsEntry.SelectionCallback OnSelected;


        #region MonoBehaviour
        
        /// <summary>
        /// Remembers whether the selectable handlers are hooked, so SetSelectableEnabled never adds
        /// or removes them twice.
        /// </summary>
        private bool _selectableEnabled;
        private Selectable _purchaseButtonSelectable;
        /// <summary>
        /// Set by the slider proxy's select and deselect handlers; it decides whether the purchase
        /// button highlight shows.
        /// </summary>
        private bool _sliderIsSelected;

        /// <summary>
        /// Subscribes to UI and facade events for as long as the entry is enabled. In gamepad mode
        /// it also routes the tooltip, forces whole-number slider steps and hooks the selection
        /// handlers.
        /// </summary>
        private void OnEnable()
        {
            // Cached so that RecalculateValues can skip the gamepad highlight when the button has
            // no selectable.
            _purchaseButtonSelectable = _purchaseButton.GetSelectable();
            
            _slider.OnSliderValueChanged += HandleSliderChanged;
            _purchaseButton.OnClicked += HandlePurchaseClicked;
            _upgradeButton.OnClicked += HandleUpgradeClicked;
            // Pool, resource and troop changes can all alter availability or affordability, so
            // each one leads to a redraw.
            _adventureFacade.Commands.OnRecruitmentPoolUpdated += HandleRecruitmentPoolUpdated;
            _adventureFacade.Commands.OnResourceUpdated += HandleResourceUpdated;
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;

            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _tooltipProxy.tooltip = _tooltipTransform;
                // With whole numbers, a gamepad stick moves the slider one troop at a time.
                _slider.UseWholeNumbers = true;
                SetSelectableEnabled(true);
                RefreshSelectionVisuals();
            }
        }

        /// <summary>
        /// Removes every subscription added in OnEnable. In gamepad mode it also hides the
        /// selection frame and unhooks the selection handlers.
        /// </summary>
        private void OnDisable()
        {
            _slider.OnSliderValueChanged -= HandleSliderChanged;
            _purchaseButton.OnClicked -= HandlePurchaseClicked;
            _upgradeButton.OnClicked -= HandleUpgradeClicked;
            _adventureFacade.Commands.OnRecruitmentPoolUpdated -= HandleRecruitmentPoolUpdated;
            _adventureFacade.Commands.OnResourceUpdated -= HandleResourceUpdated;
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;

            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                RefreshSelectionVisuals(false);
                SetSelectableEnabled(false);
            }
        }

        /// <summary>
        /// Upgrades the largest affordable count found by GetMaxUpgradableTroops, not the amount
        /// set on the slider.
        /// </summary>
        private void HandleUpgradeClicked()
        {
            var upgradeAmount = GetMaxUpgradableTroops();
            // Copies the unit reference with its size set to the upgrade count.
            var upgradeReference = new TroopReference(_troopReference, upgradeAmount);
            
            _adventureFacade.Commands.UpgradeTroopsInPool(upgradeReference, _teamId, _recruitmentPool.MapEntity.Id);
            _soundManager.PostEvent("Common_PurchaseTroopsMenu_UpgradeTroopClicked");
        }

        /// <summary>
        /// Rounds the slider's float before storing it. For example, 3.4 rounds to 3, and if the
        /// stored amount is already 3 nothing is recalculated.
        /// </summary>
        private void HandleSliderChanged(IUISlider slider)
        {
            var roundedValue = Mathf.RoundToInt(slider.SliderValue);
            if (roundedValue == _sliderValue)
                return;

            _sliderValue = roundedValue;

            // Passes true for showNoSlotsPopupIfFull, since this recalculation comes from the
            // player moving the slider.
            RecalculateValues(true);
        }

        /// <summary>
        /// The parent's stacks may have changed, so the default slider amount is recomputed before
        /// the redraw.
        /// </summary>
        private void HandleTroopsUpdated(OnTroopsUpdatedPayload payload)
        {
            UpdateSlider();
            RecalculateValues();
        }
        
        private void HandleResourceUpdated(ResourceUpdatedPayload payload)
        {
            RecalculateValues();
        }

        private void HandleRecruitmentPoolUpdated()
        {
            RecalculateValues();
        }
        
        /// <summary>
        /// Gold with amount zero stands for "no exotic cost"; display and affordability code check
        /// Amount &gt; 0.
        /// </summary>
        private void ClearExotic()
        {
            _exoticCost = new CostEntry(ResourceType.Gold, 0);
        }

        #endregion

        /// <summary>
        /// Binds the entry to one unit in one pool. The order matters: costs and availability must
        /// be set before UpdateSlider, and UpdateSlider must run before RecalculateValues, which
        /// reads _sliderValue.
        /// </summary>
        public void SetTroop(
            int teamId, int factionIndex, int unitIndex,
            TroopUpgradeType upgradeType, int parentId, TroopParentType parentType,
            IRecruitmentPoolComponent recruitmentPool, int teamColorIndex)
        {
            // Clears the exotic cost first, so a reused entry does not keep the previous unit's
            // exotic cost when the new unit has none.
            ClearExotic();

            _teamId = teamId;
            var playerTeamState = _adventureFacade.Teams.Get(_teamId);
            // Size 1, so the cost lookup below returns per-unit amounts.
            _troopReference = new TroopReference(factionIndex, unitIndex, 1, upgradeType);
            
            _parentId = parentId;
            _parentType = parentType;
            _recruitmentPool = recruitmentPool;

            // The upgrade decoration is shown for any upgrade type other than None.
            _upgradeDecoration.gameObject.SetActive(upgradeType != TroopUpgradeType.None);

            _unitDefinition = _factionLookup.GetUnit(_troopReference);
            _teamState = _adventureFacade.Teams.Get(_teamId);

            _container ??= GetComponent<IUITransform>();
            
            // The portrait loads asynchronously, and the team color is applied only when loading
            // completes.
            _portraitBehavior.LoadTroop(_troopLookup, _troopReference, TroopReplacementMaterialType.None).Wait(
                _ =>
                {
                    _container.SetTeamColorIndex(teamColorIndex);
                });
            
            _slider.SliderValue = 0;
            _slider.SliderMinValue = 0;
            var totalCost = _adventureFacade.Troops.GetTotalPurchaseCost(_troopReference, _recruitmentPool, playerTeamState, 1);
            
            // LINQ Single throws if the cost has no gold entry or more than one.
            _goldCost = totalCost.CostEntries.Single(x => x.Type == ResourceType.Gold);
            // Only the first nonzero non-gold entry becomes the exotic cost; any further resource
            // entries are not shown or checked here.
            if (totalCost.CostEntries.Any(x => x.Type != ResourceType.Gold && x.Amount != 0))
            {
                _exoticCost = totalCost.CostEntries.First(x => x.Type != ResourceType.Gold && x.Amount != 0);
            }
            
            _availableTroops = _recruitmentPool.GetAvailableTroops(_troopReference);
            
            // Both the maximum value and the maximum limit are capped at the pool's current count.
            _slider.SliderMaxValue = _availableTroops;
            _slider.SliderMaxLimit = _availableTroops;

            UpdateSlider();
            
            // Shows the unit's essences, plus any that the team's global research adds.
            AddEssence(_troopReference);

            RecalculateValues();

            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                SetSelectableEnabled(true);
                RefreshSelectionVisuals();
            }
            else //Mouse
            {
                // In mouse mode the frame is hidden if the field is assigned; the gamepad path
                // calls RefreshSelectionVisuals instead.
                if (_selectionFrame != null)
                {
                    _selectionFrame.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Shows the upgrade button only when some count is affordable and the facade allows it. It
        /// then fills the button's tooltip with the cost, the source and target names, the team
        /// color and the count.
        /// </summary>
        private void SetupUpgradeButton()
        {
            var amount = GetMaxUpgradableTroops();
            var troop = new TroopReference(_troopReference, amount);

            // Because of short-circuiting, the facade check runs only when at least one troop is
            // affordable to upgrade.
            var showUpgradeButton = troop.Size > 0 && _adventureFacade.Commands.CanUpgradeTroopsInPool(troop, _teamId, _recruitmentPool.MapEntity.Id).success;

            _upgradeButton.Active = showUpgradeButton;

            if (!showUpgradeButton)
                return;
            
            // UpgradeType + 1 is the next tier; the cost is for the whole count in the pool.
            var targetTroopUpgradeCost = _factionLookup.GetBaseTroopUpgradeCostInPool(troop, troop.UpgradeType + 1);
            var sourceUnitDefinition = _factionLookup.GetUnit(troop);
            var sourceTroopName = _localizationHandler.GetPluralTextGeneric(sourceUnitDefinition.NameKey);
        
            // The next-tier reference is used only to look up the target unit's name.
            var newReference = new TroopReference(
                _troopReference.FactionIndex,
                _troopReference.UnitIndex,
                _troopReference.UpgradeType + 1);
            var targetUnitDefinition = _factionLookup.GetUnit(newReference);
            var targetTroopName = _localizationHandler.GetPluralTextGeneric(targetUnitDefinition.NameKey);
        
            var details = new UpgradeTroopInPoolDetails
            {
                Cost = new CostDetails
                {
                    Cost = targetTroopUpgradeCost
                },
                SourceTroopName = sourceTroopName,
                TargetTroopName = targetTroopName,
                TeamColor = _teamColorManifest.GetTeamColor(_teamId).Primary,
                Amount = amount
            };
        
            _upgradeButton.SetDetails(details);
        }

        /// <summary>
        /// Iterates through the available troops of the recruitment pool, returning the highest index troop that can be affordable
        /// </summary>
        /// <returns>The highest amount of troops that are affordable to upgrade</returns>
        private int GetMaxUpgradableTroops()
        {
            // Counts down from the pool size and returns the first affordable count. For example,
            // with 5 available and enough resources for 3, counts 5 and 4 fail and 3 is returned.
            for (var troopsAmount = _availableTroops; troopsAmount >= 0; troopsAmount--)
            {
                var targetTroopUpgradeCost = _factionLookup.GetBaseTroopUpgradeCostInPool(
                    new TroopReference(_troopReference, troopsAmount),
                    _troopReference.UpgradeType + 1);
                
                if (_teamState.Resources.CanAffordCost(targetTroopUpgradeCost))
                {
                    return troopsAmount;
                }
            }

            // Reached only when no count, including 0, is affordable; the result is 0 in either
            // case.
            return 0;
        }

        /// <summary>
        /// Picks the default slider amount. For example, same-unit stacks missing 4 and 2 troops
        /// give 6; with enough for 10 the amount is 6, and a pool of 5 then caps it at 5.
        /// </summary>
        private void UpdateSlider()
        {
            var roomForNew = GetAmountThatCanBeBoughtForEmptySlot();
            var missingTroopsInStack = GetTroopsToTopUp()
                .Sum(troop => troop.Stats.MaxTroopSize.GetValue() - troop.Stats.Size);

            // This is positive only when something is affordable and an existing stack has room,
            // so topping up stacks takes priority.
            var canAfford = Mathf.Min(GetAmountThatCanBeAfforded(), missingTroopsInStack);

            // Without a stack to top up, the amount falls back to what fits a new stack, which is
            // itself capped by cost, stack size and pool.
            var defaultValue = canAfford > 0 ? canAfford : roomForNew;
            defaultValue = Mathf.Min(defaultValue, _availableTroops);
            
            _sliderValue = defaultValue;
            _slider.SliderValue = _sliderValue;
        }

        /// <summary>
        /// Resets the essence display to the unit's own essences. It then adds amounts from
        /// research bacteria whose summon modifiers target this unit.
        /// </summary>
        private void AddEssence(TroopReference singleTroopRef)
        {
            _essenceController.Clear();
            _essenceController.AddAll(_factionLookup.GetEssencesForTroops(singleTroopRef));
            
            var ownedResearch = _adventureFacade.Research.GetGlobal(_teamId);
            // With no global research, only the unit's own essences are shown.
            if (ownedResearch == null)
                return;

            foreach (var research in ownedResearch)
            {
                var bacterias = research.Bacterias;
                // A research entry with a null bacteria list ends the whole scan, so research
                // entries after it add nothing.
                if (bacterias == null)
                    return;

                foreach (var bacteria in bacterias)
                {
                    var informationData = _bacteriaLookup.GetInformation(bacteria.BacteriaType);
                    foreach (var modifierData in informationData.ModifierData)
                    {
                        // Each summon modifier type adds to one essence; modifier types not listed
                        // here are ignored.
                        switch (modifierData.Type)
                        {
                            case BacteriaModifierType.PuritySummonModifier:
                                if (TroopOfType(modifierData.Filters, singleTroopRef.FactionIndex, singleTroopRef.UnitIndex))
                                {
                                    _essenceController.Add(EssenceType.Happiness, modifierData.AmountToAdd);
                                }
                                break;
                            case BacteriaModifierType.SpeedSummonModifier:
                                if (TroopOfType(modifierData.Filters, singleTroopRef.FactionIndex, singleTroopRef.UnitIndex))
                                {
                                    _essenceController.Add(EssenceType.Speed, modifierData.AmountToAdd);
                                }
                                break;
                            case BacteriaModifierType.BattleModifierSummonModifier:
                                if (TroopOfType(modifierData.Filters, singleTroopRef.FactionIndex, singleTroopRef.UnitIndex))
                                {
                                    _essenceController.Add(EssenceType.Power, modifierData.AmountToAdd);
                                }
                                break;
                            case BacteriaModifierType.GrowthSummonModifier:
                                if (TroopOfType(modifierData.Filters, singleTroopRef.FactionIndex, singleTroopRef.UnitIndex))
                                {
                                    _essenceController.Add(EssenceType.Growth, modifierData.AmountToAdd);
                                }
                                break;
                            case BacteriaModifierType.WealthSummonModifier:
                                if (TroopOfType(modifierData.Filters, singleTroopRef.FactionIndex, singleTroopRef.UnitIndex))
                                {
                                    _essenceController.Add(EssenceType.Wealth, modifierData.AmountToAdd);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any filter is a Troop filter for the same faction and unit index. The upgrade
        /// type is not compared, and an empty filter list gives false.
        /// </summary>
        private static bool TroopOfType(IEnumerable<BacteriaPropagationFilter> filters, int factionIndex, int troopIndex)
        {
            foreach (var filter in filters)
            {
                if (filter.FilterType == BacteriaPropagationFilterType.Troop
                    && filter.Troop.FactionIndex == factionIndex 
                    && filter.Troop.UnitIndex == troopIndex)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Buys the amount stored in _currentTroops, which is built on the last RecalculateValues,
        /// and only if the facade's check passes.
        /// </summary>
        private void HandlePurchaseClicked()
        {
            // Reads the slider's own float value rather than the rounded _sliderValue.
            if (_slider.SliderValue > 0)
            {
                if (_adventureFacade.Commands.CanBuyTroops(_parentId, _parentType, _currentTroops, _recruitmentPool))
                {
                    _soundManager.PostEvent("Adventure_PurchaseTroopsBuy");
                    _adventureFacade.Commands.BuyTroops(_parentId, _parentType, _currentTroops, _recruitmentPool);
                }
            }
        }

        /// <summary>
        /// Redraws everything from the pool, the team's resources and the slider amount, and
        /// updates _currentTroops for the next purchase.
        /// </summary>
        public void RecalculateValues(bool showNoSlotsPopupIfFull = false)
        {
            _availableTroops = _recruitmentPool.GetAvailableTroops(_troopReference);
            // True when the pool is producing this unit.
            var hasProducingRecruitmentPressed = _recruitmentPool.GetIsProducing(_troopReference);

            //UPDATE TOOLTIP
            var costDetails = new PurchaseTroopsEntryDetails
            {
                IsDwelling = _recruitmentPool.MapEntity.HasComponent<ITroopDwellingComponent>(),
                TroopDetails = _adventureFacade.Troops.GetDetails(_troopReference, _adventureFacade.GetMaxTroopSize(_troopReference, _parentType, _parentId)),
                IsCurrentlyProducing = hasProducingRecruitmentPressed,
                UnitProducingBuildings = !hasProducingRecruitmentPressed
                    ? _factionLookup.GetBuildingsThatProduceUnit(_troopReference)
                        .Select(x => new PurchaseTroopsEntryDetails.BuildingsThatProduceInfo
                        {
                            BuildingNameKey = _adventureFacade.MapEntities.GetBlueprint((ushort) x.BuildingType).NameKey,
                            RequiredLevel = x.RequiredLevel
                        }).ToList()
                    : null
            };
            // The list of buildings that produce the unit is built only when the unit is not being
            // produced, and is null otherwise.
            _tooltipTransform.SetDetails(costDetails);

            //UPDATE TEXTS
            if (_availableTroops == 0)
            {
                // With none available, an empty-pool message is shown if the unit is being
                // produced, and a not-produced message otherwise.
                _noTroopsText.Text = _localizationHandler.GetText(hasProducingRecruitmentPressed
                    ? "Adventure/PurchaseTroopsMenu/NothingInThePool"
                    : "Adventure/PurchaseTroopsMenu/NoTroopsProduced");
            }
            
            // From here on the flag means "show the amount controls": true when the unit is being
            // produced or the pool still holds some.
            if (_availableTroops > 0)
                hasProducingRecruitmentPressed = true;
            
            //UPDATE SLIDER
            _slider.SliderMaxValue = _availableTroops;
            _slider.SliderMaxLimit = _availableTroops;
            // An empty pool leaves the slider visible but locked when the unit is produced, and
            // hides it entirely when it is not.
            _slider.Interactable = _availableTroops > 0;
            
            _slider.gameObject.SetActive(hasProducingRecruitmentPressed);
            _fillSprite.Active = _slider.Interactable;

            //UPDATE VISIBILITY
            _noTroopsContainer.Active = _availableTroops == 0;
            // The purchase button and the no-troops container are never visible together, because
            // both depend on whether any troops are available.
            _purchaseButton.Active = _availableTroops > 0;

            _frameImage.Sprite = _availableTroops > 0 ? _availableTroopsFrame : _emptyPoolFrame;

            _noProducedTroopsBackground.SetActive(!hasProducingRecruitmentPressed);

            _essenceContainer.alpha = hasProducingRecruitmentPressed ? 0.8f : 0.2f;

            _amountText.gameObject.SetActive(hasProducingRecruitmentPressed);
            _totalAmountText.gameObject.SetActive(hasProducingRecruitmentPressed);

            // Writes the chosen amount into the reference, so the array below carries the count to
            // buy.
            _troopReference.Size = _sliderValue;
            _currentTroops = new[]
            {
                _troopReference
            };
            
            _amountText.Text = _sliderValue.ToString();
            // For example, with 12 in the pool this shows "/12".
            _totalAmountText.Text = "/" + _availableTroops;
            
            //PURCHASE BUTTON
            var hasExotic = _teamState.Resources.CanAffordResource(_exoticCost.Type, _exoticCost.Amount * _sliderValue);
            // Checks each resource against the per-unit cost times the amount. For example, 30
            // gold per unit for 4 units checks 120 gold.
            var hasGold = _teamState.Resources.CanAffordResource(_goldCost.Type, _goldCost.Amount * _sliderValue);
            var hasResources = hasExotic && hasGold;

            var goldColor = hasGold ? FontColor.Gold : FontColor.Red;
            var exoticColor = hasExotic ? FontColor.Cyan : FontColor.Red;
            // Asks whether the parent's inventory would have room after adding the current
            // selection.
            var hasRoom = _adventureFacade.Troops.GetShallowTroopInventory(_parentId, _parentType, _currentTroops).HasRoom;
            
            // Buying needs a nonzero amount, inventory room and enough of both resources.
            _purchaseButton.Interactable = _sliderValue > 0 && hasRoom && hasResources;
            
            _noSlotsContainer.Active = !hasRoom;
            
            _purchaseButtonGoldAmount.Text = (_goldCost.Amount * _sliderValue).ToString();
            // The text is grey at amount zero, red when the resource is short, and the resource
            // color otherwise.
            _purchaseButtonGoldAmount.FontColor = _sliderValue > 0 ? goldColor : FontColor.Grey0;
            _purchaseButtonGoldIcon.Material = _sliderValue > 0 ? null : _greyscaleMaterial;

            // The empty title and the explanatory text appear only when inventory slots are
            // lacking.
            if (!hasRoom)
                _purchaseButton.SetTooltip("", _localizationHandler.GetText("Adventure/PurchaseTroopsMenu/NotEnoughTroopSlots"));
            else
                _purchaseButton.SetTooltip("");

            // The exotic amount, icon and shadow stay hidden when there is no exotic cost.
            _purchaseButtonExoticAmount.Active = _exoticCost.Amount > 0;
            _purchaseButtonExoticAmount.Text = (_exoticCost.Amount * _sliderValue).ToString();
            _purchaseButtonExoticAmount.FontColor = _sliderValue > 0 ? exoticColor : FontColor.Grey0;

            _purchaseButtonExoticIcon.Active = _exoticCost.Amount > 0;
            _purchaseButtonExoticShadow.Active = _exoticCost.Amount > 0;

            _purchaseButtonExoticIcon.Sprite = _menuIconFactory.GetResourceIcon(_exoticCost.Type, true).Result;
            _purchaseButtonExoticIcon.Material = _sliderValue > 0 ? null : _greyscaleMaterial;

            // The highlight appears only while the slider is selected and a purchase is possible.
            if (_inputManager.CurrentInputMode == InputMode.Gamepad && _purchaseButtonSelectable != null)
            {
                _purchaseButtonSelection.SetActive(_sliderIsSelected && _purchaseButton.Interactable);
            }
            
            // Runs last because it reads _availableTroops, which is refreshed at the top of this
            // method.
            SetupUpgradeButton();
        }

        /// <summary>
        /// Floors each resource divided by its unit cost and takes the lower result. For example,
        /// 250 gold at 40 each gives 6, and 7 exotic at 2 each gives 3, so the result is 3.
        /// </summary>
        private int GetAmountThatCanBeAfforded()
        {
            var availableAmount = Mathf.FloorToInt(_teamState.Resources.GetResource(_goldCost.Type).Amount / (float) _goldCost.Amount);
            if (_exoticCost.Amount > 0)
            {
                availableAmount = Mathf.Min(Mathf.FloorToInt(_teamState.Resources.GetResource(_exoticCost.Type).Amount / (float) _exoticCost.Amount), availableAmount);
            }
            return availableAmount;
        }

        private IEnumerable<ITroopState> GetTroopsToTopUp()
        {
            // Returns the parent's stacks of this unit that are below their maximum size.
            return _adventureFacade.GetChildTroops(_parentId, _parentType).Where(x =>
                x.Reference == _troopReference && x.Stats.Size < x.Stats.MaxTroopSize.GetValue());
        }

        /// <summary>
        /// The amount a new stack can take is the smallest of what is affordable, the maximum stack
        /// size and what the pool holds.
        /// </summary>
        private int GetAmountThatCanBeBoughtForEmptySlot()
        {
            return Mathf.Min(new[] {
                GetAmountThatCanBeAfforded(),
                _adventureFacade.GetMaxTroopSize(_troopReference, _parentType, _parentId),
                _availableTroops
            });
        }

        #region IUISelectableHolder

        /// <summary>
        /// Returns null until SetSelectableEnabled has run once.
        /// </summary>
        public Selectable GetSelectable()
        {
            return _selectable;
        }
        
        // Hooks or unhooks the selection handlers of this entry and of the slider's selection proxy
        private void SetSelectableEnabled(bool selectableEnabled)
        {
            // Returns early when the state is unchanged, so handlers are never added or removed
            // twice.
            if (selectableEnabled == _selectableEnabled)
                return;

            _selectableEnabled = selectableEnabled;

            if (_selectable == null)
            {
                _selectable = GetComponent<UISelectable>();
            }
            
            // The proxy is added on demand the first time it is needed.
            var sliderSelectionProxy = _slider.GetComponent<UISelectionProxy>();
            if (sliderSelectionProxy == null)
            {
                sliderSelectionProxy = _slider.gameObject.AddComponent<UISelectionProxy>();
            }
            
            if (selectableEnabled)
            {
                _selectable.onSubmit += HandleSelectableSubmit;
                _selectable.onSelect += HandleSelectableSelected;
                sliderSelectionProxy.OnSubmit += HandleSliderSubmit;
                sliderSelectionProxy.OnCancel += HandleSliderCancel;
                sliderSelectionProxy.OnSelect += HandleSliderSelect;
                sliderSelectionProxy.OnDeselect += HandleSliderDeselect;
            }
            else
            {
                // Disabling also drops this holder's registration with the input manager.
                _inputManager.Unregister(this);
                
                _selectable.onSubmit -= HandleSelectableSubmit;
                _selectable.onSelect -= HandleSelectableSelected;
                sliderSelectionProxy.OnSubmit -= HandleSliderSubmit;
                sliderSelectionProxy.OnCancel -= HandleSliderCancel;
                sliderSelectionProxy.OnSelect -= HandleSliderSelect;
                sliderSelectionProxy.OnDeselect -= HandleSliderDeselect;
            }
        }

        /// <summary>
        /// Updates the frame, plays the hover sound when selected, and tells listeners.
        /// </summary>
        private void HandleSelectableSelected(bool selected)
        {
            RefreshSelectionVisuals(selected);
            OnSelected?.Invoke(this, selected);
        }

        #region Slider Input Handling

        /// <summary>
        /// Submitting on the slider buys the chosen amount and returns focus to the entry.
        /// </summary>
        private void HandleSliderSubmit(UISelectionProxy proxy, BaseEventData eventData)
        {
            HandlePurchaseClicked();
            this.FocusOn();
        }

        private void HandleSliderCancel(UISelectionProxy proxy, BaseEventData eventData)
        {
            this.FocusOn();
        }

        /// <summary>
        /// Recalculates so the purchase button highlight reflects the slider's new selected state.
        /// </summary>
        private void HandleSliderSelect(UISelectionProxy proxy, BaseEventData eventData)
        {
            _sliderIsSelected = true;

            RecalculateValues();
        }

        /// <summary>
        /// Hides the highlight directly, without a full recalculation.
        /// </summary>
        private void HandleSliderDeselect(UISelectionProxy proxy, BaseEventData eventData)
        {
            _sliderIsSelected = false;
            _purchaseButtonSelection.SetActive(false);
            
            _inputManager.Unregister(this);
        }

        #endregion

        /// <summary>
        /// Marks the entry selected when the event system's current object has this entry's
        /// Selectable. If nothing is selected, the visuals are left unchanged.
        /// </summary>
        private void RefreshSelectionVisuals()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                RefreshSelectionVisuals(EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() == GetSelectable());
            }
        }

        /// <summary>
        /// The frame follows the flag, and the hover sound plays only when the entry becomes
        /// selected.
        /// </summary>
        private void RefreshSelectionVisuals(bool selected)
        {
            if (selected)
            {
                _soundManager.PostEvent("Common_HoverButton");
            }

            _selectionFrame.SetActive(selected);
        }

        #endregion

        /// <summary>
        /// Exposes the reference, whose Size equals the last slider amount once RecalculateValues
        /// has run.
        /// </summary>
        TroopReference IPurchaseTroopsEntry.TroopReference => _troopReference;
        void IPurchaseTroopsEntry.RecalculateValues() => RecalculateValues();

        public StaticTooltipLocation StaticTooltipLocation => _staticTooltipLocation;
        /// <summary>
        /// Tooltip target, which holds the details set on each RecalculateValues.
        /// </summary>
        public UITransform IntegrateTooltipable => _tooltipTransform;
        Transform IPurchaseTroopsEntry.transform => transform;
    }
}
