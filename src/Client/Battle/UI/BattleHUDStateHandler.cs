using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Battle.HUD;

namespace SongsOfConquest.Client.Battle.UI
{
    // Which battle HUD elements are visible, and which side's spellbook HUD is where.
    public class BattleHUDStateHandler : IBattleHUDStateHandler, IBattleHUDStateHandlerDebugger
    {
        private readonly HashSet<BattleHUDElement> _hidden = new HashSet<BattleHUDElement>();
        private readonly HashSet<BattleHUDElement> _forcedHidden = new HashSet<BattleHUDElement>();

        public event Action<BattleHUDGamepadSelectionState> OnSelectionStateChanged;

        public SpellsHUD AttackerSpellsHUD { get; set; }
        public SpellsHUD DefenderSpellsHUD { get; set; }
        public BattleHUDGamepadSelectionState CurrentState { get; private set; }

        public bool IsVisible(BattleHUDElement element)
        {
            return !_hidden.Contains(element) && !_forcedHidden.Contains(element);
        }

        public void HideHUD()
        {
            HideAllExcept();
        }

        public void HideAllExcept(params BattleHUDElement[] exceptions)
        {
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
        }

        public void ShowHUD()
        {
            _hidden.Clear();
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
        }

        public void HideHUDElement(BattleHUDElement element)
        {
            _forcedHidden.Add(element);
        }

        public void ShowHUDForced()
        {
            _forcedHidden.Clear();
        }

        public void ShowHUDElement(BattleHUDElement element)
        {
            _forcedHidden.Remove(element);
        }

        private void SetSelectionState(BattleHUDGamepadSelectionState state)
        {
            if (CurrentState == state)
            {
                return;
            }

            CurrentState = state;
            OnSelectionStateChanged?.Invoke(state);
        }
    }
}
