/*
 * Decides which battle HUD elements show and pushes that onto the scene objects. Visibility is
 * stored in two separate sets: the normal hide and show calls use one, the forced calls use the
 * other. An element shows only when it is in neither set, so ShowHUD cannot undo a forced hide.
 * Every change ends in Refresh, which turns the end-turn HUD, the attacker's commander panel, and
 * each side's spellbook button and quickbar on or off. The gamepad selection state is reset
 * whenever the HUD hides or a spellbook opens, and changes are announced through
 * OnSelectionStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Battle.HUD;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.UI
{
    // Which battle HUD elements are visible, and which side's spellbook HUD is where; the scene's
    // HUD parts show and hide with their elements.
    public class BattleHUDStateHandler : IBattleHUDStateHandler, IBattleHUDStateHandlerDebugger
    {
        private readonly HashSet<BattleHUDElement> _hidden = new HashSet<BattleHUDElement>();
        private readonly HashSet<BattleHUDElement> _forcedHidden = new HashSet<BattleHUDElement>();

        [InjectOptional] private BattleEndTurnHUD _endTurnHUD;
        // The scene's commander panel, the attacker's.
        [InjectOptional] private BattleCommanderHUD _attackingCommanderHUD;

        public event Action<BattleHUDGamepadSelectionState> OnSelectionStateChanged;

        /// <summary>
        /// Assigning these does not refresh anything by itself; they take effect on the next
        /// visibility change.
        /// </summary>
        public SpellsHUD AttackerSpellsHUD { get; set; }
        public SpellsHUD DefenderSpellsHUD { get; set; }
        public BattleHUDGamepadSelectionState CurrentState { get; private set; }

        public bool IsVisible(BattleHUDElement element)
        {
            // For example, after HideAllExcept(EndTurn), the end-turn HUD shows again unless
            // HideHUDElement(EndTurn) has also been called.
            return !_hidden.Contains(element) && !_forcedHidden.Contains(element);
        }

        public void HideHUD()
        {
            HideAllExcept();
        }

        public void HideAllExcept(params BattleHUDElement[] exceptions)
        {
            // Every enum value is rewritten on each call, so earlier normal hides do not carry
            // over. The exceptions are shown and everything else is hidden.
            foreach (BattleHUDElement element in Enum.GetValues(typeof(BattleHUDElement)))
            {
                if (!exceptions.Contains(element))
                {
                    _hidden.Add(element);
                }
                else
                {
                    _hidden.Remove(element);
                }
            }

            SetSelectionState(BattleHUDGamepadSelectionState.None);
            Refresh();
        }

        public void ShowHUD()
        {
            _hidden.Clear();
            Refresh();
        }

        // A spellbook is about to open: gamepad selection leaves the HUD regions.
        public void OnWillShowSpellbook()
        {
            SetSelectionState(BattleHUDGamepadSelectionState.None);
        }

        public void HideHUDForced()
        {
            foreach (BattleHUDElement element in Enum.GetValues(typeof(BattleHUDElement)))
            {
                _forcedHidden.Add(element);
            }
            Refresh();
        }

        public void HideHUDElement(BattleHUDElement element)
        {
            _forcedHidden.Add(element);
            Refresh();
        }

        public void ShowHUDForced()
        {
            _forcedHidden.Clear();
            Refresh();
        }

        public void ShowHUDElement(BattleHUDElement element)
        {
            _forcedHidden.Remove(element);
            Refresh();
        }

        private void Refresh()
        {
            SetVisible(_endTurnHUD, BattleHUDElement.EndTurn);
            SetVisible(_attackingCommanderHUD, BattleHUDElement.AttackingCommander);
            // Sides whose spells HUD has not been assigned yet are skipped.
            foreach (SpellsHUD spellsHUD in new[] { AttackerSpellsHUD, DefenderSpellsHUD }.Where(x => x != null))
            {
                SetVisible(spellsHUD.SpellbookButton, BattleHUDElement.Spells);
                // The button and the quickbar of both sides follow the single Spells element
                // together.
                SetVisible(spellsHUD.Quickbar, BattleHUDElement.Spells);
            }
        }

        private void SetVisible(Component part, BattleHUDElement element)
        {
            if (part != null)
            {
                part.gameObject.SetActive(IsVisible(element));
            }
        }

        private void SetSelectionState(BattleHUDGamepadSelectionState state)
        {
            // Listeners hear only real changes, not repeats of the same state.
            if (CurrentState == state)
            {
                return;
            }

            CurrentState = state;
            OnSelectionStateChanged?.Invoke(state);
        }
    }
}
