using System;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// The ground of the current map, tile by tile: its theme, water and decoration layers, and
    /// the tint colours drawn over it. Positions outside the map read as 0.
    /// </summary>
    public interface IMapManager
    {
        int Width { get; }
        int Height { get; }

        /// <summary>
        /// Raised with the tiles whose ground layers changed.
        /// </summary>
        Action<Vector2Int[]> OnChanged { get; set; }

        int GetTheme(Vector2Int position);
        int GetWater(Vector2Int position);
        int GetDecoration(Vector2Int position);

        void SetColor(Vector2Int position, float3 color);

        /// <summary>
        /// Pushes the tint colours set so far to the ground; immediate skips any blending.
        /// </summary>
        void Apply(bool immediate);
    }

    /// <summary>
    /// The ground of a map the size of the cartography context. No ground data is loaded here,
    /// so every layer reads 0 and never changes; tint colours are kept per tile, and with no
    /// ground renderer Apply has nothing to draw.
    /// </summary>
    public class MapManager : IMapManager
    {
        private readonly float3[,] _colors;

        public MapManager(ICartographyConverter converter)
        {
            Width = converter.WorldSize.x;
            Height = converter.WorldSize.y;
            _colors = new float3[Width, Height];
        }

        public int Width { get; }
        public int Height { get; }
        public Action<Vector2Int[]> OnChanged { get; set; }

        public int GetTheme(Vector2Int position) => 0;
        public int GetWater(Vector2Int position) => 0;
        public int GetDecoration(Vector2Int position) => 0;

        public void SetColor(Vector2Int position, float3 color)
        {
            if (Contains(position))
            {
                _colors[position.x, position.y] = color;
            }
        }

        public void Apply(bool immediate)
        {
        }

        private bool Contains(Vector2Int position)
        {
            return position.x >= 0 && position.y >= 0 && position.x < Width && position.y < Height;
        }
    }
}
