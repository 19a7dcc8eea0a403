// Stand-in for the game toolkit's Async promise: completes once and runs the callbacks waiting on it.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Fennelia.Utilities
{
    public class Async
    {
        private List<Action> _callbacks;

        public bool IsCompleted { get; private set; }

        public void Complete()
        {
            if (IsCompleted)
            {
                Debug.LogError("Async was completed more than once; the second completion is ignored.");
                return;
            }

            IsCompleted = true;
            List<Action> callbacks = _callbacks;
            _callbacks = null;
            if (callbacks == null)
            {
                return;
            }

            foreach (Action callback in callbacks)
            {
                try
                {
                    callback();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        // Runs the callback when this completes, or at once if it already has.
        public void Wait(Action callback)
        {
            if (callback == null)
            {
                return;
            }

            if (IsCompleted)
            {
                callback();
                return;
            }

            (_callbacks ??= new List<Action>()).Add(callback);
        }

        // The returned Async completes after the callback has run.
        public Async Then(Action callback)
        {
            Async next = new Async();
            Wait(() =>
            {
                callback?.Invoke();
                next.Complete();
            });
            return next;
        }

        public static Async MakePrecompleted()
        {
            Async async = new Async();
            async.Complete();
            return async;
        }

        public static Async<T> MakePrecompleted<T>(T result)
        {
            return Async<T>.MakePrecompleted(result);
        }

        // Calls onComplete once every Async in the list has completed (at once for an empty list).
        public static void WaitMultiple(IEnumerable<Async> asyncs, Action onComplete)
        {
            List<Async> pending = new List<Async>(asyncs);
            int remaining = pending.Count + 1;
            Action countDown = () =>
            {
                remaining--;
                if (remaining == 0)
                {
                    onComplete?.Invoke();
                }
            };

            foreach (Async async in pending)
            {
                async.Wait(countDown);
            }

            countDown();
        }

        public static Async<T> FromUniTask<T>(UniTask<T> task)
        {
            Async<T> async = new Async<T>();
            var awaiter = task.GetAwaiter();
            Action complete = () =>
            {
                try
                {
                    async.Complete(awaiter.GetResult());
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            };

            if (awaiter.IsCompleted)
            {
                complete();
            }
            else
            {
                awaiter.OnCompleted(complete);
            }

            return async;
        }

        // There are no asset bundles here: the handle completes at once and holds no asset.
        public static Async<IRefCountedAsset<T>> LoadAssetReference<T>(AssetReferenceT<T> reference) where T : UnityEngine.Object
        {
            return Async<IRefCountedAsset<T>>.MakePrecompleted(new RefCountedAsset<T>(default(T)));
        }
    }

    public class Async<T> : Async
    {
        public T Result { get; private set; }

        public void Complete(T result)
        {
            if (!IsCompleted)
            {
                Result = result;
            }

            Complete();
        }

        public void Wait(Action<T> callback)
        {
            if (callback != null)
            {
                Wait(() => callback(Result));
            }
        }

        // The returned Async completes with the same result after the callback has run.
        public Async<T> Then(Action<T> callback)
        {
            Async<T> next = new Async<T>();
            Wait(result =>
            {
                callback?.Invoke(result);
                next.Complete(result);
            });
            return next;
        }

        // The returned Async completes with what the callback makes of the result.
        public Async<TResult> Then<TResult>(Func<T, TResult> callback)
        {
            Async<TResult> next = new Async<TResult>();
            Wait(result => next.Complete(callback(result)));
            return next;
        }

        public UniTask<T> ToUniTask(CancellationToken cancellationToken = default)
        {
            UniTaskCompletionSource<T> source = new UniTaskCompletionSource<T>();
            if (cancellationToken.CanBeCanceled)
            {
                CancellationTokenRegistration registration = cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
                Wait(() => registration.Dispose());
            }

            Wait(result => source.TrySetResult(result));
            return source.Task;
        }

        public static Async<T> MakePrecompleted(T result)
        {
            Async<T> async = new Async<T>();
            async.Complete(result);
            return async;
        }
    }
}
