// Stand-in for the engine's yield instructions: the values a coroutine yields to wait on time, frames or conditions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool finished;
        internal CoroutineWait wait;
        internal float resumeTime;
        internal int yieldFrame;
        internal AsyncOperation awaitedOperation;
        internal Coroutine nestedChild;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        // The wait starts counting the first time it is asked, as the engine does.
        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool waiting = Time.realtimeSinceStartup < waitUntil;
                if (!waiting)
                {
                    waitUntil = -1f;
                }
                return waiting;
            }
        }

        public override void Reset()
        {
            waitUntil = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool done;
        private float progressValue;
        private Action<AsyncOperation> completedHandlers;

        public bool isDone => done;

        public float progress => done ? 1f : progressValue;

        /// <summary>
        /// This class only stores the flag: Complete and progress never read it, whereas in Unity
        /// setting it to false holds a scene load at a progress of 0.9 until it is set back to
        /// true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        // A handler added after completion runs at once, as the engine does.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (done)
                {
                    value?.Invoke(this);
                }
                else
                {
                    completedHandlers += value;
                }
            }
            remove => completedHandlers -= value;
        }

        protected internal void SetProgress(float value)
        {
            progressValue = value;
        }

        protected internal void Complete()
        {
            if (done)
            {
                return;
            }
            done = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
