// Stand-in for the game toolkit's easing curves: fixed curves evaluated over 0..1.
using System;

namespace Fennelia.Utilities
{
    public static class Curves
    {
        public static class SineEaseOut
        {
            public static float Evaluate(float t)
            {
                t = Math.Clamp(t, 0f, 1f);
                return (float)Math.Sin(t * Math.PI * 0.5);
            }
        }
    }
}
