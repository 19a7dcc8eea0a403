/*
 * Drives one row of a troop upgrade panel, where the player picks how many units of a stack to
 * move to the next upgrade level. SetTroop must run first: it caches the troop, recruitment pool,
 * team state and per-unit costs, limits the slider range and preselects the affordable amount.
 * Slider changes, resource updates and the two portrait buttons all lead to RecalculateValues,
 * which validates the chosen amount through the facade and restyles the counts, prices and
 * purchase button. Purchasing sends the slider amount as an upgrade command. In gamepad mode,
 * selection events from the entry's UISelectable and from a UISelectionProxy on the slider are
 * routed here, and OnSelected reports selection changes to listeners.
 */
namespace SongsOfConquest.Client.Adventure
{
	using System;
	using System.Linq;
	using Fennelia.Networking;
	using SongsOfConquest.Client.Adventure.UI;
	using SongsOfConquest.Client.Gamestate;
	using SongsOfConquest.Client.Gamestate.Facade;
	using SongsOfConquest.Client.InputManagement;
	using SongsOfConquest.Client.MapEntities;
	using SongsOfConquest.Client.Menu;
	using SongsOfConquest.Client.Settings;
	using SongsOfConquest.Client.UI;
	using SongsOfConquest.Common;
	using SongsOfConquest.Common.Economy;
	using static SongsOfConquest.Common.Economy.Cost;
	using SongsOfConquest.Common.Entities.Adventure;
	using SongsOfConquest.Common.Gamestate;
	using SongsOfConquest.Common.Gamestate.Facade;
	using SongsOfConquest.Common.Gamestate.MapEntity;
	using SongsOfConquest.Common.Gamestate.Unit;
	using SongsOfConquest.Common.Localization;
	using Fennelia.Sound;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using Zenject;
	using Component = UnityEngine.Component;

	public partial class UpgradeTroopsEntry : MonoBehaviour, IUISelectableHolder
	{
		/// <summary>
		/// Raised through OnSelected with this entry and whether it gained or lost gamepad
		/// selection.
		/// </summary>
		public delegate void SelectionCallback(UpgradeTroopsEntry entry, bool selected);

		[Header("Current Troop section")]
		[SerializeField] private UITextMesh _currentText;
		[SerializeField] private TroopPortraitBehavior _currentTroopPortrait;
		[SerializeField] private UITextMesh _currentTroopAmountText;
		[SerializeField] private UIButton _currentTroopButton;
		[SerializeField] private UIImage _currentTroopTooltip;
		[Header("Target Troop section")]
		[SerializeField] private UITextMesh _targetTroopText;
		[SerializeField] private TroopPortraitBehavior _targetTroopPortrait;
		[SerializeField] private UITextMesh _targetTroopAmountText;
		[SerializeField] private UIButton _targetTroopButton;
		[SerializeField] private UIImage _targetTroopTooltip;
		[Header("Price section")]
		[SerializeField] private UITextMesh _goldPriceText;
		[SerializeField] private UITextMesh _exoticPriceText;
		[SerializeField] private UIImage _exoticPriceIcon;
		[Header("Slider")]
		[SerializeField] private UISlider _slider;
		[Header("Purchase button")]
		[SerializeField] private UIButton _purchaseButton;
		[SerializeField] private UIImage _purchaseButtonGoldIcon;
		[SerializeField] private UIImage _purchaseButtonExoticIcon;
		[SerializeField] private UITextMesh _purchaseButtonGoldAmount;
		[SerializeField] private UITextMesh _purchaseButtonExoticAmount;
		[SerializeField] private UITransform _purchaseButtonMessageContainer;
		[SerializeField] private UITextMesh _purchaseButtonMessageText;
		[SerializeField] private Material _greyscaleMaterial;
		[SerializeField] private UIImage _purchaseButtonExoticShadow;
		[Header("Background")]
		[SerializeField] private GameObject _selectionFrame;
		[SerializeField] private TeamColorController _teamColorController;

