// Stand-in for Unity.Mathematics int2: a 2-component integer vector (grid points); == and != give a bool2.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public static implicit operator int2(UnityEngine.Vector2Int v) => new int2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2Int(int2 v) => new UnityEngine.Vector2Int(v.x, v.y);

        public int x;
        public int y;

        public static readonly int2 zero;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);

        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator ==(int2 a, int b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator !=(int2 a, int b) => new bool2(a.x != b, a.y != b);

        public bool Equals(int2 other) => x == other.x && y == other.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        /// <summary>
        /// Unity.Mathematics hashes with math.hash, so hash values differ from Unity's; equal
        /// vectors still hash alike.
        /// </summary>
        public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663);
        public override string ToString() => "int2(" + x + ", " + y + ")";
    }
}
