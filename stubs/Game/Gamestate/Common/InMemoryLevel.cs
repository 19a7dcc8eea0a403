// Stand-in for the level and research parts of the adventure facade: a square grid with exploration, travel costs and bought research.
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate.Facade;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryLevel : ILevelFacade
    {
        // Moving onto a tile costs this much, or RoadTravelCost on a road.
        public int TravelCost { get; set; } = 2;
        public int RoadTravelCost { get; set; } = 1;

        private readonly InMemoryAdventureFacade _facade;
        private readonly Dictionary<int, HashSet<Vector2Int>> _explored = new Dictionary<int, HashSet<Vector2Int>>();
        private readonly Dictionary<Vector2Int, int> _pendingRoads = new Dictionary<Vector2Int, int>();
        private readonly Dictionary<Vector2Int, int> _pendingDecorations = new Dictionary<Vector2Int, int>();

        public InMemoryLevel(InMemoryAdventureFacade facade, LevelStartInfo startInfo)
        {
            _facade = facade;
            StartInfo = startInfo;
        }

        public LevelStartInfo StartInfo { get; set; }
        public MapFormat Map { get; set; }
        public Vector2Int Size { get; set; }
        public Dictionary<Vector2Int, int> Elevations { get; } = new Dictionary<Vector2Int, int>();
        public Dictionary<Vector2Int, int> Roads { get; } = new Dictionary<Vector2Int, int>();
        public Dictionary<Vector2Int, int> Decorations { get; } = new Dictionary<Vector2Int, int>();
        public List<CommanderSpawnPoint> SpawnPoints { get; } = new List<CommanderSpawnPoint>();

        public int Width => Map != null ? Map.Metadata.Size.x : Size.x;
        public int Height => Map != null ? Map.Metadata.Size.y : Size.y;

        public MapFormat GetMap()
        {
            return Map;
        }

        public MapFormat GetMapFormat()
        {
            return Map;
        }

        public IEnumerable<AdventureWinCondition> GetWinConditions()
        {
            return Map != null ? Map.Metadata.WinConditions : new List<AdventureWinCondition>();
        }

        public bool IsPointWithinMapForTravel(Vector2Int point)
        {
            return point.x >= 0 && point.y >= 0 && point.x < Width && point.y < Height;
        }

        public bool IsValidMoveDestination(int teamId, Vector2Int point)
        {
            return IsPointWithinMapForTravel(point) && !IsOccupied(point);
        }

        public bool AreNeighboursWithValidElevationDifference(Vector2Int a, Vector2Int b)
        {
            return Mathf.Abs(a.x - b.x) <= 1 && Mathf.Abs(a.y - b.y) <= 1 && a != b
                && Mathf.Abs(GetElevation(a) - GetElevation(b)) <= 1;
        }

        public int GetElevation(Vector2Int point)
        {
            return Elevations.TryGetValue(point, out var elevation) ? elevation : 0;
        }

        public int GetStaticTravelCost(int teamId, Vector2Int point)
        {
            return Roads.TryGetValue(point, out var road) && road > 0 ? RoadTravelCost : TravelCost;
        }

        public int GetTravelCost(int teamId, Vector2Int point)
        {
            return IsOccupied(point) ? int.MaxValue : GetStaticTravelCost(teamId, point);
        }

        // Indices (y * Width + x) of every tile reachable with the moves left, the start tile included.
        public int[] PointsWithinReach(int teamId, Vector2Int from, int movesLeft)
        {
            var costs = Search(teamId, from, movesLeft, null, out _);
            return costs.Keys.Select(p => p.y * Width + p.x).ToArray();
        }

        public bool TryGetShortestPathToPoints(int teamId, Vector2Int from, Vector2Int[] targets, out Vector2Int pathEnd, out PathNode[] path)
        {
            var targetSet = new HashSet<Vector2Int>(targets ?? new Vector2Int[0]);
            var costs = Search(teamId, from, int.MaxValue, targetSet, out var previous);
            var reached = targetSet.Where(costs.ContainsKey).OrderBy(t => costs[t]).ToList();
            if (reached.Count == 0)
            {
                pathEnd = from;
                path = new PathNode[0];
                return false;
            }
            pathEnd = reached[0];
            var nodes = new List<PathNode>();
            for (var point = pathEnd; ; point = previous[point])
            {
                nodes.Add(new PathNode(new int2(point.x, point.y), costs[point]));
                if (point == from)
                {
                    break;
                }
            }
            nodes.Reverse();
            path = nodes.ToArray();
            return true;
        }

        public bool IsExplored(int teamId, Vector2Int point)
        {
            return _explored.TryGetValue(teamId, out var explored) && explored.Contains(point);
        }

        public void ExplorePoint(int teamId, Vector2Int point, int range)
        {
            if (!_explored.TryGetValue(teamId, out var explored))
            {
                explored = new HashSet<Vector2Int>();
                _explored[teamId] = explored;
            }
            for (int x = point.x - range; x <= point.x + range; x++)
            {
                for (int y = point.y - range; y <= point.y + range; y++)
                {
                    var tile = new Vector2Int(x, y);
                    if (IsPointWithinMapForTravel(tile) && Vector2Int.Distance(tile, point) <= range)
                    {
                        explored.Add(tile);
                    }
                }
            }
        }

        public void CreateExplorationForTeam(int teamId)
        {
            _explored[teamId] = new HashSet<Vector2Int>();
        }

        // Every team sees what its living commanders can see.
        public void InitialTeamExploration()
        {
            foreach (var commander in _facade.State.Commanders.Where(c => c.IsAlive))
            {
                ExplorePoint(commander.TeamId, commander.Position, commander.StatsState.ViewRadius.GetValue());
            }
        }

        public IEnumerable<CommanderSpawnPoint> GetSpawnPoints(CommanderSpawnPointType type)
        {
            return SpawnPoints.Concat(Map?.Contents.CommanderSpawnPoints ?? Enumerable.Empty<CommanderSpawnPoint>()).Where(p => p.Type == type);
        }

        public void SetRoad(Vector2Int point, int road)
        {
            _pendingRoads[point] = road;
        }

        public void SetDecoration(Vector2Int point, int decoration)
        {
            _pendingDecorations[point] = decoration;
        }

        // Road and decoration changes take effect here.
        public void Apply()
        {
            foreach (var pair in _pendingRoads)
            {
                Roads[pair.Key] = pair.Value;
            }
            foreach (var pair in _pendingDecorations)
            {
                Decorations[pair.Key] = pair.Value;
            }
            _pendingRoads.Clear();
            _pendingDecorations.Clear();
        }

        private bool IsOccupied(Vector2Int point)
        {
            return _facade.State.Commanders.Any(c => c.IsAlive && !c.IsStoredInBuilding() && c.Position == point);
        }

        // Cheapest travel cost from a tile to every tile reachable within a budget, over the eight neighbours that lie no more than one step of elevation higher or lower.
        private Dictionary<Vector2Int, int> Search(int teamId, Vector2Int from, int budget, HashSet<Vector2Int> targets, out Dictionary<Vector2Int, Vector2Int> previous)
        {
            var costs = new Dictionary<Vector2Int, int> { [from] = 0 };
            previous = new Dictionary<Vector2Int, Vector2Int>();
            var open = new List<Vector2Int> { from };
            while (open.Count > 0)
            {
                var current = open.OrderBy(p => costs[p]).First();
                open.Remove(current);
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        var next = new Vector2Int(current.x + dx, current.y + dy);
                        if (next == current || !IsPointWithinMapForTravel(next) || !AreNeighboursWithValidElevationDifference(current, next))
                        {
                            continue;
                        }
                        bool isTarget = targets != null && targets.Contains(next);
                        if (IsOccupied(next) && !isTarget)
                        {
                            continue;
                        }
                        long cost = (long)costs[current] + GetStaticTravelCost(teamId, next);
                        if (cost > budget || (costs.TryGetValue(next, out var known) && known <= cost))
                        {
                            continue;
                        }
                        costs[next] = (int)cost;
                        previous[next] = current;
                        open.Add(next);
                    }
                }
            }
            return costs;
        }
    }

    public class InMemoryResearch : IResearchFacade
    {
        private readonly InMemoryAdventureFacade _facade;

        public InMemoryResearch(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        private List<ResearchState> All => _facade.State.Research;

        public ResearchState Get(int researchId)
        {
            return All.FirstOrDefault(r => r.Id == researchId);
        }

        public List<ResearchState> GetGlobal(int teamId)
        {
            return All.Where(r => r.OwnerId == teamId && r.MapEntityId == -1).ToList();
        }

        public bool HasGlobalResearch(ResearchTypes research, int teamId, bool includeDisabled)
        {
            return All.Any(r => r.OwnerId == teamId && r.MapEntityId == -1 && r.ResearchType == research);
        }

        // True when the team owns every one of the researches, globally or at the entity.
        public bool HasResearch(ResearchTypes[] research, int teamId, int mapEntityId, bool includeDisabled)
        {
            return research.All(type => All.Any(r => r.OwnerId == teamId && (r.MapEntityId == -1 || r.MapEntityId == mapEntityId) && r.ResearchType == type));
        }

        public ResearchState Add(int teamId, int mapEntityId, ResearchTypes research)
        {
            var state = new ResearchState { Id = _facade.State.TakeId(), OwnerId = teamId, MapEntityId = mapEntityId, ResearchType = research };
            All.Add(state);
            return state;
        }
    }
}
