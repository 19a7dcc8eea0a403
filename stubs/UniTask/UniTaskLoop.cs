// Stand-in for the async library's player-loop hook: a hidden per-frame component that polls waits and resumes continuations on the engine thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    internal static class UniTaskLoop
    {
        private static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        private static readonly List<Func<bool>> Pollers = new List<Func<bool>>();
        private static UniTaskLoopRunner _runner;
        private static int _engineThreadId = -1;

        private static bool OnEngineThread => Environment.CurrentManagedThreadId == _engineThreadId;

        // The first caller is taken as the engine thread until the runner's first frame confirms it.
        internal static void EnsureRunner()
        {
            if (_engineThreadId < 0)
            {
                _engineThreadId = Environment.CurrentManagedThreadId;
            }

            if (_runner != null || !OnEngineThread)
            {
                return;
            }

            GameObject host = new GameObject("[UniTask]");
            host.hideFlags = HideFlags.HideInHierarchy;
            UnityEngine.Object.DontDestroyOnLoad(host);
            _runner = host.AddComponent<UniTaskLoopRunner>();
        }

        // Runs at once on the engine thread; from any other thread it waits for the next frame.
        internal static void Dispatch(Action action)
        {
            if (OnEngineThread)
            {
                Run(action);
            }
            else
            {
                Posted.Enqueue(action);
            }
        }

        // The poll runs once per frame, from the next frame pump on, until it returns true.
        internal static void AddPoller(Func<bool> poll)
        {
            EnsureRunner();
            lock (Pollers)
            {
                Pollers.Add(poll);
            }
        }

        internal static void Pump()
        {
            _engineThreadId = Environment.CurrentManagedThreadId;
            Func<bool>[] batch;
            lock (Pollers)
            {
                batch = Pollers.ToArray();
            }

            foreach (Func<bool> poll in batch)
            {
                bool done;
                try
                {
                    done = poll();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                }

                if (done)
                {
                    lock (Pollers)
                    {
                        Pollers.Remove(poll);
                    }
                }
            }

            for (int count = Posted.Count; count > 0 && Posted.TryDequeue(out Action action); count--)
            {
                Run(action);
            }
        }

        // The host object went away (for instance on an engine reset): pending waits are dropped.
        internal static void RunnerDestroyed(UniTaskLoopRunner runner)
        {
            if (!ReferenceEquals(runner, _runner))
            {
                return;
            }

            _runner = null;
            lock (Pollers)
            {
                Pollers.Clear();
            }

            Posted.Clear();
        }

        // Unobserved failures are logged; cancellations are not failures.
        internal static void Report(Exception exception)
        {
            if (!(exception is OperationCanceledException))
            {
                Debug.LogException(exception);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal sealed class UniTaskLoopRunner : MonoBehaviour
    {
        private void Update()
        {
            UniTaskLoop.Pump();
        }

        private void OnDestroy()
        {
            UniTaskLoop.RunnerDestroyed(this);
        }
    }
}
