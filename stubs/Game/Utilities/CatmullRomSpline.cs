// Stand-in for the game toolkit's Catmull-Rom splines: smooth curves through control points, baked into samples and evaluated over 0..1.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

namespace Fennelia.Utilities
{
    public class CatmullRomSpline2D
    {
        private readonly CatmullRomCurve _curve;

        public CatmullRomSpline2D(IEnumerable<float2> points, float resolution)
        {
            _curve = new CatmullRomCurve(points.Select(p => new[] { p.x, p.y }), resolution);
        }

        public float2 Evaluate(float t)
        {
            float[] v = _curve.Evaluate(t);
            return new float2(v[0], v[1]);
        }
    }

    public class CatmullRomSpline3D
    {
        private readonly CatmullRomCurve _curve;

        public CatmullRomSpline3D(IEnumerable<float3> points, float resolution)
        {
            _curve = new CatmullRomCurve(points.Select(p => new[] { p.x, p.y, p.z }), resolution);
        }

        public float3 Evaluate(float t)
        {
            float[] v = _curve.Evaluate(t);
            return new float3(v[0], v[1], v[2]);
        }
    }

    public class CatmullRomSpline4D
    {
        private readonly CatmullRomCurve _curve;

        public CatmullRomSpline4D(IEnumerable<float4> points, float resolution)
        {
            _curve = new CatmullRomCurve(points.Select(p => new[] { p.x, p.y, p.z, p.w }), resolution);
        }

        public float4 Evaluate(float t)
        {
            float[] v = _curve.Evaluate(t);
            return new float4(v[0], v[1], v[2], v[3]);
        }
    }

    // Uniform Catmull-Rom through every point, ends clamped by repeating the end points: t runs
    // from 0 at the first point to 1 at the last, each segment taking an equal share. The curve is
    // baked into at least `resolution` samples and evaluated between them.
    internal sealed class CatmullRomCurve
    {
        private readonly float[][] _samples;

        public CatmullRomCurve(IEnumerable<float[]> points, float resolution)
        {
            float[][] controlPoints = points.ToArray();
            if (controlPoints.Length <= 1)
            {
                _samples = new[] { controlPoints.Length == 1 ? controlPoints[0] : new float[4] };
                return;
            }

            int segments = controlPoints.Length - 1;
            int intervals = Math.Max(segments, (int)Math.Ceiling(resolution));
            _samples = new float[intervals + 1][];
            for (int i = 0; i <= intervals; i++)
            {
                _samples[i] = EvaluateSegment(controlPoints, segments * (float)i / intervals);
            }
        }

        public float[] Evaluate(float t)
        {
            int intervals = _samples.Length - 1;
            if (intervals == 0)
            {
                return _samples[0];
            }

            float position = Math.Clamp(t, 0f, 1f) * intervals;
            int index = Math.Min((int)position, intervals - 1);
            float blend = position - index;
            float[] a = _samples[index];
            float[] b = _samples[index + 1];
            float[] result = new float[a.Length];
            for (int d = 0; d < a.Length; d++)
            {
                result[d] = a[d] + (b[d] - a[d]) * blend;
            }

            return result;
        }

        // parameter runs from 0 to the segment count; its whole part picks the segment.
        private static float[] EvaluateSegment(float[][] points, float parameter)
        {
            int count = points.Length;
            int segment = Math.Min((int)Math.Floor(parameter), count - 2);
            float u = parameter - segment;
            float[] p0 = points[Math.Max(segment - 1, 0)];
            float[] p1 = points[segment];
            float[] p2 = points[segment + 1];
            float[] p3 = points[Math.Min(segment + 2, count - 1)];
            float u2 = u * u;
            float u3 = u2 * u;

            float[] result = new float[p1.Length];
            for (int d = 0; d < p1.Length; d++)
            {
                result[d] = 0.5f * (2f * p1[d]
                                    + (p2[d] - p0[d]) * u
                                    + (2f * p0[d] - 5f * p1[d] + 4f * p2[d] - p3[d]) * u2
                                    + (3f * p1[d] - p0[d] - 3f * p2[d] + p3[d]) * u3);
            }

            return result;
        }
    }
}
