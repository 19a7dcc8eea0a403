using System;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    /// <summary>
    /// The grid overlay of a map: highlights of each GridType over point sets, drawn by all the
    /// grid renderers at once.
    /// </summary>
    public interface IGrid
    {
        void Clear();
        void ClearRange();
        void Refresh();
        void Set(int2 point, GridType type);
        void Set(int2 point, GridType type, Color color);
        void Set(int2 origin, int2[] points, GridType type);
        void Set(int2 origin, int2[] points, GridType type, Color color);
        bool IsPointInArea(int2[] area, int2 point);
    }

    /// <summary>
    /// Draws grid highlights into the terrain; changes show after Refresh.
    /// </summary>
    public interface IGridTerrainRenderer
    {
        void Clear();
        void Refresh();
        void Set(int2 origin, int2[] points, GridTerrainSettings settings);
        void Set(int2 origin, int2[] points, GridTerrainSettings settings, Color color);
    }

    /// <summary>
    /// Tints the map tiles of a point set.
    /// </summary>
    public interface IGridTintRenderer
    {
        void Clear();
        void Set(int2 origin, int2[] points, GridTintSettings settings);
        void Set(int2 origin, int2[] points, GridTintSettings settings, Color color);
    }

    /// <summary>
    /// Whether a tint covers the whole point set or only its edge points.
    /// </summary>
    public enum GridTintType
    {
        Filled,
        Edges
    }

    /// <summary>
    /// Whether a terrain highlight covers every point or only the edge points.
    /// </summary>
    public enum GridTerrainType
    {
        All,
        Edges
    }

    /// <summary>
    /// Inspector settings for tinting map tiles.
    /// </summary>
    [Serializable]
    public class GridTintSettings
    {
        public bool enabled;
        public Color color = Color.white;
        /// <summary>
        /// When off, callers' override colours are ignored and color is always used.
        /// </summary>
        public bool allowColorOverride = true;
        public GridTintType type;
    }

    /// <summary>
    /// Inspector settings for the highlights drawn into the terrain.
    /// </summary>
    [Serializable]
    public class GridTerrainSettings
    {
        public bool enabled;
        public Material material;
        public GridType type;
        public GridBlend blend;
        public GridTerrainType fillType;
        public ElevationRestriction restriction;
        public Color color = Color.white;
        public bool allowColorOverride = true;
        public float scale = 1f;
        public float secondaryScale = 1f;
        public float alphaModifier = 1f;
        public float groundOffset;
    }
}
