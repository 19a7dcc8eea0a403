using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    /// <summary>
    /// Draws range outlines on the grid. Points are offsets from the origin: origin 4,3 with offset
    /// 1,0 covers tile 5,3.
    /// </summary>
    public interface IGridRangeRenderer
    {
        /// <summary>
        /// This should be called before Set.
        /// The grid maintains a list of defaults to use for rendering a range.
        /// There may already be defaults from previous settings that should be cleared.
        /// </summary>
        void Clear();

        /// <summary>
        /// Sets the ranged area with the default color.
        /// </summary>
        /// <param name="origin">
        /// The area is centered around this origin.
        /// So if the origin is 4,3, then the center point of the area will be 4,3.
        /// </param>
        /// <param name="points">
        /// The area you want rendered, defined by a set of offsets.
        /// Allows you to render any shape you want.
        /// </param>
        /// <param name="settings">
        /// Controls how the grid will look.
        /// </param>
        void Set(int2 origin, int2[] points, GridRangeSettings settings);

        /// <summary>
        /// Sets the ranged area with a specified color.
        /// </summary>
        /// <param name="origin">
        /// The area is centered around this origin.
        /// So if the origin is 4,3, then the center point of the area will be 4,3.
        /// </param>
        /// <param name="points">
        /// The area you want rendered, defined by a set of offsets.
        /// Allows you to render any shape you want.
        /// </param>
        /// <param name="settings">
        /// Controls how the grid will look.
        /// </param>
        /// <param name="color">
        /// Used to tint the rendered range.
        /// </param>
        void Set(int2 origin, int2[] points, GridRangeSettings settings, Color color);

        /// <summary>
        /// Determines if a point is within an area.
        /// </summary>
        /// <param name="area">
        /// Area to check.
        /// Is an array of offsets.
        /// </param>
        /// <param name="point">
        /// Point to check for inclusion.
        /// This is not an offset, it's a real point.
        /// </param>
        /// <returns>True if the area... contains the point.</returns>
        bool IsPointInArea(int2[] area, int2 point);
    }
}
