// Stand-in for the engine's coroutine and Invoke scheduling: resumes routines and delayed calls from the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal enum CoroutineWait
    {
        None,
        NextFrame,
        Seconds,
        EndOfFrame,
        Nested,
        Operation
    }

    internal static class CoroutineScheduler
    {
        /// <summary>
        /// This step cap is a stub-only guard. A routine that keeps resuming without waiting is
        /// stopped with an error after this many steps, whereas Unity sets no such limit.
        /// </summary>
        private const int MaxImmediateSteps = 100000;
        private static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        public static void Stop(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine != null && coroutine.owner == owner)
            {
                Halt(coroutine);
            }
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine coroutine in running)
            {
                if (coroutine.owner == owner && coroutine.routine == routine)
                {
                    Halt(coroutine);
                }
            }
        }

        // A routine yielded as a plain IEnumerator is part of its parent and stops with it.
        private static void Halt(Coroutine coroutine)
        {
            for (Coroutine current = coroutine; current != null; current = current.nestedChild)
            {
                current.finished = true;
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in running)
            {
                if (ReferenceEquals(coroutine.owner, owner))
                {
                    coroutine.finished = true;
                }
            }
        }

        public static void Clear()
        {
            running.Clear();
        }

        // Resumes every routine whose wait is over; end-of-frame waits resume only in the end-of-frame pass.
        public static void Tick(bool endOfFrame)
        {
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (coroutine.finished)
                {
                    continue;
                }
                if (!Object.IsAlive(coroutine.owner) || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutine.finished = true;
                    continue;
                }
                if (IsReady(coroutine, endOfFrame))
                {
                    Step(coroutine);
                }
            }
            running.RemoveAll(coroutine => coroutine.finished);
        }

        private static bool IsReady(Coroutine coroutine, bool endOfFrame)
        {
            switch (coroutine.wait)
            {
                case CoroutineWait.NextFrame:
                    return !endOfFrame && coroutine.yieldFrame < Time.frameCount;
                case CoroutineWait.Seconds:
                    return !endOfFrame && coroutine.yieldFrame < Time.frameCount && Time.time >= coroutine.resumeTime;
                case CoroutineWait.EndOfFrame:
                    return endOfFrame;
                case CoroutineWait.Operation:
                    return !endOfFrame && coroutine.awaitedOperation.isDone;
                default:
                    return false;
            }
        }

        private static void Step(Coroutine coroutine)
        {
            for (int steps = 0; steps < MaxImmediateSteps; steps++)
            {
                coroutine.wait = CoroutineWait.None;
                coroutine.awaitedOperation = null;
                coroutine.nestedChild = null;
                bool moved;
                try
                {
                    moved = coroutine.routine.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, coroutine.owner);
                    Finish(coroutine);
                    return;
                }
                if (coroutine.finished)
                {
                    return;
                }
                if (!moved)
                {
                    Finish(coroutine);
                    return;
                }
                if (Wait(coroutine, coroutine.routine.Current))
                {
                    coroutine.yieldFrame = Time.frameCount;
                    return;
                }
            }
            Debug.LogError("Coroutine kept resuming without waiting; it was stopped.");
            Finish(coroutine);
        }

        // Returns false when the routine may go on at once.
        private static bool Wait(Coroutine coroutine, object yielded)
        {
            switch (yielded)
            {
                case null:
                    coroutine.wait = CoroutineWait.NextFrame;
                    return true;
                case WaitForSeconds waitForSeconds:
                    coroutine.wait = CoroutineWait.Seconds;
                    coroutine.resumeTime = Time.time + waitForSeconds.seconds;
                    return true;
                case WaitForEndOfFrame _:
                    coroutine.wait = CoroutineWait.EndOfFrame;
                    return true;
                case Coroutine other:
                    if (other.finished)
                    {
                        return false;
                    }
                    coroutine.wait = CoroutineWait.Nested;
                    other.waiters.Add(coroutine);
                    return true;
                case AsyncOperation operation:
                    if (operation.isDone)
                    {
                        return false;
                    }
                    coroutine.wait = CoroutineWait.Operation;
                    coroutine.awaitedOperation = operation;
                    return true;
                case IEnumerator nested:
                    Coroutine child = new Coroutine(coroutine.owner, nested);
                    coroutine.nestedChild = child;
                    running.Add(child);
                    Step(child);
                    if (child.finished)
                    {
                        return false;
                    }
                    coroutine.wait = CoroutineWait.Nested;
                    child.waiters.Add(coroutine);
                    return true;
                default:
                    coroutine.wait = CoroutineWait.NextFrame;
                    return true;
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.finished = true;
            Coroutine[] waiters = coroutine.waiters.ToArray();
            coroutine.waiters.Clear();
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.finished && waiter.wait == CoroutineWait.Nested)
                {
                    Step(waiter);
                }
            }
        }
    }

    internal static class InvokeScheduler
    {
        private sealed class PendingInvoke
        {
            public MonoBehaviour Target;
            public string MethodName;
            public float DueTime;
            public float RepeatRate;
            public bool Cancelled;
        }

        private static readonly List<PendingInvoke> pending = new List<PendingInvoke>();

        public static void Add(MonoBehaviour target, string methodName, float delay, float repeatRate)
        {
            pending.Add(new PendingInvoke { Target = target, MethodName = methodName, DueTime = Time.time + delay, RepeatRate = repeatRate });
        }

        public static void Cancel(MonoBehaviour target, string methodName)
        {
            foreach (PendingInvoke invoke in pending)
            {
                if (ReferenceEquals(invoke.Target, target) && (methodName == null || invoke.MethodName == methodName))
                {
                    invoke.Cancelled = true;
                }
            }
        }

        public static void Clear()
        {
            pending.Clear();
        }

        public static void Tick()
        {
            foreach (PendingInvoke invoke in pending.ToArray())
            {
                if (invoke.Cancelled || Time.time < invoke.DueTime)
                {
                    continue;
                }
                if (!Object.IsAlive(invoke.Target))
                {
                    invoke.Cancelled = true;
                    continue;
                }
                if (invoke.RepeatRate > 0f)
                {
                    invoke.DueTime += invoke.RepeatRate;
                }
                else
                {
                    invoke.Cancelled = true;
                }
                MethodInfo method = Messages.Find(invoke.Target.GetType(), invoke.MethodName);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + invoke.Target.GetType().Name + "." + invoke.MethodName + " couldn't be called.");
                    continue;
                }
                Messages.Call(invoke.Target, method);
            }
            pending.RemoveAll(invoke => invoke.Cancelled);
        }
    }
}
