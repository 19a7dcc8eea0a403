// Stand-in for the engine's Gradient: colour and alpha keys over 0..1, blended or stepped when evaluated.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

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

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set => _colorKeys = Sorted(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set => _alphaKeys = Sorted(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            T[] copy = keys != null ? (T[])keys.Clone() : new T[0];
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (_colorKeys.Length > 0)
            {
                int i = Segment(_colorKeys.Length, k => _colorKeys[k].time, time, out float t);
                c = Color.LerpUnclamped(_colorKeys[i].color, _colorKeys[Math.Min(i + 1, _colorKeys.Length - 1)].color, t);
            }
            if (_alphaKeys.Length > 0)
            {
                int i = Segment(_alphaKeys.Length, k => _alphaKeys[k].time, time, out float t);
                c.a = Mathf.LerpUnclamped(_alphaKeys[i].alpha, _alphaKeys[Math.Min(i + 1, _alphaKeys.Length - 1)].alpha, t);
            }
            else
            {
                c.a = 1f;
            }
            return c;
        }

        // Finds the key at or before time and the blend factor towards the next key.
        private int Segment(int count, Func<int, float> keyTime, float time, out float t)
        {
            t = 0f;
            if (time <= keyTime(0))
            {
                return 0;
            }
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = keyTime(i);
                float t1 = keyTime(i + 1);
                if (time < t1)
                {
                    if (mode == GradientMode.Fixed)
                    {
                        // A fixed gradient takes the colour of the next key.
                        t = 1f;
                    }
                    else
                    {
                        t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    }
                    return i;
                }
            }
            return count - 1;
        }
    }
}
