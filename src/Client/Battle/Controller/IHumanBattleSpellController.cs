/*
 * Declares the human player's battle spell-casting steps. A cast begins from a spell definition,
 * and clicks on tiles go to a handler for each spell kind. Cancellation and the exit-menu hotkey
 * have their own handlers. The state, spell, tier, hover tile and selected targets stay readable
 * between steps.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Controller
{
    public interface IHumanBattleSpellController
    {
        HumanBattleSpellController.State CurrentState { get; }

        ISpellDefinition CurrentSpell { get; }
        SpellTier CurrentSpellTier { get; }
        Vector2Int CurrentHoverTile { get; set; }

        List<Vector2Int> SelectedTargets { get; }

        void HandleSpellCastBegin(
            ISpellDefinition definition
        );
        void HandleCastBacteriaSpellClick(Vector2Int position);
        void HandleCastTeleportSpellClick(Vector2Int position);
        void HandleCastSummonSpellClick(Vector2Int position);

        void HandleSpellCastCancelled();
        void HandleHotkeyExitMenu();

        void SetCurrentTile(Vector2Int currentTile);
        void SetState(HumanBattleSpellController.State state);
    }
}
