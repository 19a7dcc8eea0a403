/*
 * Declares grid sprite rendering from an origin and points, with an overload that adds a tint
 * color, plus clearing.
 */
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    public interface IGridSpriteRenderer
    {
        void Clear();
        void Set(int2 origin, int2[] points, GridSpriteSettings settings);
        void Set(int2 origin, int2[] points, GridSpriteSettings settings, Color color);
    }
}
