/*
 * Declares the inputs for the battle path display: the hovered tile with its path, a state, and
 * the destination of a moving troop.
 */
using Fennelia.Pathfinding;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public interface IBattlePathManager
    {
        void SetCurrentTile(Vector2Int currentTile, PathNode[] pathToCurrentTile);
        void SetState(BattlePathManager.State state);
        void SetCurrentTroopIsMoving(Vector2Int movementDestination);
    }
}
