/*
 * Shows one army slot and keeps its troop, its size and the costs of that size in step. SetupTroop
 * fills the slot, rebuilds the costs and the size text, then asks the resource handler to
 * recalculate the total. For a dropped troop it also opens the amount panel, which receives this
 * entry's per-unit costs and the resource handler. Empty turns the slot into a drop target or a
 * disabled slot. Hovering an enabled slot makes it the draft's drop target, and leaving clears
 * that target. Every size change and every emptying raises OnUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;
using static SongsOfConquest.Common.Economy.Cost;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// One troop slot of the army: empty (a drop target), disabled, or holding a troop whose amount
    /// is chosen in the amount panel.
    /// </summary>
    public class ArmyCreatorTroopEntry : MonoBehaviour
    {
        [SerializeField] private UIButton _button;
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private UITextMesh _sizeText;
        [SerializeField] private UITextMesh _costText;
        [SerializeField] private GameObject _dropState;
        [SerializeField] private GameObject _disabledState;
        [SerializeField] private ArmyCreatorAmountPanel _amountPanel;
        [SerializeField] private ArmyCreatorResourceHandler _resourceHandler;
        [SerializeField] private ArmyCreatorTroopDraft _troopDraft;

        [Inject] private IFactionLookup _factionLookup;
        [Inject] private ILocalizationHandler _localizationHandler;

        /// <summary>
        /// Raised from UpdateTroopSize and Empty, after the entry's fields are already updated.
        /// </summary>
        public Action OnUpdated;

        private TroopReference _troop;
        private bool _isDisabled;
        /// <summary>
        /// Cost of a single troop member, gold first; the amount panel is given this list.
        /// </summary>
        private List<CostEntry> _unitCosts = new List<CostEntry>();
        /// <summary>
        /// The unit costs multiplied by the current size; GetCosts returns this list, and Empty
        /// clears it.
        /// </summary>
        private List<CostEntry> _costs = new List<CostEntry>();

        private void Awake()
        {
            _button.OnClicked += HandleClicked;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;
        }

        private void OnDestroy()
        {
            _button.OnClicked -= HandleClicked;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;
        }

        public int GetTroopSize()
        {
            return _troop.Size;
        }

        public TroopReference GetFullTroopReference()
        {
            return _troop;
        }

        public IEnumerable<CostEntry> GetCosts()
        {
            return _costs;
        }

        /// <summary>
        /// A dropped troop opens the amount panel so its size can be chosen.
        /// </summary>
        public void SetupTroop(TroopReference troop, bool isDropped)
        {
            _troop = troop;
            _isDisabled = false;
            _dropState.SetActive(false);
            _disabledState.SetActive(false);
            // GetUnit may return null, and then a null key is passed to the localization handler.
            _nameText.Text = _localizationHandler.GetText(_factionLookup.GetUnit(troop)?.NameKey);
            // Costs are rebuilt before UpdateTroopSize raises OnUpdated, so listeners that read
            // GetCosts already see the new values; the total is recalculated only after both
            // steps.
            UpdateCostValues(troop.Size);
            UpdateTroopSize(troop.Size);
            _resourceHandler.RecalculateTotalCost();

            if (isDropped)
            {
                OpenAmountPanel();
            }
        }

        public void SetDropState()
        {
            Empty(false);
        }

        public void SetDisabledState()
        {
            Empty(true);
        }

        public void DeleteTroopEntry()
        {
            // A disabled slot ignores deletion and stays disabled.
            if (_isDisabled == false)
            {
                Empty(false);
                _resourceHandler.RecalculateTotalCost();
            }
        }

        /// <summary>
        /// The unit costs come first with gold at its own index, then the first other resource
        /// (zero when the troop costs only gold); the entry's costs are those times the size.
        /// </summary>
        public void UpdateCostValues(int size)
        {
            Cost unitCost = _factionLookup.GetBaseTroopCost(_troop);
            // Only the first non-gold entry is kept; any further non-gold resources are dropped
            // from the list.
            var exotic = unitCost.CostEntries.FirstOrDefault(x => x.Type != ResourceType.Gold);
            _unitCosts = new List<CostEntry>
            {
                new CostEntry(ResourceType.Gold, unitCost.GetAmount(ResourceType.Gold)),
                exotic,
            };
            // Example: a unit cost of 100 gold and 2 of another resource at size 5 gives 500 and
            // 10.
            _costs = _unitCosts.Select(x => new CostEntry(x.Type, x.Amount * size)).ToList();
            // Zero amounts are left out, so a gold-only troop at size 5 shows just "500", and an
            // empty slot shows nothing.
            _costText.Text = string.Join(" ", _costs.Where(x => x.Amount > 0).Select(x => x.Amount.ToString()));
        }

        public void UpdateTroopSize(int size)
        {
            // The troop reference is rebuilt from the current one with the new size; a size of 0
            // leaves the size text blank.
            _troop = new TroopReference(_troop, size);
            _sizeText.Text = size > 0 ? size.ToString() : string.Empty;
            OnUpdated.SafeInvoke();
        }

        private void Empty(bool disabled)
        {
            // Reset to the default reference, so the slot no longer holds a troop.
            _troop = default;
            _isDisabled = disabled;
            _costs.Clear();
            _nameText.Text = string.Empty;
            _sizeText.Text = string.Empty;
            _costText.Text = string.Empty;
            // Exactly one of the two state objects is active: the drop state for an empty slot,
            // the disabled state for a disabled one.
            _dropState.SetActive(!disabled);
            _disabledState.SetActive(disabled);
            OnUpdated.SafeInvoke();
        }

        private void OpenAmountPanel()
        {
            // If the unit is not found, the panel gets a maximum of 0.
            int maxSize = _factionLookup.GetUnit(_troop)?.Stats.MaxTroopSize.Value ?? 0;
            _amountPanel.SetupValues(_troop.Size, maxSize, _resourceHandler, _unitCosts);
            // The panel opens at the troop's current size.
            _amountPanel.Show(_troop.Size);
        }

        private void HandleClicked()
        {
            // Clicking reopens the panel only on an enabled slot that holds a troop with a
            // positive size.
            if (_isDisabled == false && _troop.Size > 0)
            {
                OpenAmountPanel();
            }
        }

        private void HandleHoverEnter(IUIButton button)
        {
            if (_isDisabled == false)
            {
                _troopDraft.SetDropTarget(this);
            }
        }

        private void HandleHoverExit(IUIButton button)
        {
            // The drop target is cleared on every exit, even for a disabled slot that never set
            // it.
            _troopDraft.SetDropTarget(null);
        }
    }
}
