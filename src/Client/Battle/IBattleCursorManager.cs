/*
 * Declares the battle cursor inputs: the current tile, a state from BattleCursorManager.State, and
 * the current spell with its tier.
 */
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public interface IBattleCursorManager
    {
        void SetCurrentTile(Vector2Int currentTile);

        void SetState(BattleCursorManager.State state);

        void SetCurrentSpell(ISpellDefinition spellDefinition, SpellTier currentTier);
    }
}
