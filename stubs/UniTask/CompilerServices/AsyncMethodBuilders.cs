// Stand-in for the async library's method builders: let `async UniTask`, `async UniTask<T>` and `async UniTaskVoid` methods run, resuming on the engine thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    // Holds the boxed state machine of a suspended async method and resumes it on the engine thread.
    internal sealed class StateMachineRunner
    {
        /// <summary>
        /// Every awaited-on promise is a TaskCompletionSource created at the first real suspension
        /// and never pooled, whereas UniTask reuses pooled promise objects. Every resume of a state
        /// machine goes through UniTaskLoop.Dispatch, whereas UniTask runs the continuation on
        /// whichever thread completed the awaited work.
        /// </summary>
        private IAsyncStateMachine _machine;
        internal readonly Action Resume;

        private StateMachineRunner()
        {
            Action step = () => _machine.MoveNext();
            Resume = () => UniTaskLoop.Dispatch(step);
        }

        // Called from inside the builder stored in the state machine: the runner is stored first so the boxed copy carries it.
        internal static StateMachineRunner For<TStateMachine>(ref StateMachineRunner field, ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (field == null)
            {
                StateMachineRunner runner = new StateMachineRunner();
                field = runner;
                runner._machine = stateMachine;
                UniTaskLoop.EnsureRunner();
            }

            return field;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private StateMachineRunner _runner;
        private TaskCompletionSource _promise;
        private Exception _syncException;

        public static AsyncUniTaskMethodBuilder Create()
        {
            return default;
        }

        // Methods that finish before their first real await need no Task at all.
        public UniTask Task
        {
            get
            {
                if (_promise != null)
                {
                    return new UniTask(_promise.Task);
                }

                if (_syncException != null)
                {
                    return _syncException is OperationCanceledException canceled ? UniTask.FromCanceled(canceled.CancellationToken) : UniTask.FromException(_syncException);
                }

                return UniTask.CompletedTask;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
            _promise?.TrySetResult();
        }

        public void SetException(Exception exception)
        {
            if (_promise == null)
            {
                _syncException = exception;
            }
            else if (exception is OperationCanceledException canceled)
            {
                _promise.TrySetCanceled(canceled.CancellationToken);
            }
            else
            {
                _promise.TrySetException(exception);
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            // Only the first suspension allocates the promise. A method that never suspends leaves
            // it null, and Task then reports the synchronous outcome.
            _promise ??= new TaskCompletionSource();
            awaiter.OnCompleted(StateMachineRunner.For(ref _runner, ref stateMachine).Resume);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new TaskCompletionSource();
            awaiter.UnsafeOnCompleted(StateMachineRunner.For(ref _runner, ref stateMachine).Resume);
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private StateMachineRunner _runner;
        private TaskCompletionSource<T> _promise;
        private Exception _syncException;
        private T _syncResult;

        public static AsyncUniTaskMethodBuilder<T> Create()
        {
            return default;
        }

        public UniTask<T> Task
        {
            get
            {
                if (_promise != null)
                {
                    return new UniTask<T>(_promise.Task);
                }

                if (_syncException != null)
                {
                    return _syncException is OperationCanceledException canceled ? UniTask.FromCanceled<T>(canceled.CancellationToken) : UniTask.FromException<T>(_syncException);
                }

                return UniTask.FromResult(_syncResult);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result)
        {
            if (_promise == null)
            {
                _syncResult = result;
            }
            else
            {
                _promise.TrySetResult(result);
            }
        }

        public void SetException(Exception exception)
        {
            if (_promise == null)
            {
                _syncException = exception;
            }
            else if (exception is OperationCanceledException canceled)
            {
                _promise.TrySetCanceled(canceled.CancellationToken);
            }
            else
            {
                _promise.TrySetException(exception);
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new TaskCompletionSource<T>();
            awaiter.OnCompleted(StateMachineRunner.For(ref _runner, ref stateMachine).Resume);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _promise ??= new TaskCompletionSource<T>();
            awaiter.UnsafeOnCompleted(StateMachineRunner.For(ref _runner, ref stateMachine).Resume);
        }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        private StateMachineRunner _runner;

        public static AsyncUniTaskVoidMethodBuilder Create()
        {
            return default;
        }

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception)
        {
            // Failures of async UniTaskVoid methods go to UniTaskLoop.Report here, instead of
            // UniTask's UniTaskScheduler unobserved-exception publisher.
            UniTaskLoop.Report(exception);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(StateMachineRunner.For(ref _runner, ref stateMachine).Resume);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(StateMachineRunner.For(ref _runner, ref stateMachine).Resume);
        }
    }
}
