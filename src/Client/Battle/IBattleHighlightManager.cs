/*
 * Declares the battle highlight manager's inputs: the current tile, a state, a spell with its
 * tier, and per-troop highlights toggled by a remove flag.
 */
using UnityEngine;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Client.Battle
{
    public interface IBattleHighlightManager
    {
        Vector2 CurrentTile { get; }

        void SetCurrentTile(Vector2Int currentTile);
        void SetState(BattleHighlightManager.State state);
        void SetCurrentSpell(ISpellDefinition spellDefinition, SpellTier tier);
        void HighlightTroop(int troopId, bool remove);
    }
}
