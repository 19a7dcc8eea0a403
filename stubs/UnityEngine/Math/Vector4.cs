// Stand-in for the engine's Vector4: four floats (text margins as left, top, right, bottom).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Vector4, this stub has no constructor or operators, so its four fields are
    /// set one by one.
    /// </summary>
    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public bool Equals(Vector4 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Vector4 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString()
        {
            IFormatProvider p = CultureInfo.InvariantCulture.NumberFormat;
            return "(" + x.ToString("F2", p) + ", " + y.ToString("F2", p) + ", " + z.ToString("F2", p) + ", " + w.ToString("F2", p) + ")";
        }
    }
}
