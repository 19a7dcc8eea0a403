/*
 * Declares a disposable renderer for ranged areas. Each Add takes an origin, an area, a material
 * and a color, plus many line, curve, corner and visibility options. Clear is also provided.
 */
using System;

using Unity.Mathematics;

using UnityEngine;

using Fennelia.Cartography;

namespace SongsOfConquest.Client.Grid.Range
{
    public interface IRangedRenderer : IDisposable
    {
        void Add(int2 origin, int2[] area, Material material, Color color, ElevationRestriction elevationRestriction, int layer, bool castShadows, float thickness, bool useCurve, float curveStrength, float curveResolution, bool mainLoopOnly, bool hideOutsideOfMap, bool useQuadratic, float quadraticCornerRadius, float heightOffset, int segmentThreshold);
        void Clear();
    }
}
