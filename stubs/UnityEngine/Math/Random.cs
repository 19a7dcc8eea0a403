// Stand-in for the engine's Random: a seedable global generator built on System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _generator = new System.Random();

        public static void InitState(int seed)
        {
            _generator = new System.Random(seed);
        }

        // A float in [0, 1], both ends included.
        public static float value => _generator.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // The maximum is excluded; with the bounds swapped the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return _generator.Next(minInclusive, maxExclusive);
            }
            if (minInclusive > maxExclusive)
            {
                return minInclusive - _generator.Next(0, minInclusive - maxExclusive);
            }
            return minInclusive;
        }
    }
}
