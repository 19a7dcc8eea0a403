/*
 * Declares a disposable test of whether a point lies inside an area.
 */
using System;
using Unity.Mathematics;

namespace SongsOfConquest.Client.Grid.Range
{
    public interface IRangedArea : IDisposable
    {
        bool IsPointInArea(int2[] area, int2 point);
    }
}
