// Stand-in for the tween library's Sequence: a timeline of nested tweens and intervals that plays, loops and ends as one tween.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private List<Tween> _children = new List<Tween>();
        private float _lastInsertTime;
        private int _lastLoop;
        private float _lastTime;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        // Nested tweens leave the manager and are driven by this timeline; their delay shifts their slot.
        internal void DoInsert(float atPosition, Tween tween)
        {
            // Rejected inserts return silently in this stub, whereas DOTween logs a warning when
            // the sequence has started or the tween is inactive or already nested.
            if (tween == null || !tween.active || tween.parent != null || tween == this || started)
            {
                return;
            }

            TweenManager.Remove(tween);
            tween.parent = this;
            if (tween.loops < 0)
            {
                tween.loops = 1;
            }

            tween.sequenceStart = atPosition + tween.delay;
            _children.Add(tween);
            _lastInsertTime = atPosition;
            duration = Math.Max(duration, tween.sequenceStart + tween.FullDuration);
        }

        internal void DoAppend(Tween tween)
        {
            DoInsert(duration, tween);
        }

        internal void DoJoin(Tween tween)
        {
            DoInsert(_lastInsertTime, tween);
        }

        internal void DoAppendInterval(float interval)
        {
            _lastInsertTime = duration;
            duration += Math.Max(0f, interval);
        }

        internal void DoPrependInterval(float interval)
        {
            interval = Math.Max(0f, interval);
            foreach (Tween child in _children)
            {
                child.sequenceStart += interval;
            }

            _lastInsertTime = 0f;
            duration += interval;
        }

        internal override void Startup()
        {
            _children = _children.OrderBy(c => c.sequenceStart).ToList();
            _lastLoop = 0;
            _lastTime = 0f;
        }

        internal override void Render(int loop, float position)
        {
            bool backwards = IsBackwards(loop);
            float time = Math.Clamp(LoopProgress(loop, position) * duration, 0f, duration);
            if (loop != _lastLoop)
            {
                // Finish the previous pass, then jump to where the new pass begins (a restart rewinds the children).
                float previousEnd = IsBackwards(_lastLoop) ? 0f : duration;
                RenderRange(_lastTime, previousEnd);
                float newStart = backwards ? duration : 0f;
                RenderRange(previousEnd, newStart);
                _lastTime = newStart;
                _lastLoop = loop;
            }

            RenderRange(_lastTime, time);
            _lastTime = time;
        }

        private bool IsBackwards(int loop)
        {
            return loopType == LoopType.Yoyo && (loop & 1) == 1;
        }

        // Moves every child whose slot the timeline crosses, in time order (reverse order when going back).
        private void RenderRange(float from, float to)
        {
            if (to >= from)
            {
                for (int i = 0; i < _children.Count; i++)
                {
                    Tween child = _children[i];
                    if (child.sequenceStart <= to && child.sequenceStart + child.FullDuration >= from)
                    {
                        child.MoveTo(to - child.sequenceStart);
                    }
                }
            }
            else
            {
                for (int i = _children.Count - 1; i >= 0; i--)
                {
                    Tween child = _children[i];
                    if (child.sequenceStart <= from && child.sequenceStart + child.FullDuration >= to)
                    {
                        child.MoveTo(to - child.sequenceStart);
                    }
                }
            }
        }

        internal override bool HasDeadTarget()
        {
            return IsDead(target) || _children.Any(c => c.HasDeadTarget());
        }

        internal override void Despawn(bool withCallbacks)
        {
            base.Despawn(withCallbacks);
            foreach (Tween child in _children)
            {
                child.Despawn(withCallbacks);
            }
        }
    }
}
