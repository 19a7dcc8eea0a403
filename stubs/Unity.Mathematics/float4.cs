// Stand-in for Unity.Mathematics float4: a 4-component float vector (colours and min/max boxes).
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float2 xy => new float2(x, y);
        public float2 zw => new float2(z, w);

        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float a, float4 b) => new float4(a * b.x, a * b.y, a * b.z, a * b.w);

        /// <summary>
        /// NaN components compare equal here through float.Equals; Unity.Mathematics uses ==, where
        /// NaN equals nothing.
        /// </summary>
        public bool Equals(float4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        /// <summary>
        /// Unity formats with the current culture instead.
        /// </summary>
        public override string ToString()
        {
            IFormatProvider p = CultureInfo.InvariantCulture;
            return "float4(" + x.ToString(p) + "f, " + y.ToString(p) + "f, " + z.ToString(p) + "f, " + w.ToString(p) + "f)";
        }
    }
}
