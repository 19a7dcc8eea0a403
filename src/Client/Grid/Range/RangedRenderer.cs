/*
 * Turns tile areas into world-space LineRenderer outlines. Add filters the area and samples each
 * tile's elevation from the grid pathfinder cache when a restriction is given. It then runs
 * FindEdgesJob, runs CreateLoopsJob chained after it, and makes one closed line object per
 * resulting loop. Dispose clears the outlines and also destroys their parent object.
 */
using System.Collections.Generic;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Grid.Range
{
    /// <summary>
    /// Draws range outlines as closed line loops along the tile borders of each area, kept under
    /// one parent object until Clear. The corners are drawn square; the curve and quadratic
    /// options and the segment threshold are not applied.
    /// </summary>
    public class RangedRenderer : IRangedRenderer
    {
        private readonly ICartographyConverter _converter;
        private readonly IPathfinderCacheProvider _cacheProvider;
        private readonly List<GameObject> _outlines = new List<GameObject>();
        private Transform _parent;

        public RangedRenderer(ICartographyConverter converter, IPathfinderCacheProvider cacheProvider)
        {
            _converter = converter;
            _cacheProvider = cacheProvider;
        }

        public void Add(int2 origin, int2[] area, Material material, Color color, ElevationRestriction elevationRestriction, int layer, bool castShadows, float thickness, bool useCurve, float curveStrength, float curveResolution, bool mainLoopOnly, bool hideOutsideOfMap, bool useQuadratic, float quadraticCornerRadius, float heightOffset, int segmentThreshold)
        {
            // Temp allocations are valid only briefly, which is why the jobs are completed and
            // every list is disposed before Add returns.
            var points = new NativeList<int2>(area.Length, Allocator.Temp);
            var elevations = new NativeList<sbyte>(area.Length, Allocator.Temp);
            // Without a restriction or a provider, the cache stays default. Every elevation is
            // then 0, and the edge job is told not to add elevation.
            PathfinderCache cache = elevationRestriction != ElevationRestriction.None && _cacheProvider != null
                ? _cacheProvider.GetCache(PathfinderMapType.Grid, PathfinderCacheType.Default)
                : default;
            foreach (int2 point in area)
            {
                // Points and elevations are added together, so the two lists stay index-aligned
                // for the edge job.
                if (hideOutsideOfMap && !_converter.IsWithinMap(point))
                {
                    continue;
                }
                points.Add(point);
                elevations.Add(GetElevation(cache, point));
            }

            var edges = new NativeList<Edge>(Allocator.Temp);
            var loopPoints = new NativeList<float3>(Allocator.Temp);
            var loopSegments = new NativeList<int2>(Allocator.Temp);
            // The loop job is scheduled to depend on the edge job, and Complete blocks until both
            // have run, so the results can be read below.
            JobHandle edgesHandle = new FindEdgesJob
            {
                area = points,
                translator = _converter.Translator,
                edges = edges,
                addElevation = cache.isValid,
                pointElevation = elevations
            }.Schedule();
            new CreateLoopsJob
            {
                translator = _converter.Translator,
                edges = edges,
                loopPoints = loopPoints,
                loopSegments = loopSegments,
                mainLoopOnly = mainLoopOnly
            }.Schedule(edgesHandle).Complete();

            // Each segment gives a start index into loopPoints in x and a point count in y.
            // Example: (10, 4) uses points 10 to 13, plus a copy of the first point, for 5
            // positions.
            for (int i = 0; i < loopSegments.Length; i++)
            {
                int2 segment = loopSegments[i];
                var positions = new Vector3[segment.y + 1];
                for (int j = 0; j < segment.y; j++)
                {
                    float3 p = loopPoints[segment.x + j];
                    // heightOffset raises every point by the same amount in world units.
                    positions[j] = new Vector3(p.x, p.y + heightOffset, p.z);
                }
                // Repeating the first point closes the loop.
                positions[segment.y] = positions[0];
                _outlines.Add(CreateOutline(positions, material, color, layer, castShadows, thickness));
            }

            points.Dispose();
            elevations.Dispose();
            edges.Dispose();
            loopPoints.Dispose();
            loopSegments.Dispose();
        }

        public void Clear()
        {
            foreach (GameObject outline in _outlines)
            {
                // Unity's null check also skips outlines already destroyed elsewhere.
                if (outline != null)
                {
                    Object.Destroy(outline);
                }
            }
            _outlines.Clear();
        }

        public void Dispose()
        {
            Clear();
            if (_parent != null)
            {
                Object.Destroy(_parent.gameObject);
                _parent = null;
            }
        }

        private GameObject CreateOutline(Vector3[] positions, Material material, Color color, int layer, bool castShadows, float thickness)
        {
            if (_parent == null)
            {
                // The parent is created on the first outline and reused until Dispose destroys it.
                _parent = new GameObject("RangedRenderer").transform;
            }

            var gameObject = new GameObject("Range Outline");
            gameObject.transform.SetParent(_parent);
            gameObject.layer = layer;
            var line = gameObject.AddComponent<LineRenderer>();
            // World-space points mean the parent's transform does not move the line.
            line.useWorldSpace = true;
            line.sharedMaterial = material;
            line.shadowCastingMode = castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            line.startWidth = line.endWidth = thickness;
            var gradient = new Gradient();
            // With a single colour key and a single alpha key, the line has the same colour along
            // its whole length.
            gradient.SetKeys(new[] { new GradientColorKey(color, 0f) }, new[] { new GradientAlphaKey(color.a, 0f) });
            line.colorGradient = gradient;
            line.positionCount = positions.Length;
            line.SetPositions(positions);
            return gameObject;
        }

        private static sbyte GetElevation(PathfinderCache cache, int2 point)
        {
            // An invalid cache or a point outside its bounds gives elevation 0 instead of reading
            // past the array.
            if (!cache.isValid || point.x < 0 || point.y < 0 || point.x >= cache.size.x || point.y >= cache.size.y)
            {
                return 0;
            }
            // The cache array is row-major, with size.x as the stride.
            return cache.Array[point.y * cache.size.x + point.x].elevation;
        }
    }
}
