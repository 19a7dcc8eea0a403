/*
 * Adapts GridRangeSettings to the range library. Set resolves the color and forwards the settings
 * to a RangedRenderer, while IsPointInArea asks a separate RangedArea that draws nothing; Clear
 * and Dispose reach only the renderer.
 */
using System;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Unity.Mathematics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SongsOfConquest.Client.Grid
{
    public class GridRangeRenderer : IGridRangeRenderer, IDisposable
    {
        private readonly Range.IRangedRenderer _renderer;
        private readonly Range.IRangedArea _rangedArea;

        public GridRangeRenderer(ICartographyConverter converter, IPathfinderCacheProvider cacheProvider)
        {
            _renderer = new Range.RangedRenderer(converter, cacheProvider);
            _rangedArea = new Range.RangedArea(converter);
        }

        public void Clear()
        {
            _renderer.Clear();
        }

        public void Set(int2 origin, int2[] points, GridRangeSettings settings)
        {
            // Passing settings.color as the override means this overload always draws with the
            // configured color, whatever allowColorOverride says.
            Set(origin, points, settings, settings.color);
        }

        public void Set(int2 origin, int2[] points, GridRangeSettings settings, Color color)
        {
            // Disabled settings add nothing, so the color argument is ignored.
            if (!settings.enabled)
            {
                return;
            }

            // The caller's color is used only when the settings allow an override; otherwise the
            // configured color is used.
            color = settings.allowColorOverride ? color : settings.color;

            _renderer.Add(origin, points, settings.material, color,
                settings.restriction, settings.layer, settings.castShadows, settings.thickness, 
                settings.useCurve, settings.curveStrength, settings.curveResolution, 
                settings.onlyMainLoop, settings.hideOutsideOfMap, settings.useQuadratic, settings.quadraticCornerRadius,
                settings.heightOffset, settings.segmentThreshold);
        }

        public bool IsPointInArea(int2[] area, int2 point)
        {
            return _rangedArea.IsPointInArea(area, point);
        }

        public void Dispose()
        {
            _renderer.Dispose();
        }
    }
}
