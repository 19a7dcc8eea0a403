// Stand-in for the tween library's static entry points: generic value tweens, sequences, virtual tweens and kill/complete by target.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Create<float, float, FloatOptions>(getter, setter, endValue, duration, null, v => v, (t, p) => LerpFloat(t.startValue, t.endValue, p, t.plugOptions.snapping));
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Create<int, int, NoOptions>(getter, setter, endValue, duration, null, v => v, (t, p) => (int)MathF.Round(t.startValue + (t.endValue - t.startValue) * p));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Create<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, null, v => v, (t, p) => LerpVector2(t.startValue, t.endValue, p, t.plugOptions.snapping));
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, null, v => v, (t, p) => LerpVector3(t.startValue, t.endValue, p, t.plugOptions.snapping));
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Create<Color, Color, ColorOptions>(getter, setter, endValue, duration, null, v => v, EvaluateColor);
        }

        // A tween with no getter: the setter receives values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return To(() => startValue, setter, endValue, duration);
        }

        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        /// <summary>
        /// Kill, Complete and IsTweening in this stub match only a tween's target by reference. The
        /// library's versions also match an id set with SetId.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.Snapshot())
            {
                if (tween.active && ReferenceEquals(tween.target, targetOrId))
                {
                    tween.DoKill(complete);
                    count++;
                }
            }

            return count;
        }

        public static int KillAll(bool complete = false)
        {
            Tween[] tweens = TweenManager.Snapshot();
            foreach (Tween tween in tweens)
            {
                tween.DoKill(complete);
            }

            return tweens.Length;
        }

        public static int Complete(object targetOrId)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.Snapshot())
            {
                if (tween.active && !tween.isComplete && tween.loops >= 0 && ReferenceEquals(tween.target, targetOrId))
                {
                    tween.DoComplete();
                    count++;
                }
            }

            return count;
        }

        public static bool IsTweening(object targetOrId)
        {
            foreach (Tween tween in TweenManager.Snapshot())
            {
                if (tween.active && ReferenceEquals(tween.target, targetOrId))
                {
                    return true;
                }
            }

            return false;
        }

        internal static TweenerCore<T1, T2, TOptions> Create<T1, T2, TOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, object target, Func<T1, T2> read, Func<TweenerCore<T1, T2, TOptions>, float, T1> evaluate) where TOptions : struct
        {
            TweenerCore<T1, T2, TOptions> tween = new TweenerCore<T1, T2, TOptions>
            {
                getter = getter,
                setter = setter,
                endValue = endValue,
                duration = Math.Max(0f, duration),
                target = target,
                read = read,
                evaluate = evaluate
            };
            TweenManager.Add(tween);
            return tween;
        }

        internal static float LerpFloat(float from, float to, float progress, bool snapping)
        {
            float value = from + (to - from) * progress;
            return snapping ? MathF.Round(value) : value;
        }

        internal static Vector2 LerpVector2(Vector2 from, Vector2 to, float progress, bool snapping)
        {
            return new Vector2(LerpFloat(from.x, to.x, progress, snapping), LerpFloat(from.y, to.y, progress, snapping));
        }

        internal static Vector3 LerpVector3(Vector3 from, Vector3 to, float progress, bool snapping)
        {
            return new Vector3(LerpFloat(from.x, to.x, progress, snapping), LerpFloat(from.y, to.y, progress, snapping), LerpFloat(from.z, to.z, progress, snapping));
        }

        // Alpha-only colour tweens keep the live RGB so other code may still tint the colour.
        internal static Color EvaluateColor(TweenerCore<Color, Color, ColorOptions> tween, float progress)
        {
            Color from = tween.startValue;
            Color to = tween.endValue;
            float alpha = LerpFloat(from.a, to.a, progress, false);
            if (tween.plugOptions.alphaOnly)
            {
                Color current = tween.getter();
                return new Color(current.r, current.g, current.b, alpha);
            }

            return new Color(LerpFloat(from.r, to.r, progress, false), LerpFloat(from.g, to.g, progress, false), LerpFloat(from.b, to.b, progress, false), alpha);
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return DOTween.To(value => onVirtualUpdate(value), from, to, duration);
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
        }
    }
}
