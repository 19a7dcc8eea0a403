/*
 * One button in the army creator's draft list for a single faction troop at one upgrade type.
 * Setup builds the troop reference, fills the name and tooltip from the faction's unit, and shows
 * the button only when the faction has that unit. Pressing the button passes the troop reference
 * to whoever set OnButtonDown, which starts the drag; Clear hides the entry again.
 */
using System;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle.Simulation.Troop;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// One troop that can be drafted; pressing it hands its troop to the draft for dragging.
    /// </summary>
    public class ArmyCreatorTroopDraftEntry : MonoBehaviour
    {
        [SerializeField] private UIButton _button;
        [SerializeField] private UITextMesh _nameText;

        /// <summary>
        /// A public delegate field rather than an event, so a single listener is set by assignment.
        /// </summary>
        public Action<TroopReference> OnButtonDown;

        private TroopReference _troop;

        private void Awake()
        {
            // The handler is subscribed in Awake and removed in OnDestroy, so it stays hooked for
            // the object's whole lifetime.
            _button.OnDown += HandleButtonDown;
        }

        private void OnDestroy()
        {
            _button.OnDown -= HandleButtonDown;
        }

        /// <summary>
        /// A troop that the faction does not have leaves the entry hidden.
        /// </summary>
        public void Setup(int factionIndex, int troopIndex, TroopUpgradeType upgradeType, ITroopLookup troopLookup, IFactionLookup factionLookup, IMenuIconFactory menuIconFactory, ILocalizationHandler localizationHandler, IBacteriaLookup bacteriaLookup, ITroopAbilityManifest abilityManifest)
        {
            _troop = new TroopReference(factionIndex, troopIndex, upgradeType);
            var unit = factionLookup.GetUnit(_troop);
            // Without a unit the name is emptied and the tooltip becomes null, so no stale text
            // remains on a hidden entry.
            _nameText.Text = unit == null ? string.Empty : localizationHandler.GetText(unit.NameKey);
            _button.Tooltip = unit?.GetTooltip(localizationHandler);
            gameObject.SetActive(unit != null);
        }

        public void Clear()
        {
            // After a clear, _troop holds the default reference, and that is what a press would
            // pass on.
            _troop = default;
            _nameText.Text = string.Empty;
            gameObject.SetActive(false);
        }

        private void HandleButtonDown(IUIButton button)
        {
            // Sends the stored reference as it stands, whatever Setup or Clear last left in it.
            OnButtonDown.SafeInvoke(_troop);
        }
    }
}
