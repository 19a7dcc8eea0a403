// Stand-in for the tween library's ease equations: maps linear progress (0..1) to eased progress.
using System;

namespace DG.Tweening.Core
{
    internal static class EaseFunctions
    {
        private const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutSine:
                    return MathF.Sin(t * MathF.PI * 0.5f);
                case Ease.InOutSine:
                    return (1f - MathF.Cos(t * MathF.PI)) * 0.5f;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                {
                    float u = 1f - t;
                    return 1f - u * u * u * u;
                }
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) * 0.5f : 1f - MathF.Pow(2f, 10f - 20f * t) * 0.5f;
                case Ease.OutCirc:
                    return MathF.Sqrt(MathF.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InBack:
                    return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f;
                }
                // Eases without a case here, such as InQuad, OutBounce or the elastic ones, fall
                // back to OutQuad in this stub. The library computes each one's own curve.
                default:
                    // OutQuad, which is also the library's default for tweeners.
                    return t * (2f - t);
            }
        }
    }
}
