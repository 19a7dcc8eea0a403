// Stand-in for the async library's task extensions: fire-and-forget, conversions from Task, cancellation suppression and external cancellation.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Failures seen by Forget go to UniTaskLoop.Report, not to UniTask's unobserved-exception
    /// publisher.
    /// </summary>
    public static class UniTaskExtensions
    {
        // Runs to completion unobserved; a failure is logged when it happens.
        public static void Forget(this UniTask task)
        {
            UniTask.Awaiter awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                Observe(awaiter);
            }
            else
            {
                awaiter.UnsafeOnCompleted(() => Observe(awaiter));
            }
        }

        /// <summary>
        /// Takes no useCurrentSynchronizationContext flag as UniTask's overload does. Resumption
        /// always goes through UniTaskLoop.Dispatch.
        /// </summary>
        public static UniTask AsUniTask(this Task task)
        {
            return new UniTask(task);
        }

        public static UniTask<T> AsUniTask<T>(this Task<T> task)
        {
            return new UniTask<T>(task);
        }

        public static UniTask AsUniTask<T>(this UniTask<T> task)
        {
            return new UniTask(task.AsTask());
        }

        // Completes with true instead of throwing when the task is canceled.
        public static UniTask<bool> SuppressCancellationThrow(this UniTask task)
        {
            return new UniTask<bool>(task.AsTask().ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    return true;
                }

                t.GetAwaiter().GetResult();
                return false;
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default));
        }

        public static UniTask<(bool IsCanceled, T Result)> SuppressCancellationThrow<T>(this UniTask<T> task)
        {
            return new UniTask<(bool, T)>(task.AsTask().ContinueWith(t => t.IsCanceled ? (true, default(T)) : (false, t.GetAwaiter().GetResult()),
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default));
        }

        // Ends as canceled as soon as the token fires, without waiting for the task itself.
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled)
            {
                return task;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return UniTask.FromCanceled(cancellationToken);
            }

            TaskCompletionSource source = new TaskCompletionSource();
            CancellationTokenRegistration registration = cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            task.AsTask().ContinueWith(t =>
            {
                registration.Dispose();
                if (t.IsCanceled)
                {
                    source.TrySetCanceled();
                }
                else if (t.IsFaulted)
                {
                    source.TrySetException(t.Exception.InnerExceptions);
                }
                else
                {
                    source.TrySetResult();
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return new UniTask(source.Task);
        }

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled)
            {
                return task;
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return UniTask.FromCanceled<T>(cancellationToken);
            }

            TaskCompletionSource<T> source = new TaskCompletionSource<T>();
            CancellationTokenRegistration registration = cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            task.AsTask().ContinueWith(t =>
            {
                registration.Dispose();
                if (t.IsCanceled)
                {
                    source.TrySetCanceled();
                }
                else if (t.IsFaulted)
                {
                    source.TrySetException(t.Exception.InnerExceptions);
                }
                else
                {
                    source.TrySetResult(t.Result);
                }
            }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return new UniTask<T>(source.Task);
        }

        private static void Observe(UniTask.Awaiter awaiter)
        {
            try
            {
                awaiter.GetResult();
            }
            catch (Exception e)
            {
                UniTaskLoop.Report(e);
            }
        }
    }
}
