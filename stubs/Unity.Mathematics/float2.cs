// Stand-in for Unity.Mathematics float2: a 2-component float vector, convertible to and from the engine's Vector2.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    /// <summary>
    /// Only a few arithmetic operators are defined here. Unity.Mathematics float2 also has
    /// component-wise comparisons returning bool2, unary minus, division by a float2, and swizzle
    /// properties.
    /// </summary>
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator float2(UnityEngine.Vector2 v) => new float2(v.x, v.y);
        public static implicit operator UnityEngine.Vector2(float2 v) => new UnityEngine.Vector2(v.x, v.y);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);
        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);

        public bool Equals(float2 other) => x.Equals(other.x) && y.Equals(other.y);
        public override bool Equals(object o) => o is float2 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);

        public override string ToString()
        {
            IFormatProvider p = CultureInfo.InvariantCulture;
            return "float2(" + x.ToString(p) + "f, " + y.ToString(p) + "f)";
        }
    }
}
