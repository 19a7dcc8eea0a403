// Stand-in for the command that drops an artifact on the ground: finds the free neighbouring tile it lands on.
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class DropArtifactOnGroundCommand
    {
        // The first of the eight neighbours of the origin that is a free destination at the given elevation
        // and not excluded; zero when there is none.
        public static bool TryGetArtifactSpawnPoint(Vector2Int origin, List<Vector2Int> excludedPoints, int elevation,
            out Vector2Int spawnPoint, ICommonAdventureFacade adventureFacade, int teamControlId)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    var point = new Vector2Int(origin.x + dx, origin.y + dy);
                    if (point != origin && !excludedPoints.Contains(point)
                        && adventureFacade.Level.IsValidMoveDestination(teamControlId, point)
                        && adventureFacade.Level.GetElevation(point) == elevation)
                    {
                        spawnPoint = point;
                        return true;
                    }
                }
            }
            spawnPoint = Vector2Int.zero;
            return false;
        }
    }
}
