// Stand-in for the engine's AnimationCurve and Keyframe: keys joined by cubic Hermite segments, clamped outside the keys.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only time, value and the two tangents are kept, so Evaluate never weights the tangents;
    /// Unity's Keyframe also carries in and out weights and a weighted mode.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
            : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        // Kept sorted by time; serialized so that placeholders and clones carry the keys.
        [SerializeField] private Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = (Keyframe[])keys.Clone();
            Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
        }

        // Used by the serializer for an empty curve.
        public AnimationCurve()
        {
            _keys = new Keyframe[0];
        }

        public float Evaluate(float time)
        {
            int count = _keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            if (time >= _keys[count - 1].time)
            {
                return _keys[count - 1].value;
            }
            int i = 1;
            while (_keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = _keys[i - 1];
            Keyframe k1 = _keys[i];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                // An infinite tangent makes the segment a step.
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
