// Stand-in for the tween library's Tween and Tweener: timing, delay, loops, callbacks and lifetime shared by tweens and sequences.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal object target;
        internal Ease ease;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool isIndependentUpdate;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool started;
        internal Sequence parent;
        internal float sequenceStart;
        private float _delayElapsed;
        private float _elapsed;

        internal Tween()
        {
        }

        public bool active { get; internal set; } = true;

        // Length of all loops; infinite loops never end.
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        internal abstract void Startup();

        internal abstract void Render(int loop, float position);

        internal abstract bool HasDeadTarget();

        // Called once per frame by the manager for root tweens.
        internal void Advance(float deltaTime)
        {
            if (!isPlaying)
            {
                return;
            }

            if (_delayElapsed < delay)
            {
                _delayElapsed += deltaTime;
                if (_delayElapsed < delay)
                {
                    return;
                }

                deltaTime = _delayElapsed - delay;
                _delayElapsed = delay;
            }

            MoveTo(_elapsed + deltaTime);
        }

        // Places the tween at a time since its start (delay excluded): renders the value and handles completion.
        internal void MoveTo(float elapsed)
        {
            if (!started)
            {
                started = true;
                Startup();
            }

            float full = FullDuration;
            _elapsed = Math.Clamp(elapsed, 0f, full);
            int loop;
            float position;
            if (duration <= 0f)
            {
                loop = Math.Max(loops, 1) - 1;
                position = 0f;
            }
            else
            {
                loop = (int)(_elapsed / duration);
                position = _elapsed - loop * duration;
                if (loops >= 0 && loop >= loops)
                {
                    loop = loops - 1;
                    position = duration;
                }
            }

            Render(loop, position);

            bool done = loops >= 0 && _elapsed >= full;
            if (!done)
            {
                isComplete = false;
                return;
            }

            if (isComplete)
            {
                return;
            }

            // Nested tweens stay alive for their sequence; root tweens stop and are killed.
            isComplete = true;
            isPlaying = parent != null;
            Invoke(onComplete);
            DoKill(false);
        }

        // Eased progress of one loop, flipped on the way back of a yoyo.
        internal float LoopProgress(int loop, float position)
        {
            float t = duration > 0f ? position / duration : 1f;
            if (loopType == LoopType.Yoyo && (loop & 1) == 1)
            {
                t = 1f - t;
            }

            return EaseFunctions.Evaluate(ease, t);
        }

        internal void DoComplete()
        {
            if (!active || parent != null || loops < 0 || isComplete)
            {
                return;
            }

            _delayElapsed = delay;
            MoveTo(FullDuration);
        }

        internal void DoKill(bool complete)
        {
            if (!active || parent != null)
            {
                return;
            }

            if (complete)
            {
                DoComplete();
                if (!active)
                {
                    return;
                }
            }

            TweenManager.Remove(this);
            Despawn(true);
        }

        internal virtual void Despawn(bool withCallbacks)
        {
            active = false;
            isPlaying = false;
            if (withCallbacks)
            {
                Invoke(onKill);
            }
        }

        internal static bool IsDead(object target)
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            // Callback exceptions are always caught here and logged as errors, while DOTween
            // catches them only in safe mode and logs a warning.
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            ease = Ease.OutQuad;
        }

        internal abstract void Apply(float progress);

        internal override void Render(int loop, float position)
        {
            float progress = LoopProgress(loop, position);
            if (loopType == LoopType.Incremental)
            {
                progress += loop;
            }

            Apply(progress);
        }

        internal override bool HasDeadTarget()
        {
            return IsDead(target);
        }
    }
}
