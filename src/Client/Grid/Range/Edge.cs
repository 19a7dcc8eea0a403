/*
 * Holds a 3D segment from start to end together with its grid point.
 */
using Unity.Mathematics;

namespace SongsOfConquest.Client.Grid.Range
{
    public struct Edge
    {
        public float3 start;
        public float3 end;
        public int2 point;
    }
}
