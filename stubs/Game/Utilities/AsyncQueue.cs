// Stand-in for the game toolkit's Async queue: starts queued Async-returning steps one after another.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Utilities
{
    public class AsyncQueue : IDisposable
    {
        private readonly Queue<Action> _pending = new Queue<Action>();
        private bool _running;

        // The step starts once every step queued before it has completed; the returned Async
        // completes with the step's result.
        public Async<T> Enqueue<T>(Func<Async<T>> step)
        {
            Async<T> result = new Async<T>();
            _pending.Enqueue(() =>
            {
                Async<T> running = null;
                try
                {
                    running = step();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }

                if (running == null)
                {
                    result.Complete(default(T));
                    RunNext();
                    return;
                }

                running.Wait(value =>
                {
                    result.Complete(value);
                    RunNext();
                });
            });

            if (!_running)
            {
                RunNext();
            }

            return result;
        }

        // Drops the steps that have not started yet.
        public void Dispose()
        {
            _pending.Clear();
        }

        private void RunNext()
        {
            if (_pending.Count == 0)
            {
                _running = false;
                return;
            }

            _running = true;
            _pending.Dequeue()();
        }
    }
}
