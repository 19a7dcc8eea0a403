// Stand-in for Unity.Mathematics float3: a 3-component float vector, convertible to and from the engine's Vector3.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);

        /// <summary>
        /// NaN components compare equal here through float.Equals; Unity.Mathematics uses ==, where
        /// NaN equals nothing.
        /// </summary>
        public bool Equals(float3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override bool Equals(object o) => o is float3 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

        /// <summary>
        /// Unity formats with the current culture instead.
        /// </summary>
        public override string ToString()
        {
            IFormatProvider p = CultureInfo.InvariantCulture;
            return "float3(" + x.ToString(p) + "f, " + y.ToString(p) + "f, " + z.ToString(p) + "f)";
        }
    }
}
