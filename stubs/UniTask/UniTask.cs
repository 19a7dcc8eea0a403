// Stand-in for the async library's UniTask: an awaitable struct over a Task whose continuations resume on the engine thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Each UniTask wraps a Task, so unlike UniTask's pooled sources a value can be awaited any
    /// number of times. Each continuation is passed through UniTaskLoop.Dispatch instead of running
    /// where the work completes.
    /// </summary>
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }

    // default(UniTask) is an already completed task.
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        private readonly Task _task;

        internal UniTask(Task task)
        {
            _task = task;
        }

        public UniTaskStatus Status => StatusOf(_task);

        public Awaiter GetAwaiter()
        {
            return new Awaiter(_task);
        }

        /// <summary>
        /// This is internal here, whereas UniTask exposes AsTask publicly as an extension method.
        /// </summary>
        internal Task AsTask()
        {
            return _task ?? Task.CompletedTask;
        }

        internal static UniTaskStatus StatusOf(Task task)
        {
            if (task == null)
            {
                return UniTaskStatus.Succeeded;
            }

            switch (task.Status)
            {
                case TaskStatus.RanToCompletion:
                    return UniTaskStatus.Succeeded;
                case TaskStatus.Faulted:
                    return UniTaskStatus.Faulted;
                case TaskStatus.Canceled:
                    return UniTaskStatus.Canceled;
                default:
                    return UniTaskStatus.Pending;
            }
        }

        // Hooks a continuation to a pending task so that it runs on the engine thread.
        internal static void Continue(Task task, Action continuation)
        {
            if (task.IsCompleted)
            {
                UniTaskLoop.Dispatch(continuation);
                return;
            }

            UniTaskLoop.EnsureRunner();
            // Run where the task completes (not queued to the thread pool, as a test runner's synchronization context would have it).
            task.ContinueWith(_ => UniTaskLoop.Dispatch(continuation), System.Threading.CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Task _task;

            internal Awaiter(Task task)
            {
                _task = task;
            }

            public bool IsCompleted => _task == null || _task.IsCompleted;

            public void GetResult()
            {
                _task?.GetAwaiter().GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                Continue(_task ?? Task.CompletedTask, continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                Continue(_task ?? Task.CompletedTask, continuation);
            }
        }
    }

    // default(UniTask<T>) is an already completed task holding default(T).
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;
        private readonly T _result;

        internal UniTask(Task<T> task)
        {
            _task = task;
            _result = default;
        }

        internal UniTask(T result)
        {
            _task = null;
            _result = result;
        }

        public UniTaskStatus Status => UniTask.StatusOf(_task);

        public Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }

        internal Task<T> AsTask()
        {
            return _task ?? Task.FromResult(_result);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTask<T> _owner;

            internal Awaiter(UniTask<T> owner)
            {
                _owner = owner;
            }

            public bool IsCompleted => _owner._task == null || _owner._task.IsCompleted;

            public T GetResult()
            {
                return _owner._task == null ? _owner._result : _owner._task.GetAwaiter().GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                UniTask.Continue(_owner.AsTask(), continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                UniTask.Continue(_owner.AsTask(), continuation);
            }
        }
    }

    // Result type of fire-and-forget async methods; their failures are logged by the builder.
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
