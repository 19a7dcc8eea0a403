// Stand-in for the engine's Gradient: colour and alpha keys over 0..1, blended linearly when evaluated.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // A new gradient is opaque white, as in the engine.
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colorKeys = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
            _alphaKeys = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// Always blends linearly between neighbouring keys; Unity's Gradient also has a fixed mode
        /// that holds each key's colour, which this stub does not offer.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (_colorKeys.Length > 0)
            {
                int i = Segment(_colorKeys.Length, k => _colorKeys[k].time, time, out float t);
                c = Color.Lerp(_colorKeys[i].color, _colorKeys[Math.Min(i + 1, _colorKeys.Length - 1)].color, t);
            }
            c.a = 1f;
            if (_alphaKeys.Length > 0)
            {
                int i = Segment(_alphaKeys.Length, k => _alphaKeys[k].time, time, out float t);
                c.a = Mathf.Lerp(_alphaKeys[i].alpha, _alphaKeys[Math.Min(i + 1, _alphaKeys.Length - 1)].alpha, t);
            }
            return c;
        }

        // Finds the key at or before time and the blend factor towards the next key.
        private static int Segment(int count, Func<int, float> keyTime, float time, out float t)
        {
            t = 0f;
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = keyTime(i);
                float t1 = keyTime(i + 1);
                if (time <= t0)
                {
                    return i;
                }
                if (time < t1)
                {
                    t = (time - t0) / (t1 - t0);
                    return i;
                }
            }
            return count - 1;
        }
    }
}
