/*
 * Plain data for one team's graph entry: id, colour, integer points and lost-battle rounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    public class GraphTeamDefinition
    {
        public int TeamId;
        public Color TeamColor;
        public List<Vector2Int> Points;
        public List<int> RoundsOfLostBattles = new List<int>();
    }
}
