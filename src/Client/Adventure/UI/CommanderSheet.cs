/*
 * A commander's sheet is shown and hidden as one panel. Opening it records the commander, listens
 * for the menu-level cancel action and hands the commander to the summary, which passes it on to
 * its troop and temporary-effect summaries before they refresh. Closing reverses this: the sheet's
 * input callbacks are removed, the summaries are cleared and the inventory toggle signal is raised
 * with false. CommanderSheetModifierData is a plain holder for one modifier's values.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using SongsOfConquest.Common.GameActions;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    // The full sheet of one commander, opened from the wielder list.
    public class CommanderSheet : MonoBehaviour
    {
        [SerializeField] private CommanderSheetSummary _summary;
        [SerializeField] private UIButton _closeButton;

        [Inject] private IInputManager _inputManager;
        [Inject] private IHUDActionSignals _actionSignals;

        public bool IsOpen { get; private set; }
        /// <summary>
        /// -1 until the first Open; Close leaves the last id in place.
        /// </summary>
        public int CommanderId { get; private set; } = -1;

        // Its close button closes it; it stays hidden until opened.
        [Inject]
        private void Initialize()
        {
            _closeButton.OnClicked += Close;
            gameObject.SetActive(IsOpen);
        }

        public void Open(int commanderId)
        {
            CommanderId = commanderId;
            IsOpen = true;
            gameObject.SetActive(true);
            // Cancel at menu level closes the sheet; Close removes this registration again through
            // Unregister(this).
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Cancel, Close);
            if (_summary != null)
            {
                // The owner is set before the refresh, since the summaries update for whichever
                // commander they hold.
                _summary.SetOwner(commanderId);
                _summary.UpdateSummary();
            }
        }

        // The HUD comes back once the sheet is closed.
        public void Close()
        {
            IsOpen = false;
            _inputManager.Unregister(this);
            gameObject.SetActive(false);
            _summary?.ClearSummary();
            // The signal is raised only when a handler is attached.
            _actionSignals.OnToggleInventory?.SafeInvoke(false);
        }
    }

    // The summaries of a commander's effects on its troops and its temporary effects.
    public class CommanderSheetSummary : MonoBehaviour
    {
        [SerializeField] private CommanderSheetTroopSummary _troopSummary;
        [SerializeField] private CommanderSheetTempEffectSummary _tempEffectSummary;

        public int OwnerId { get; private set; } = -1;

        public void SetOwner(int commanderId)
        {
            OwnerId = commanderId;
            // Either child summary may be unassigned; each call here and below skips a missing
            // one.
            _troopSummary?.SetOwner(commanderId);
            _tempEffectSummary?.SetOwner(commanderId);
        }

        public void UpdateSummary()
        {
            _troopSummary?.UpdateSummary();
            _tempEffectSummary?.UpdateSummary();
        }

        public void ClearSummary()
        {
            _troopSummary?.ClearSummary();
            _tempEffectSummary?.ClearSummary();
        }
    }

    // One line of a commander sheet summary.
    public class CommanderSheetSummaryEntry : MonoBehaviour
    {
        [SerializeField] private UITextMesh _text;

        /// <summary>
        /// Kept even when no text component is assigned, so the value can still be read back.
        /// </summary>
        public string Text { get; private set; }

        public void SetText(string text)
        {
            Text = text;
            if (_text != null)
            {
                _text.Text = text;
            }
        }
    }

    // A modifier that a commander sheet summary adds up: how it applies, by how much, and to whom.
    public class CommanderSheetModifierData
    {
        public CommanderSheetModifierData(BacteriaModifierApplicationType applicationType, int amount, IEnumerable<BacteriaPropagationFilter> filters)
        {
            ApplicationType = applicationType;
            Amount = amount;
            // Amount and AmountToAdd start equal, but only Amount can be changed afterwards, so
            // AmountToAdd keeps the constructor's value: built with 5 and later given Amount 12,
            // it still reports 5 to add.
            AmountToAdd = amount;
            Filters = filters;
        }

        public BacteriaModifierApplicationType ApplicationType { get; }
        public int Amount { get; set; }
        public int AmountToAdd { get; }
        public IEnumerable<BacteriaPropagationFilter> Filters { get; }
        /// <summary>
        /// ModifierType and BacteriaDuration are not set by the constructor and hold their default
        /// values until assigned.
        /// </summary>
        public BacteriaModifierType ModifierType { get; set; }
        public BacteriaDuration BacteriaDuration { get; set; }
    }
}
