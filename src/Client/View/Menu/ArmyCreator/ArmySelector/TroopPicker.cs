/*
 * Shows a paged grid of troop buttons, one faction per page, from which the player adds units to
 * the army held by ArmyReferenceBuilder. The constructor keeps the factions to offer and builds
 * enough buttons for the largest of them. Initialize then subscribes to army changes, the paging
 * buttons and the upgrade toggle, and runs HandleArmyChanged, so the army's own faction becomes
 * the first page before Refresh fills the buttons. A click puts a size-1 troop into the first
 * empty army slot and raises OnUnitClicked, while a drag only raises OnUnitDragged. Dispose undoes
 * the subscriptions made in Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Grid;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.UtilitiesLayer;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector {
    public class TroopPicker:IInitializable, IDisposable {
        public Action<int,int,TroopUpgradeType> OnUnitClicked;
        public Action<int,int,TroopUpgradeType> OnUnitDragged;
        private readonly Settings _settings;
        private IFactionLookup _factionLookup;
        private readonly ITroopLookup _troopLookup;
        private ArmyReferenceBuilder _armyReferenceBuilder;
        private ITreasury _treasury;
        private readonly ILocalizationHandler _localizationHandler;
        private List<IFactionDefinition> _factions;
        private int _factionIndex;
        private List<ITroopPickerButton> _buttons;

        [Inject]
        public TroopPicker(
            Settings settings,
            IFactionLookup factionLookup,
            ITroopLookup troopLookup,
            ArmyReferenceBuilder armyReferenceBuilder,
            ITreasury treasury,
            ILocalizationHandler localizationHandler,
            TroopPickerButtonFactory buttonFactory,
            IClientSettings clientSettings) {
            if (buttonFactory == null) {
                throw new ArgumentNullException(nameof(buttonFactory));
            }
            if (clientSettings == null) {
                throw new ArgumentNullException(nameof(clientSettings));
            }
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _factionLookup = factionLookup ?? throw new ArgumentNullException(nameof(factionLookup));
            _troopLookup = troopLookup ?? throw new ArgumentNullException(nameof(troopLookup));
            _armyReferenceBuilder = armyReferenceBuilder ?? throw new ArgumentNullException(nameof(armyReferenceBuilder));
            _treasury = treasury ?? throw new ArgumentNullException(nameof(treasury));
            _localizationHandler = localizationHandler ?? throw new ArgumentNullException(nameof(localizationHandler));

            // The button count is the highest unit count among the kept factions, so every page
            // fits; Refresh hides the buttons a smaller faction does not need.
            var maxUnits = 0;
            _factions = new List<IFactionDefinition>();
            for (var i = 0; i < factionLookup.FactionCount; i++) {
                var faction = factionLookup.GetFaction(i);
                // Factions with FactionIndex 0 are skipped, as are those outside the current debug
                // content profile.
                if (faction.FactionIndex != 0 && clientSettings.Debug.ContentProfile.IsIncludedInProfile(faction.ContentProfile)) {
                    maxUnits = Mathf.Max(maxUnits, factionLookup.GetUnitCount(i));
                    _factions.Add(faction);
                }
            }
            _buttons = new List<ITroopPickerButton>();
            // Old children under the parent are destroyed first, so only the buttons created below
            // remain.
            _settings.ButtonParent.DestroyAllChildren();
            for (var i = 0; i < maxUnits; i++) {
                var button = buttonFactory.Create();
                button.Parent = _settings.ButtonParent;
                button.DraggingEnabled = true;
                button.OnClickedSelf += HandleTroopClicked;
                button.OnDragged += HandleTroopDragged;
                _buttons.Add(button);
            }
        }
        
        public void Initialize() {
            _armyReferenceBuilder.OnChanged += HandleArmyChanged;
            _settings.PreviousButton.OnClickedSelf += PreviousFaction;
            _settings.NextButton.OnClickedSelf += NextFaction;
            _settings.UpgradeToggle.OnToggleValueChanged += Refresh;
            HandleArmyChanged();
        }

        /// <summary>
        /// A toggle that is on means Base, and off means None; the same value drives the lookup,
        /// the troop references and both events, so they always agree.
        /// </summary>
        private TroopUpgradeType GetUpgrade() {
            return _settings.UpgradeToggle.ToggleValue ? TroopUpgradeType.Base : TroopUpgradeType.None;
        }

        private void Refresh() {
            string GetMercenaryName() => "ArmyCreator/TroopPicker/Mercenaries".Localize(_localizationHandler);

            var faction = _factions[_factionIndex];
            // Only the first page has no suffix; every later page gets the localized "Mercenaries"
            // text in parentheses, appended to the name with no space.
            var mercenaryText = _factionIndex == 0? "" : "(" + GetMercenaryName() + ")";
            _settings.HeaderText.Text = faction.NameKey.Localize(_localizationHandler) + mercenaryText;
            _settings.PaginationText.Text = $"{_factionIndex + 1}/{_factions.Count}";
            for (var i = 0; i < _buttons.Count; i++) {
                var button = _buttons[i];
                // Button i shows unit i of the faction. For example, a faction with 7 units on 9
                // buttons loads buttons 0 to 6 and sets buttons 7 and 8 to alpha 0.
                if (i < _factionLookup.GetUnitCount(faction.FactionIndex)) {
                    var unitDefinition =  _factionLookup.GetUnit(faction.FactionIndex,i, GetUpgrade());
                    var troop = new TroopReference(unitDefinition.FactionIndex, unitDefinition.UnitIndex, 1,GetUpgrade());

                    button.LoadTroop( _troopLookup, troop);
                    // The cost is for a single unit (size 1), formatted with group separators.
                    button.Text = $"{_treasury.GetUnitCost(troop):n0}";
                    button.Tooltip = unitDefinition.GetTooltip(_localizationHandler);
                    
                    var visualFactionDefinition = _factionLookup.GetFactionVisualDefinition(faction);
                    button.Recolor(visualFactionDefinition.ComplementaryColors, true);
                    button.Alpha = 1f;
                } else {
                    button.Alpha = 0f;
                }
            }

            // The paging buttons are disabled at either end; NextFaction and PreviousFaction also
            // clamp the index.
            _settings.PreviousButton.Interactable = _factionIndex > 0;
            _settings.NextButton.Interactable = _factionIndex < _factions.Count - 1;
        }
        private void NextFaction(IUIButton btn) {
            // With 4 factions, an index of 3 stays at 3.
            _factionIndex =  Mathf.Min(_factionIndex + 1, _factions.Count - 1);
            Refresh();
        }
        private void PreviousFaction(IUIButton btn) {
            _factionIndex = Mathf.Max(_factionIndex - 1, 0);
            Refresh();
        }
        private void HandleArmyChanged() {
            // The faction the army uses moves to the front of the list. If no faction matches, the
            // order is left alone, and the view still returns to page 0.
            var faction = _factions.SingleOrDefault(x => x.FactionIndex == _armyReferenceBuilder.GetFaction());
            if (faction != null) {
                _factions.Remove(faction);
                _factions.Insert(0, faction);
            }
            _factionIndex = 0;
            Refresh();
        }

        private void HandleTroopClicked(IUIButton button) {
            var factionIndex = _factions[_factionIndex].FactionIndex;
			// A button's position in _buttons is its unit index, because Refresh loads unit i into
			// button i.
			var unitIndex = _buttons.IndexOf((ITroopPickerButton)button);
			// The slot is filled before OnUnitClicked fires, so listeners already see the updated
			// army.
			AddUnitToFirstFreeSlot(factionIndex, unitIndex);
            OnUnitClicked?.Invoke(factionIndex, unitIndex, GetUpgrade());
        }
        private void HandleTroopDragged(IUITransform transform) {
            var factionIndex = _factions[_factionIndex].FactionIndex;
			var unitIndex = _buttons.IndexOf(transform as ITroopPickerButton);
            OnUnitDragged?.Invoke(factionIndex, unitIndex,GetUpgrade());
        }
        /// <summary>
        /// Scans slots from 0 and fills the first one whose size is 0 or below, then stops. With
        /// sizes [5, 0, 0], slot 1 is filled; if no slot is free, the army is left unchanged.
        /// </summary>
        private void AddUnitToFirstFreeSlot(int factionIndex, int unitIndex) {
            for (var slotIndex = 0; slotIndex < _armyReferenceBuilder.TroopCount; slotIndex++) {
                var troop = _armyReferenceBuilder.GetTroop(slotIndex);
                if (troop.Size <= 0) {
                    troop.FactionIndex = factionIndex;
                    troop.UnitIndex = unitIndex;
                    // Faction, unit, size and upgrade are set, with size always 1 and the upgrade
                    // taken from the toggle.
                    troop.Size = 1;
                    // A new reference is built to carry the upgrade from the toggle, and SetTroop
                    // writes it back to the army.
                    troop = new TroopReference(troop.FactionIndex, troop.UnitIndex, troop.Size, GetUpgrade());
                    _armyReferenceBuilder.SetTroop(slotIndex, troop);
                    break;
                }
            }
        }

        public void Dispose() {
            _armyReferenceBuilder.OnChanged -= HandleArmyChanged;
            _factions.Clear();
            _settings.PreviousButton.OnClickedSelf -= PreviousFaction;
            _settings.NextButton.OnClickedSelf -= NextFaction;
            _settings.UpgradeToggle.OnToggleValueChanged -= Refresh;
        }

        /// <summary>
        /// Scene widgets, filled in by TroopPickerInstaller.
        /// </summary>
        public class Settings {
            public IUITransform ButtonParent;
            public IUITextMesh HeaderText;
            public IUITextMesh PaginationText;
            public IUIButton PreviousButton;
            public IUIButton NextButton;
            public IUIToggle UpgradeToggle;
        }
    }
}
