// Stand-in for the tween library's chainable settings: ease, delay, loops, update mode, callbacks and sequence building.
using System;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.ease = ease;
            }

            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active)
            {
                t.target = target;
            }

            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.started && t.parent == null)
            {
                t.delay = Math.Max(0f, delay);
            }

            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t == null ? null : SetLoops(t, loops, t.loopType);
        }

        // -1 loops forever; 0 counts as a single play.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // A tween already nested in a sequence that has not started can still change its loops
            // here, although the sequence fixed its duration at insert; DOTween locks a tween once
            // it is nested and ignores this call.
            if (t != null && t.active && !t.started)
            {
                t.loops = loops < 0 ? -1 : Math.Max(1, loops);
                t.loopType = loopType;
            }

            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active)
            {
                t.isIndependentUpdate = isIndependentUpdate;
            }

            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onComplete = action;
            }

            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
            {
                t.onKill = action;
            }

            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.DoAppend(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s?.DoJoin(t);
            return s;
        }

        /// <summary>
        /// Intervals are added even to a started or inactive sequence in this stub, while DOTween
        /// refuses both.
        /// </summary>
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s?.DoAppendInterval(interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            s?.DoPrependInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            t?.DoKill(complete);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.parent == null && !t.isComplete)
            {
                t.isPlaying = true;
            }

            return t;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.isComplete;
        }
    }
}
