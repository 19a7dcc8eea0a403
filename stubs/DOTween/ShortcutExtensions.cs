// Stand-in for the tween library's Transform shortcuts: move, scale, rotate and punch tweens bound to a transform, plus kill by component.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(() => target.position, v => target.position = v, endValue, duration, target, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.position, v => target.position = v, 0, endValue, duration, target, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.position, v => target.position = v, 1, endValue, duration, target, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.localPosition, v => target.localPosition = v, 0, endValue, duration, target, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(() => target.localPosition, v => target.localPosition = v, 1, endValue, duration, target, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(() => target.localScale, v => target.localScale = v, endValue, duration, target, false);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rotation(() => target.rotation, q => target.rotation = q, endValue, duration, target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return Rotation(() => target.localRotation, q => target.localRotation = q, endValue, duration, target);
        }

        // Shakes the scale towards punch and back, vibrato times, ending where it started.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.Create<Vector3, Vector3, NoOptions>(() => target.localScale, v => target.localScale = v, punch, duration, target, v => v,
                (t, p) => t.startValue + t.endValue * Punch(p, vibrato, elasticity));
        }

        private static TweenerCore<Vector3, Vector3, VectorOptions> Vector(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target, bool snapping)
        {
            TweenerCore<Vector3, Vector3, VectorOptions> tween = DOTween.Create<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, target, v => v,
                (t, p) => DOTween.LerpVector3(t.startValue, t.endValue, p, t.plugOptions.snapping));
            tween.plugOptions.snapping = snapping;
            return tween;
        }

        // Tweens one component; the others keep their live values.
        private static TweenerCore<Vector3, Vector3, VectorOptions> Axis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, object target, bool snapping)
        {
            TweenerCore<Vector3, Vector3, VectorOptions> tween = DOTween.Create<Vector3, Vector3, VectorOptions>(getter, setter, new Vector3(endValue, endValue, endValue), duration, target, v => v,
                (t, p) =>
                {
                    Vector3 value = t.getter();
                    value[axis] = DOTween.LerpFloat(t.startValue[axis], t.endValue[axis], p, t.plugOptions.snapping);
                    return value;
                });
            tween.plugOptions.snapping = snapping;
            return tween;
        }

        // Euler tween taking the short way round on each axis.
        private static Tweener Rotation(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, object target)
        {
            return DOTween.Create<Quaternion, Vector3, NoOptions>(getter, setter, endValue, duration, target, q => q.eulerAngles,
                (t, p) =>
                {
                    Vector3 from = t.startValue;
                    Vector3 delta = new Vector3(Mathf.DeltaAngle(from.x, t.endValue.x), Mathf.DeltaAngle(from.y, t.endValue.y), Mathf.DeltaAngle(from.z, t.endValue.z));
                    return Quaternion.Euler(from + delta * p);
                });
        }

        // Decaying oscillation: positive half-waves reach the punch, negative ones are scaled by elasticity.
        private static float Punch(float progress, int vibrato, float elasticity)
        {
            if (progress <= 0f || progress >= 1f)
            {
                return 0f;
            }

            // The number of half-waves is vibrato whatever the duration, so a 2-second punch with
            // vibrato 10 swings 10 times in this stub, while DOTween scales the swings by
            // duration, as vibrato times duration.
            int halfWaves = Math.Max(1, vibrato);
            float phase = progress * halfWaves;
            int index = (int)phase;
            float amplitude = 1f - (float)index / halfWaves;
            float sign = (index & 1) == 0 ? 1f : -Mathf.Clamp01(elasticity);
            return sign * amplitude * MathF.Sin((phase - index) * MathF.PI);
        }
    }
}
