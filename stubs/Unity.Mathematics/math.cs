// Stand-in for Unity.Mathematics math: the scalar and vector helper functions the game calls.
#pragma warning disable CS8981
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static float2 float2(float x, float y) => new float2(x, y);

        public static float abs(float x) => Math.Abs(x);

        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => Math.Min(a, b);

        // Per component max(a, min(b, x)), so a wins when a > b, as in the library.
        public static float2 clamp(float2 x, float2 a, float2 b)
        {
            return new float2(Math.Max(a.x, Math.Min(b.x, x.x)), Math.Max(a.y, Math.Min(b.y, x.y)));
        }

        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);
        public static float4 lerp(float4 x, float4 y, float s) => x + s * (y - x);

        public static float distance(float2 a, float2 b)
        {
            float2 d = b - a;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y);
        }

        public static float distance(float3 a, float3 b)
        {
            float3 d = b - a;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static bool any(int2 v) => v.x != 0 || v.y != 0;
        public static bool all(bool2 v) => v.x && v.y;
    }
}
