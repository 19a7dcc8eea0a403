/*
 * Serializable per-type options for range outlines; GridRangeRenderer.Set checks enabled and
 * allowColorOverride itself and passes most of the other fields to the range library's Add call.
 */
using System;
using Fennelia.Cartography;
using Fennelia.Cartography.Internal.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    [Serializable]
    public class GridRangeSettings
    {
        public bool enabled;
        [SingleLayer]
        public int layer;
        public Material material;
        public bool castShadows;
        public ElevationRestriction restriction;
        public bool useQuadratic;

        [Header("Outline Settings")]
        public bool onlyMainLoop;
        public bool hideOutsideOfMap;

        /// <summary>
        /// Limits the editor slider to between -0.1 and 0.1.
        /// </summary>
        [Range(-0.1f, 0.1f)]
        public float heightOffset;
        public Color color = Color.white;
        public Color outerColor = Color.white;
        public Color innerColor = Color.white;
        public float thickness = 0.1f;
        public bool allowDrawingOnMapEdges = true;
        /// <summary>
        /// When false, colors passed to Grid.Set are ignored for the outline and color is used
        /// instead.
        /// </summary>
        public bool allowColorOverride = true;
        
        [Header("Curve Settings")]
        public bool useCurve = true;
        [Range(0, 1)]
        public float curveStrength = 0.25f;
        [Range(0, 50)]
        public float curveResolution = 10f;
        [Range(0, 100)] [Tooltip("Ignore segments shorter than this value")]
        public int segmentThreshold = 30;
        [Range(0, 0.5f)]
        public float quadraticCornerRadius = 0.25f;
    }
}
