// Stand-in for the async library's UniTask factories: completed tasks, frame and time waits, predicates and combinators.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        /// <summary>
        /// Every wait is a predicate checked once per frame through UniTaskLoop.AddPoller. There is
        /// no PlayerLoopTiming parameter as UniTask has, so the token is the positional argument
        /// that follows the delay or predicate.
        /// </summary>
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value)
        {
            return new UniTask<T>(value);
        }

        public static UniTask FromException(Exception exception)
        {
            return new UniTask(Task.FromException(exception));
        }

        public static UniTask<T> FromException<T>(Exception exception)
        {
            return new UniTask<T>(Task.FromException<T>(exception));
        }

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            TaskCompletionSource source = new TaskCompletionSource();
            source.TrySetCanceled(cancellationToken);
            return new UniTask(source.Task);
        }

        public static UniTask<T> FromCanceled<T>(CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>();
            source.TrySetCanceled(cancellationToken);
            return new UniTask<T>(source.Task);
        }

        // Resumes at the next frame pump (later this frame if the pump has not run yet).
        public static UniTask Yield(CancellationToken cancellationToken = default)
        {
            return Poll(() => true, cancellationToken);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken = default)
        {
            int frame = Time.frameCount;
            return Poll(() => Time.frameCount > frame, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount, CancellationToken cancellationToken = default)
        {
            // A negative count is clamped to zero here, whereas UniTask throws
            // ArgumentOutOfRangeException for it.
            int frame = Time.frameCount + Math.Max(0, delayFrameCount);
            return Poll(() => Time.frameCount >= frame, cancellationToken);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, cancellationToken);
        }

        // Measured on the engine clock (scaled unless ignoreTimeScale), so it advances only as frames run.
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, CancellationToken cancellationToken = default)
        {
            // A negative span is not rejected here, unlike UniTask, which throws
            // ArgumentOutOfRangeException. Because elapsed time is at least zero, such a span
            // completes at the first pump.
            float seconds = (float)delayTimeSpan.TotalSeconds;
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            return Poll(() => (ignoreTimeScale ? Time.unscaledTime : Time.time) - start >= seconds, cancellationToken);
        }

        public static UniTask WaitUntil(Func<bool> predicate, CancellationToken cancellationToken = default)
        {
            return Poll(predicate, cancellationToken);
        }

        public static UniTask WaitWhile(Func<bool> predicate, CancellationToken cancellationToken = default)
        {
            return Poll(() => !predicate(), cancellationToken);
        }

        public static UniTask WhenAll(params UniTask[] tasks)
        {
            return WhenAll((IEnumerable<UniTask>)tasks);
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            return new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
        }

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks)
        {
            return WhenAll((IEnumerable<UniTask<T>>)tasks);
        }

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks)
        {
            return new UniTask<T[]>(Task.WhenAll(tasks.Select(t => t.AsTask())));
        }

        // Index of the first task to finish; its failure, if any, is rethrown.
        public static UniTask<int> WhenAny(params UniTask[] tasks)
        {
            Task[] inner = tasks.Select(t => t.AsTask()).ToArray();
            return new UniTask<int>(Task.WhenAny(inner).ContinueWith(winner =>
            {
                winner.Result.GetAwaiter().GetResult();
                return Array.IndexOf(inner, winner.Result);
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default));
        }

        public static UniTask<(int winArgumentIndex, T result)> WhenAny<T>(params UniTask<T>[] tasks)
        {
            Task<T>[] inner = tasks.Select(t => t.AsTask()).ToArray();
            return new UniTask<(int, T)>(Task.WhenAny(inner).ContinueWith(winner =>
            {
                T result = winner.Result.GetAwaiter().GetResult();
                return (Array.IndexOf(inner, winner.Result), result);
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default));
        }

        // Completes from the frame pump once isDone returns true; cancellation is checked each frame.
        private static UniTask Poll(Func<bool> isDone, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return FromCanceled(cancellationToken);
            }

            TaskCompletionSource source = new TaskCompletionSource();
            UniTaskLoop.AddPoller(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    source.TrySetCanceled(cancellationToken);
                    return true;
                }

                try
                {
                    if (!isDone())
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    source.TrySetException(e);
                    return true;
                }

                source.TrySetResult();
                return true;
            });
            return new UniTask(source.Task);
        }
    }
}
