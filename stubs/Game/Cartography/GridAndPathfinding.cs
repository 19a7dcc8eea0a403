// Stand-in for the world-map toolkit's grid translator and pathfinding caches: square-grid maths and per-tile travel costs kept in memory.
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

namespace Fennelia.Grid
{
    // Converts between map points and world positions of a square grid of the given size (tile centre of (x, y) is world (x, 0, y)).
    public struct Translator
    {
        private static readonly int2[] DiagonalNeighbors =
        {
            new int2(1, 0), new int2(1, 1), new int2(0, 1), new int2(-1, 1),
            new int2(-1, 0), new int2(-1, -1), new int2(0, -1), new int2(1, -1)
        };

        public int2 size;
        public Unity.Mathematics.Random random;

        public Translator(int2 size, uint seed)
        {
            this.size = size;
            random = new Unity.Mathematics.Random(seed);
        }

        public int diagonalNeighborCount => DiagonalNeighbors.Length;

        public int2 GetDiagonalNeighbor(int index)
        {
            return DiagonalNeighbors[index];
        }

        public bool IsWithinMap(int2 point)
        {
            return point.x >= 0 && point.y >= 0 && point.x < size.x && point.y < size.y;
        }

        public float3 PointToWorld(int2 point)
        {
            return new float3(point.x, 0f, point.y);
        }

        public int2 WorldToPoint(float3 world)
        {
            return new int2((int)System.MathF.Floor(world.x + 0.5f), (int)System.MathF.Floor(world.z + 0.5f));
        }

        // A random spot within spread/2 of the tile centre, lifted by offset plus the elevation level.
        public float3 PointToRandomWorld(int2 point, float spread, float offset, int elevation)
        {
            var x = point.x + (random.NextFloat() - 0.5f) * spread;
            var z = point.y + (random.NextFloat() - 0.5f) * spread;
            return new float3(x, offset + elevation, z);
        }
    }
}

namespace Fennelia.Pathfinding
{
    public struct PathNode
    {
        public int2 point;
        public float travelCost;

        public PathNode(int2 point, float travelCost)
        {
            this.point = point;
            this.travelCost = travelCost;
        }

        public int flooredTravelCost => (int)System.MathF.Floor(travelCost);
    }

    public static class PathNodeExtensions
    {
        // A path holds at least the start point.
        public static bool GetIsValid(this PathNode[] path) => path != null && path.Length > 0;

        // No step of the path is blocked (blocked steps cost infinity).
        public static bool IsFullyTraversable(this PathNode[] path) => path.GetIsValid() && path.All(n => !float.IsInfinity(n.travelCost));

        // A path of at least one step whose last step costs no more than the moves (a start-only path is reachable when allowed).
        public static bool IsReachable(this PathNode[] path, float moves, bool allowStartOnly = false)
        {
            return path.GetIsValid() && (path.Length > 1 || allowStartOnly) && path[path.Length - 1].travelCost <= moves;
        }
    }

    public enum PathfinderMapType
    {
        Grid
    }

    public enum PathfinderCacheType
    {
        Default
    }

    public struct CachePoint
    {
        public float travelCost;
        public sbyte elevation;
    }

    // Travel costs of every tile of a map, row by row; an unset cache is not valid.
    public struct PathfinderCache
    {
        public int2 size;
        public CachePoint[] Array;

        public PathfinderCache(int2 size)
        {
            this.size = size;
            Array = new CachePoint[size.x * size.y];
        }

        public bool isValid => Array != null && Array.Length > 0;

        public int IndexOfClamped(int2 point)
        {
            var x = System.Math.Clamp(point.x, 0, size.x - 1);
            var y = System.Math.Clamp(point.y, 0, size.y - 1);
            return y * size.x + x;
        }
    }

    public interface IPathfinderCacheProvider
    {
        PathfinderCache GetCache(PathfinderMapType mapType, PathfinderCacheType cacheType);
    }

    // Holds the caches its owner sets; asking for one never set gives an invalid cache.
    public class PathfinderCacheProvider : IPathfinderCacheProvider
    {
        private readonly Dictionary<(PathfinderMapType, PathfinderCacheType), PathfinderCache> _caches = new Dictionary<(PathfinderMapType, PathfinderCacheType), PathfinderCache>();

        public PathfinderCache GetCache(PathfinderMapType mapType, PathfinderCacheType cacheType)
        {
            return _caches.TryGetValue((mapType, cacheType), out var cache) ? cache : default;
        }

        public void SetCache(PathfinderMapType mapType, PathfinderCacheType cacheType, PathfinderCache cache)
        {
            _caches[(mapType, cacheType)] = cache;
        }
    }
}
