/*
 * Keeps a map from grid coordinates to render entries (a material plus point data) that terrain
 * grid drawing reads through GetGrid. A coordinate with no entry returns one shared entry of type
 * None. The public Set converts the origin and each coordinate to world space through the injected
 * converter. It can skip interior cells, and it overwrites any entry already stored for a
 * coordinate. After a batch is written, OnPositionChanged receives the coordinates that were
 * passed in. Initialize and Refresh only raise OnReload, and Clear empties the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using SongsOfConquest.Client.Grid;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureGridProvider : ICartographyGridProvider, IInitializable, IGridTerrainRenderer
    {
        public Action OnReload { get; set; }
        public Action<int2[]> OnPositionChanged { get; set; }
        
        private readonly Dictionary<int2, GridEntry> _points = new();
        private ICartographyConverter _converter;

        [Inject]
        public AdventureGridProvider(ICartographyConverter converter)
        {
            _converter = converter;
        }

        /// <summary>
        /// Shared fallback for every unset coordinate, with a null material and type None.
        /// </summary>
        private static readonly GridEntry _noGrid = new GridEntry { material = null, point = new GridPoint { Type = GridType.None } };
        public GridEntry GetGrid(int2 point)
        {
            if (!_points.ContainsKey(point))
            {
                return _noGrid;
            }
            return _points[point];
        }

        public void Initialize()
        {
            OnReload?.Invoke();
        }

        public void Clear()
        {
            _points.Clear();
        }

        /// <summary>
        /// Passes settings.color as the colour, so the colour chosen in the other overload is
        /// settings.color whether or not override is allowed.
        /// </summary>
        public void Set(int2 origin, int2[] points, GridTerrainSettings settings)
        {
            Set(origin, points, settings, settings.color);
        }

        public void Set(int2 origin, int2[] points, GridTerrainSettings settings, Color color)
        {
            // Disabled settings write nothing and raise no OnPositionChanged.
            if (!settings.enabled)
            {
                return;
            }
            
            color = settings.allowColorOverride ? color : settings.color;
            var originWldPoint = _converter.PointToWorld(origin);
            // worldPoints is read with the same index as points, so the converter must return one
            // position per input point, in the same order.
            var worldPoints = _converter.PointsToWorldWithRestriction(points, settings.restriction);
            for (var i = 0; i < points.Length; i++)
            {
                var point = points[i];
                if (!CanDraw(points, point, settings.fillType))
                {
                    continue;
                }
                Set(point, originWldPoint, worldPoints[i], settings.type, settings.blend, color, settings.scale, settings.secondaryScale, settings.alphaModifier, settings.groundOffset, settings.material);
            }
            // Raised with the whole input array, including cells that CanDraw skipped.
            OnPositionChanged?.SafeInvoke(points);
        }

        public void Refresh()
        {
            OnReload?.Invoke();
        }

        private void Set(int2 point, float3 worldOrigin, float3 worldPoint, GridType type, GridBlend blend, Color color, float scale, float secondaryScale, float alphaModifier, float groundOffset, Material material)
        {
            var entry = new GridEntry
            {
                material = material,
                point = new GridPoint { Type = type, Blend = blend, Color = color, WorldPosition = worldPoint, WorldOrigin = worldOrigin, scale = scale, secondaryScale = secondaryScale, alphaModifier = alphaModifier, groundOffset = groundOffset}
            };
            
            // A later write for the same coordinate replaces the earlier entry.
            if (_points.ContainsKey(point))
            {
                _points[point] = entry;
            }
            else
            {
                _points.Add(point, entry);
            }
        }


        /// <summary>
        /// For any fill type except All, a cell is drawn only if at least one neighbour lies
        /// outside the batch, so only the border is kept. In a solid 3x3 block, the centre cell has
        /// every neighbour inside and is skipped. Membership is a linear scan of points for each
        /// neighbour.
        /// </summary>
        private bool CanDraw(int2[] points, int2 point, GridTerrainType type)
        {
            if (type == GridTerrainType.All)
            {
                return true;
            }

            var neighbours = _converter.NeighbouringPoints(point);
            for (var c = 0; c < neighbours.Length; c++)
            {
                var neighbour = neighbours[c];
                // Neighbours equal to (0,0) are never tested, so a cell whose only outside
                // neighbours are (0,0) counts as interior.
                if (math.all(neighbour == int2.zero))
                {
                    continue;
                }
                if (!points.Contains(neighbour))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
