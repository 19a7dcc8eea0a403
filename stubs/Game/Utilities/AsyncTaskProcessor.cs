// Stand-in for the game toolkit's async task processor: runs coroutines and frame/time waits on the engine loop.
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.Utilities.Coroutines;
using UnityEngine;

namespace Fennelia.Utilities
{
    public interface IAsyncTaskProcessor
    {
        void Process(IEnumerator routine, Action onComplete = null);

        void Process(IEnumerable<IEnumerator> routines, Action onComplete = null);

        Async Delay(float seconds, ITime time);

        Async WaitForNextFrame(int frames = 1);
    }

    public class AsyncTaskProcessor : IAsyncTaskProcessor, IDisposable
    {
        private CoroutineRunner _runner;

        private CoroutineRunner Runner
        {
            get
            {
                // Made on first use, and again if the engine destroyed the previous one.
                if (_runner == null)
                {
                    _runner = CoroutineRunner.Create(nameof(AsyncTaskProcessor));
                }

                return _runner;
            }
        }

        public void Process(IEnumerator routine, Action onComplete = null)
        {
            Process(new[] { routine }, onComplete);
        }

        public void Process(IEnumerable<IEnumerator> routines, Action onComplete = null)
        {
            CoroutineRunner runner = Runner;
            runner.StartCoroutine(runner.Sequence(routines, onComplete));
        }

        // Completes once time.Time has moved on by the given number of seconds.
        public Async Delay(float seconds, ITime time)
        {
            Async async = new Async();
            Process(WaitUntil(time.Time + seconds, time), async.Complete);
            return async;
        }

        public Async WaitForNextFrame(int frames = 1)
        {
            Async async = new Async();
            Process(WaitFrames(frames), async.Complete);
            return async;
        }

        public void Dispose()
        {
            if (_runner != null)
            {
                UnityEngine.Object.Destroy(_runner.gameObject);
            }

            _runner = null;
        }

        private static IEnumerator WaitUntil(float endTime, ITime time)
        {
            while (time.Time < endTime)
            {
                yield return null;
            }
        }

        private static IEnumerator WaitFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
        }
    }
}