		[Inject]
		private IClientAdventureFacade _adventureFacade;
		[Inject]
		private IFactionLookup _factionLookup;
		[Inject]
		private ITroopLookup _troopLookup;
		[Inject]
		private ILocalizationHandler _localizationHandler;
		[Inject]
		private IMenuIconFactory _menuIconFactory;
		[Inject] private ISoundManager _soundManager;
		[Inject] private IInputManager _inputManager;
		[Inject] private IClientSettings _clientSettings;

		private IRecruitmentPoolComponent _recruitmentPool;
		private IUnitDefinition _currentUnitDefinition;
		private ITroopState _currentTroop;
		/// <summary>
		/// Always one level above the troop's current upgrade type, set in SetTroop.
		/// </summary>
		private TroopUpgradeType _targetUpgradeLevel;
		/// <summary>
		/// Whole troop count chosen on the slider; it is the amount sent when purchasing.
		/// </summary>
		private int _sliderValue;
		/// <summary>
		/// Per-unit cost (one unit, times the pool multiplier) from SetTroop, used by
		/// GetAmountThatCanBeAfforded and the exotic shadow.
		/// </summary>
		private CostEntry _goldCost;
		/// <summary>
		/// Only assigned in SetTroop when the upgrade has a nonzero non-gold cost entry.
		/// </summary>
		private CostEntry _exoticCost;
		private int _teamColorIndex;
		private ITeamState _teamState;
		private UISelectable _selectable;
		/// <summary>
		/// Tracks whether selection handlers are subscribed, so SetSelectableEnabled never
		/// subscribes twice.
		/// </summary>
		private bool _selectableEnabled;
		private ITroopState _troopState;
		private Selectable _purchaseButtonSelectable;
		/// <summary>
		/// True while gamepad focus is on the slider; RecalculateValues uses it to highlight the
		/// purchase button.
		/// </summary>
		private bool _sliderIsSelected;

		public ITroopState TroopState => _troopState;

		public event SelectionCallback OnSelected;
        /// <summary>
        /// Subscriptions made here are removed only in OnDestroy, so they stay live while the
        /// object is disabled.
        /// </summary>
        private void Awake()
        {
	        _purchaseButton.OnClicked += HandlePurchaseClicked;
            _slider.OnSliderValueChanged += HandleSliderChanged;
            _currentTroopButton.OnClicked += HandleCurrentTroopClicked;
            _targetTroopButton.OnClicked += HandleTargetTroopClicked;
            _adventureFacade.Commands.OnResourceUpdated += HandleResourcesUpdated;

			_purchaseButtonSelectable = _purchaseButton.GetSelectable();

			if (_inputManager.CurrentInputMode == InputMode.Gamepad)
			{
				// Forces whole-number steps under gamepad so each stick step moves exactly one
				// troop.
				_slider.UseWholeNumbers = true;
			}
		}

		/// <summary>
		/// Re-hooks gamepad selection when the entry is shown again after OnDisable unhooked it.
		/// </summary>
		private void OnEnable()
		{
			if (_inputManager.CurrentInputMode == InputMode.Gamepad)
			{
				SetSelectableEnabled(true);
				RefreshSelectionVisuals();
			}
		}

		private void OnDisable()
		{
			// Unregistered in every input mode, not just gamepad.
			_inputManager.Unregister(this);
			if (_inputManager.CurrentInputMode == InputMode.Gamepad)
			{
				RefreshSelectionVisuals(false);
				SetSelectableEnabled(false);
			}
		}

		private void OnDestroy()
		{
			_purchaseButton.OnClicked -= HandlePurchaseClicked;
			_slider.OnSliderValueChanged -= HandleSliderChanged;
			_currentTroopButton.OnClicked -= HandleCurrentTroopClicked;
			_targetTroopButton.OnClicked -= HandleTargetTroopClicked;
			_adventureFacade.Commands.OnResourceUpdated -= HandleResourcesUpdated;
		}

