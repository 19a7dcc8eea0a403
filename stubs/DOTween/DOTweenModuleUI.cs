// Stand-in for the tween library's UI module: fade, colour, anchor and size tweens for canvas groups, graphics and rect transforms.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.alpha, a => target.alpha = a, endValue, duration, target, v => v,
                (t, p) => DOTween.LerpFloat(t.startValue, t.endValue, p, false));
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> tween = DOTween.Create<Color, Color, ColorOptions>(() => target.color, c => target.color = c, new Color(0f, 0f, 0f, endValue), duration, target, v => v, DOTween.EvaluateColor);
            tween.plugOptions.alphaOnly = true;
            return tween;
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Create<Color, Color, ColorOptions>(() => target.color, c => target.color = c, endValue, duration, target, v => v, DOTween.EvaluateColor);
        }

        /// <summary>
        /// Takes no snapping argument, unlike DOTween's DOAnchorPos, DOAnchorPosX, DOAnchorPosY and
        /// DOSizeDelta, whose optional snapping flag rounds the tweened values to whole numbers;
        /// here snapping is read from the tween's plug options, which start with it off.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Vector(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return Axis(target, 0, endValue, duration);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Axis(target, 1, endValue, duration);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return Vector(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, target);
        }

        private static TweenerCore<Vector2, Vector2, VectorOptions> Vector(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, object target)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, target, v => v,
                (t, p) => DOTween.LerpVector2(t.startValue, t.endValue, p, t.plugOptions.snapping));
        }

        // Tweens one anchored-position component; the other keeps its live value.
        private static TweenerCore<Vector2, Vector2, VectorOptions> Axis(RectTransform target, int axis, float endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition, v => target.anchoredPosition = v, new Vector2(endValue, endValue), duration, target, v => v,
                (t, p) =>
                {
                    Vector2 value = t.getter();
                    value[axis] = DOTween.LerpFloat(t.startValue[axis], t.endValue[axis], p, t.plugOptions.snapping);
                    return value;
                });
        }
    }
}
