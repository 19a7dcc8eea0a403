// Stand-in for Unity.Mathematics bool2: the per-component result of comparing 2-component vectors.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Lacks the component-wise operators that Unity.Mathematics bool2 defines.
    /// </summary>
    [Serializable]
    public struct bool2 : IEquatable<bool2>
    {
        public bool x;
        public bool y;

        public bool2(bool x, bool y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(bool2 other) => x == other.x && y == other.y;
        public override bool Equals(object o) => o is bool2 v && Equals(v);
        public override int GetHashCode() => (x ? 1 : 0) | (y ? 2 : 0);
        public override string ToString() => "bool2(" + (x ? "true" : "false") + ", " + (y ? "true" : "false") + ")";
    }
}