        private void HandleResourcesUpdated(ResourceUpdatedPayload payload)
        {
	        // The resource subscription outlives disabling, so hidden entries skip the
	        // recalculation.
	        if(!gameObject.activeInHierarchy)
		        return;
	        RecalculateValues();
        }

		private void HandleTargetTroopClicked()
		{
			// Clicking the target portrait selects the largest allowed amount; clicking the
			// current portrait selects none.
			_slider.SliderValue = _slider.SliderMaxValue;
		}

		private void HandleCurrentTroopClicked()
		{
			_slider.SliderValue = 0;
		}

		private void HandlePurchaseClicked()
		{
			UpgradeTroops(_sliderValue);
		}

		private void HandleSliderChanged(IUISlider slider)
		{
			// Rounds the slider's float so fractional positions map to a troop count, e.g. 3.4
			// gives 3 and 3.6 gives 4; work is redone only when that count changes.
			var floatValue = Mathf.RoundToInt(slider.SliderValue);
			if (floatValue != _sliderValue)
			{
				_sliderValue = floatValue;
				RecalculateValues();
			}
		}

		/// <summary>
		/// Raw float passthrough to the slider, without the rounding HandleSliderChanged applies.
		/// </summary>
		public float SliderValue
		{
			get => _slider.SliderValue;
			set => _slider.SliderValue = value;
		}

