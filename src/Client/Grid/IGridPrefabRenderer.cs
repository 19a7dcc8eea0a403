/*
 * Declares setting grid prefabs from an origin, points and settings, and clearing them.
 */
using Unity.Mathematics;

namespace SongsOfConquest.Client.Grid
{
    public interface IGridPrefabRenderer
    {
        void Clear();
        void Set(int2 origin, int2[] points, GridPrefabSettings settings);
    }
}
