/*
 * Declares the setters that feed the battle grid its inputs: the current tile with its path, a
 * state, the current spell, an inspected troop, selected target tiles and a hovered troop id. The
 * last two also have clear methods.
 */
using UnityEngine;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;
using Fennelia.Pathfinding;
using System.Collections.Generic;

namespace SongsOfConquest.Client.Battle
{
    public interface IBattleGridManager
    {
        void SetCurrentTile(Vector2Int currentTile, PathNode[] pathToCurrentTile);
        void SetState(BattleGridManager.State state);
        void SetCurrentSpell(ISpellDefinition spellDefinition);
        void SetInspectedTroop(IBattleTroopState inspectedTroop);
        void SetSelectedTargets(List<Vector2Int> targets);
        void SetHoverTroop(int troopId);

        void ClearHoverTroop();
        void ClearSelectedTargets();
    }
}