		/// <summary>
		/// Order matters here: pool, team state and the per-unit costs must all be set before
		/// GetAmountThatCanBeAfforded and RecalculateValues run at the end.
		/// </summary>
		public void SetTroop(ITroopState troop, IRecruitmentPoolComponent recruitmentPool)
		{
			_troopState = troop;
			_recruitmentPool = recruitmentPool;
			_currentTroop = troop;
			_targetUpgradeLevel = _currentTroop.Reference.UpgradeType + 1;
			var currentTroopReference = new TroopReference(_currentTroop.Reference.FactionIndex, _currentTroop.Reference.UnitIndex, _currentTroop.Reference.UpgradeType);
			_currentUnitDefinition = _factionLookup.GetUnit(currentTroopReference);
			_teamState = _adventureFacade.Teams.Get(_currentTroop.TeamId);
			// Limit for a stack at the target level within the parent; the slider maximum is the
			// smaller of this and the stack size, e.g. a stack of 12 with a limit of 8 allows 8.
			var maxTroopSize = _adventureFacade.GetMaxTroopSize(new TroopReference(_currentTroop.Reference.FactionIndex, _currentTroop.Reference.UnitIndex, _currentTroop.Stats.Size, _targetUpgradeLevel), _currentTroop.ParentType, _currentTroop.ParentId);

			// The value is zeroed before the range is set, and the affordable amount is applied
			// further down.
			_slider.SliderValue = 0;
			_slider.SliderMinValue = 0;
			_slider.SliderMaxValue = Mathf.Min(maxTroopSize, _currentTroop.Stats.Size);

			_currentTroopPortrait.LoadTroop(_troopLookup, currentTroopReference);
			_teamColorIndex = _adventureFacade.Teams.Get(_currentTroop.TeamId).Color;
			_currentTroopAmountText.Text = _currentTroop.Stats.Size.ToString();
			_currentText.Text = _localizationHandler.GetText(_currentUnitDefinition.NameKey);

			var targetTroopReference = new TroopReference(_currentTroop.Reference.FactionIndex, _currentTroop.Reference.UnitIndex, _targetUpgradeLevel);
			var targetUnitDefinition = _factionLookup.GetUnit(targetTroopReference);
			_targetTroopText.Text = _localizationHandler.GetText(targetUnitDefinition.NameKey);
			_targetTroopPortrait.LoadTroop(_troopLookup, targetTroopReference);
			_targetTroopAmountText.Text = Mathf.Min(maxTroopSize, _currentTroop.Stats.Size).ToString();

			// Cost for a single unit, so the price labels show a per-unit price scaled by the
			// pool's multiplier.
			var baseCost = _factionLookup.GetBaseTroopUpgradeCost(_currentTroop.Reference, 1, _targetUpgradeLevel);
			baseCost.Multiply(recruitmentPool.UnitCostMultiplier);
			// Single throws unless the cost holds exactly one gold entry.
			_goldCost = baseCost.CostEntries.Single(x => x.Type == ResourceType.Gold);
			_goldPriceText.Text = _goldCost.Amount.ToString();

			// Only the first nonzero non-gold entry is shown as the exotic price.
			var hasExoticCost = baseCost.CostEntries.Any(x => x.Type != ResourceType.Gold  && x.Amount != 0);
			if (hasExoticCost)
			{
				_exoticCost = baseCost.CostEntries.First(x => x.Type != ResourceType.Gold && x.Amount != 0);
				_menuIconFactory.GetResourceIcon(_exoticCost.Type, true).Wait(sprite =>
				{
					_exoticPriceIcon.Sprite = sprite;
				});
				_exoticPriceText.Text = _exoticCost.Amount.ToString();
			}

			_exoticPriceIcon.Active = hasExoticCost;
			_exoticPriceText.Active = hasExoticCost;

			// The same exotic entry supplies the purchase button icon, fetched with the second
			// argument set to false rather than true.
			if (baseCost.CostEntries.Any(x => x.Type != ResourceType.Gold && x.Amount != 0))
			{
				var resourceType = baseCost.CostEntries.First(x => x.Type != ResourceType.Gold && x.Amount != 0);
				_menuIconFactory.GetResourceIcon(resourceType.Type, false).Wait(sprite =>
				{
					_purchaseButtonExoticIcon.Sprite = sprite;
				});
			}

			// The current tooltip uses the size limit at the current level, while the target
			// tooltip uses the target level's limit.
			_currentTroopTooltip.SetDetails(_adventureFacade.Troops.GetDetails(_currentTroop.Reference.FactionIndex, _currentTroop.Reference.UnitIndex, _currentTroop.Stats.Size, troop.Reference.UpgradeType,  _adventureFacade.GetMaxTroopSize(_currentTroop.Reference, _currentTroop.ParentType, _currentTroop.ParentId)));
			_targetTroopTooltip.SetDetails(_adventureFacade.Troops.GetDetails(_currentTroop.Reference.FactionIndex, _currentTroop.Reference.UnitIndex, _currentTroop.Stats.Size, _targetUpgradeLevel, maxTroopSize));

			// Preselects what the team can afford, capped by the same bounds as the slider
			// maximum.
			_sliderValue = GetAmountThatCanBeAfforded();
			_slider.SliderValue = _sliderValue;
			_teamColorController.Color = _teamColorIndex;
			RecalculateValues();
			if (_inputManager.CurrentInputMode == InputMode.Gamepad)
			{
				SetSelectableEnabled(true);
				RefreshSelectionVisuals();
			}
			else
			{
				// Outside gamepad mode the selection frame is hidden whenever a troop is set.
				if (_selectionFrame != null)
				{
					_selectionFrame.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Prices the whole chosen amount rather than one unit, then lets CanUpgradeTroops decide
		/// whether purchase is possible. For a stack of 10 with the slider at 4, the current count
		/// shows 6 and the target shows 4, both in default colour. At 10 the current count turns
		/// green and the current portrait uses the Health material; at 0 the target count turns
		/// green.
		/// </summary>
		private void RecalculateValues()
		{
			var baseCost = _factionLookup.GetBaseTroopUpgradeCost(_currentTroop.Reference, _sliderValue, _currentTroop.Reference.UpgradeType + 1);
			baseCost.Multiply(_recruitmentPool.UnitCostMultiplier);
			var canUpgradeResult = _adventureFacade.Commands.CanUpgradeTroops(_currentTroop.Id, _currentTroop.Reference.UpgradeType + 1, _recruitmentPool, _sliderValue);
			if (!canUpgradeResult.success)
			{
				LogCannotUpgradeWarning(canUpgradeResult);
			}

			var goldCost = baseCost.CostEntries.First(x => x.Type == ResourceType.Gold);

			// Only the NOT_ENOUGH_RESOURCES code clears this, whereas canAfford checks gold alone.
			var hasEnoughResources = canUpgradeResult.errorCode != ValidationResult.NOT_ENOUGH_RESOURCES;
			var canAfford = _teamState.Resources.CanAffordResource(goldCost.Type, goldCost.Amount);
			var hasExoticCost = baseCost.CostEntries.Any(x => x.Type != ResourceType.Gold && x.Amount > 0);

			_currentTroopPortrait.SetReplacementType(_sliderValue == _currentTroop.Stats.Size ? TroopReplacementMaterialType.Health : TroopReplacementMaterialType.Eyes);
			_targetTroopPortrait.SetReplacementType(_sliderValue != 0 ? TroopReplacementMaterialType.Eyes : TroopReplacementMaterialType.Health);
			_currentTroopAmountText.Text = (_currentTroop.Stats.Size - _sliderValue).ToString();
			_targetTroopAmountText.Text = _sliderValue.ToString();
			_currentTroopAmountText.FontColor = _sliderValue == _currentTroop.Stats.Size ? FontColor.GreenDark : FontColor.Default;
			_targetTroopAmountText.FontColor = _sliderValue == 0 ? FontColor.GreenDark : FontColor.Default;

			_purchaseButton.Interactable = canUpgradeResult.success;
			// With a troop slot error the cost icons and amounts are hidden and the slot message
			// container is shown instead.
			_purchaseButtonGoldIcon.Active = canUpgradeResult.errorCode != ValidationResult.NOT_ENOUGH_TROOP_SLOTS;
			_purchaseButtonGoldAmount.Active = canUpgradeResult.errorCode != ValidationResult.NOT_ENOUGH_TROOP_SLOTS;
			_purchaseButtonGoldIcon.Material = canUpgradeResult.success ? null : _greyscaleMaterial;
			_purchaseButtonGoldAmount.Text = goldCost.Amount.ToString();
			// Blue dark when gold itself is short, red when gold is enough but validation still
			// reports missing resources (for example the exotic resource), cyan dark otherwise.
			_purchaseButtonGoldAmount.FontColor = canAfford ? hasEnoughResources ? FontColor.CyanDark : FontColor.Red : FontColor.BlueDark; 
			_purchaseButtonExoticIcon.Active = hasExoticCost && canUpgradeResult.errorCode != ValidationResult.NOT_ENOUGH_TROOP_SLOTS;
			_purchaseButtonExoticAmount.Active = hasExoticCost && canUpgradeResult.errorCode != ValidationResult.NOT_ENOUGH_TROOP_SLOTS;
			if (hasExoticCost)
			{
				_purchaseButtonExoticIcon.Material =  canUpgradeResult.success ? null : _greyscaleMaterial;
				var exoticCost = baseCost.CostEntries.First(x => x.Type != ResourceType.Gold && x.Amount != 0);
				_purchaseButtonExoticAmount.Text = exoticCost.Amount.ToString();
				var canAffordExotic = _teamState.Resources.CanAffordResource(exoticCost.Type, exoticCost.Amount);
				_purchaseButtonExoticAmount.FontColor = canAffordExotic ? (hasEnoughResources ? FontColor.Default : FontColor.Red) : FontColor.BlueDark;
			}

			// Also depends on the per-unit exotic cost cached in SetTroop, not only on this
			// amount's cost.
			_purchaseButtonExoticShadow.Active = hasExoticCost && _exoticCost.Amount > 0;

			_purchaseButtonMessageContainer.Active = canUpgradeResult.errorCode == ValidationResult.NOT_ENOUGH_TROOP_SLOTS;
			_purchaseButtonMessageText.Text = _localizationHandler.GetText("Adventure/PurchaseTroopsMenu/NotEnoughTroopSlots");

			// Under gamepad the purchase button shows its selected sprite while the slider has
			// focus and purchase is possible.
			if (_inputManager.CurrentInputMode == InputMode.Gamepad && _purchaseButtonSelectable != null)
			{
				_purchaseButtonSelectable.image.overrideSprite = _sliderIsSelected && _purchaseButton.Interactable
					? _purchaseButtonSelectable.spriteState.selectedSprite
					: null;
			}
		}

		/// <summary>
		/// NOT_ENOUGH_TROOPS and NOT_ENOUGH_RESOURCES come up routinely while the slider moves, so
		/// they are not logged; any other code logs, and codes missing from the switch log with an
		/// empty reason.
		/// </summary>
		private static void LogCannotUpgradeWarning(ValidationResult canUpgradeResult)
		{
			bool warn = true;
			string reason = string.Empty;
			switch (canUpgradeResult.errorCode)
			{
				case ValidationResult.NOT_ENOUGH_TROOPS:
					warn = false;
					reason = "Not Enough Troops";
					break;
				case ValidationResult.NOT_ENOUGH_RESOURCES:
					warn = false;
					reason = "Can't afford";
					break;
				case ValidationResult.NOT_ALLOWED:
					reason = "It's not allowed";
					break;
				case ValidationResult.MAP_ENTITY_NOT_FOUND:
					reason = "The map entity was not found.";
					break;
				case ValidationResult.MAP_ENTITY_LACKS_COMPONENT:
					reason = "The map entity lacks a recruitment pool";
					break;
				case ValidationResult.PURCHASER_ISNT_COMMANDER:
					reason = "The purchaser is not a commander";
					break;
				case ValidationResult.COMMANDER_ISNT_NEAR:
					reason = "The commander is not standing next to the map entity";
					break;
				case ValidationResult.MAP_ENTITY_IS_RALLYPOINT:
					reason = "The map entity is a rally point";
					break;
			}

			if (warn)
			{
				Debug.LogWarning("Cannot upgrade troop due to: " + reason);
			}
		}

		/// <summary>
		/// Plays the click sound, then sends the command without re-validating the amount.
		/// </summary>
		private void UpgradeTroops(int amount)
		{
			_soundManager.PostEvent("Common_PurchaseTroopsMenu_UpgradeTroopClicked");
			_adventureFacade.Commands.UpgradeTroops(_currentTroop.Id, _currentTroop.Reference.UpgradeType + 1, _recruitmentPool, amount);
        }

        /// <summary>
        /// Upgrades the largest amount that is both affordable and allowed, ignoring the slider.
        /// </summary>
        private void HandleUpgradeAllButton()
        {
	        UpgradeTroops(GetAmountThatCanBeAfforded());
        }

        /// <summary>
        /// Each resource gives floor(owned / per-unit cost), and the smallest wins. With 250 gold
        /// at 40 per unit that is 6; with 5 exotic at 2 per unit that is 2, so 2, then further
        /// capped by the target size limit and the stack size.
        /// </summary>
        private int GetAmountThatCanBeAfforded()
        {
	        var goldAmount = Mathf.FloorToInt((float)_teamState.Resources.GetResource(_goldCost.Type).Amount / _goldCost.Amount);
	        var troopSlotMinAmount = goldAmount;
	        if (_exoticCost.Amount > 0)
	        {
		        troopSlotMinAmount = Mathf.Min(Mathf.FloorToInt((float)_teamState.Resources.GetResource(_exoticCost.Type).Amount / _exoticCost.Amount), goldAmount);

	        }

	        var maxTroopSlots = Mathf.Min(
		        _adventureFacade.GetMaxTroopSize(new TroopReference(_currentTroop.Reference.FactionIndex, _currentTroop.Reference.UnitIndex, _currentTroop.Stats.Size, _targetUpgradeLevel), _currentTroop.ParentType, _currentTroop.ParentId), 
		        _currentTroop.Stats.Size);

	        return Mathf.Min(troopSlotMinAmount, maxTroopSlots);
        }

        /// <summary>
        /// Null until SetSelectableEnabled first fetches the component.
        /// </summary>
        public Selectable GetSelectable()
        {
	        return _selectable;
        }

        /// <summary>
        /// Returns early when the state is unchanged, so repeated enable or disable calls never
        /// double-subscribe or double-unsubscribe.
        /// </summary>
        private void SetSelectableEnabled(bool selectableEnabled)
        {
			if (selectableEnabled == _selectableEnabled)
				return;

			_selectableEnabled = selectableEnabled;

			if (_selectable == null)
			{
				_selectable = GetComponent<UISelectable>();
			}

			// The proxy is added to the slider on first use so its submit, cancel and select
			// events reach this entry.
			var proxy = _slider.GetComponent<UISelectionProxy>();
			if (proxy == null)
			{
				proxy = _slider.gameObject.AddComponent<UISelectionProxy>();
			}

			if (selectableEnabled)
			{
				_selectable.onSubmit += HandleSelectableSubmit;
				_selectable.onSelect += HandleSelectableSelected;

				proxy.OnSubmit += HandleSliderSubmit;
				proxy.OnCancel += HandleSliderCancel;
				proxy.OnSelect += HandleSliderSelect;
				proxy.OnDeselect += HandleSliderDeselect;
			}
			else
			{
				// Disabling also drops any input manager registration for this entry.
				_inputManager.Unregister(this);
				_selectable.onSubmit -= HandleSelectableSubmit;
				_selectable.onSelect -= HandleSelectableSelected;

				proxy.OnSubmit -= HandleSliderSubmit;
				proxy.OnCancel -= HandleSliderCancel;
				proxy.OnSelect -= HandleSliderSelect;
				proxy.OnDeselect -= HandleSliderDeselect;
			}
        }

		/// <summary>
		/// Updates the frame, then tells listeners such as the parent list.
		/// </summary>
		private void HandleSelectableSelected(bool selected)
		{
			RefreshSelectionVisuals(selected);

			OnSelected?.Invoke(this, selected);
		}

		/// <summary>
		/// Submitting on the slider buys the chosen amount and returns focus to the entry.
		/// </summary>
		private void HandleSliderSubmit(UISelectionProxy proxy, BaseEventData eventData)
		{
			HandlePurchaseClicked();
			this.FocusOn();
		}

		/// <summary>
		/// Cancel returns focus to the entry without buying.
		/// </summary>
		private void HandleSliderCancel(UISelectionProxy proxy, BaseEventData eventData)
		{
			this.FocusOn();
		}

		/// <summary>
		/// Recalculation applies the purchase button highlight for the newly focused slider.
		/// </summary>
		private void HandleSliderSelect(UISelectionProxy proxy, BaseEventData eventData)
		{
			_sliderIsSelected = true;
			RecalculateValues();
		}

		private void HandleSliderDeselect(UISelectionProxy proxy, BaseEventData eventData)
		{
			// Clears the button's input icon and highlight once the slider loses focus.
			_purchaseButton.SetInputIcon(null);
			// Squash on the off chance something else sets this up; it shouldn't be set at all for KBM, but let's be safe
			_inputManager.Unregister(this);
			
			_sliderIsSelected = false;
			if (_purchaseButtonSelectable != null)
			{
				_purchaseButtonSelectable.image.overrideSprite = null;
			}
		}

		/// <summary>
		/// Treats the entry as selected when the event system's current object has this entry's
		/// Selectable; if nothing is selected, the frame is left unchanged.
		/// </summary>
		private void RefreshSelectionVisuals()
		{
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
			{
				RefreshSelectionVisuals(EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>() == GetSelectable());
			}
		}

		private void RefreshSelectionVisuals(bool selected)
		{
			// The overload taking no argument calls this only when an object is currently
			// selected.
			_selectionFrame.SetActive(selected);
		}
    }
}
