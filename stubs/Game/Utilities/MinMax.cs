// Stand-in for the game toolkit's range value: a lower and an upper bound, e.g. for a slider.
using System;

namespace Fennelia.Utilities
{
    [Serializable]
    public struct MinMax
    {
        public float min;
        public float max;
    }
}
