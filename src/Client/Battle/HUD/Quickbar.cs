/*
 * Holds the battle HUD's spell quickbar and its spell-target instruction line, plus a panel that
 * remembers its commander. Quickbar maps each serialized slot to the same index of the owner's
 * SpellbookQuickbar spell ids and fills or empties the slot. It forwards clicks on castable slots
 * through OnCastSpell. The instruction line shows and hides itself together with the spell it
 * describes.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.HUD
{
    // The battle quickbar: one slot per entry of the owner's spellbook quickbar; clicking a filled
    // slot asks to cast its spell.
    public class Quickbar : MonoBehaviour
    {
        /// <summary>
        /// Slot i shows the spell whose id sits at index i of the owner's quickbar array. Slots
        /// past the end of the array stay empty.
        /// </summary>
        [SerializeField] private List<SpellbookQuickbarEntry> _entries = new List<SpellbookQuickbarEntry>();

        [Inject] private ISpellsLookup _spellsLookup;

        private ICommanderState _owner;

        public event Action<ISpellDefinition> OnCastSpell;

        public void SetOwner(ICommanderState owner)
        {
            _owner = owner;
            // Slots are rebuilt right away, so setting a new owner never leaves the previous
            // owner's spells showing.
            UpdateQuickbar();
        }

        public void UpdateQuickbar()
        {
            // With no owner, or no quickbar array, every slot is emptied.
            int[] quickbar = _owner?.SpellbookQuickbar ?? Array.Empty<int>();
            for (int i = 0; i < _entries.Count; i++)
            {
                SpellbookQuickbarEntry entry = _entries[i];
                // Removing before adding keeps a single handler per slot, even when UpdateQuickbar
                // runs many times.
                entry.OnClicked -= HandleEntryClicked;
                entry.OnClicked += HandleEntryClicked;

                // A negative id, a missing lookup, or an id the lookup does not resolve all give
                // an empty slot.
                ISpellDefinition spell = i < quickbar.Length && quickbar[i] >= 0 && _spellsLookup != null
                    ? _spellsLookup.GetSpellDefinition(quickbar[i])
                    : null;
                if (spell == null)
                {
                    entry.SetEmpty(false, false);
                    continue;
                }

                entry.SetSpell(spell);
                // An owner without an essence wallet can cast every spell.
                entry.CanCast = _owner.EssenceWallet == null || _owner.EssenceWallet.CanAffordToCast(spell);
            }
        }

        private void HandleEntryClicked(SpellbookQuickbarEntry entry)
        {
            // Clicks on empty slots, or on slots the owner cannot afford, raise nothing.
            if (entry.Spell != null && entry.CanCast)
            {
                OnCastSpell?.Invoke(entry.Spell);
            }
        }
    }

    // The line telling the player what to target while a spell is being cast.
    public class BattleSpellTargetInstruction : MonoBehaviour
    {
        [SerializeField] private SongsOfConquest.Client.UI.UITextMesh _text;

        public ISpellDefinition Spell { get; private set; }

        public void ShowInstruction(ISpellDefinition spell, string textToDraw)
        {
            Spell = spell;
            if (_text != null)
            {
                _text.Text = textToDraw;
            }

            // This also re-shows the line when it was already showing, and a null _text keeps the
            // previous text.
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Clearing Spell lets callers tell that no instruction is active.
            Spell = null;
            gameObject.SetActive(false);
        }
    }

    // The essences of the commander shown on a battle commander panel.
    public class BattleEssenceContainer : MonoBehaviour
    {
        public ICommanderState Commander { get; private set; }

        public void SetCommander(ICommanderState commander)
        {
            Commander = commander;
        }
    }
}
