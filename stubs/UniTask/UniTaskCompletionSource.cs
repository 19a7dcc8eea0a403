// Stand-in for the async library's completion sources: a UniTask completed by hand with a result, a failure or a cancellation.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Completes a Task-backed UniTask by hand. An OperationCanceledException passed as a failure
    /// cancels it with that exception's token.
    /// </summary>
    public class UniTaskCompletionSource
    {
        private readonly TaskCompletionSource _source = new TaskCompletionSource();

        public UniTask Task => new UniTask(_source.Task);

        public bool TrySetResult()
        {
            return _source.TrySetResult();
        }

        public bool TrySetException(Exception exception)
        {
            return exception is OperationCanceledException canceled ? _source.TrySetCanceled(canceled.CancellationToken) : _source.TrySetException(exception);
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return _source.TrySetCanceled(cancellationToken);
        }
    }

    public class UniTaskCompletionSource<T>
    {
        private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

        public UniTask<T> Task => new UniTask<T>(_source.Task);

        public bool TrySetResult(T result)
        {
            return _source.TrySetResult(result);
        }

        public bool TrySetException(Exception exception)
        {
            return exception is OperationCanceledException canceled ? _source.TrySetCanceled(canceled.CancellationToken) : _source.TrySetException(exception);
        }

        public bool TrySetCanceled(CancellationToken cancellationToken = default)
        {
            return _source.TrySetCanceled(cancellationToken);
        }
    }
}
