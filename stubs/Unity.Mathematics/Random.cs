// Stand-in for Unity.Mathematics Random: a seeded xorshift generator of uints, floats and ints in a range.

namespace Unity.Mathematics
{
    // A small deterministic generator (xorshift), seeded by its caller.
    public struct Random
    {
        private uint _state;

        public Random(uint seed)
        {
            _state = seed == 0 ? 0x6E624EB7u : seed;
        }

        public uint NextUInt()
        {
            if (_state == 0)
            {
                _state = 0x6E624EB7u;
            }
            _state ^= _state << 13;
            _state ^= _state >> 17;
            _state ^= _state << 5;
            return _state;
        }

        public float NextFloat()
        {
            return (NextUInt() >> 8) * (1f / 16777216f);
        }

        public float NextFloat(float min, float max)
        {
            return min + NextFloat() * (max - min);
        }

        public int NextInt(int min, int max)
        {
            return max <= min ? min : min + (int)(NextUInt() % (uint)(max - min));
        }
    }
}
