// Stand-in for the game toolkit's UniTask bridges: turn a UniTask into an Async or wait on it with a callback.
using System;
using Cysharp.Threading.Tasks;

namespace Fennelia.Utilities
{
    public static class AsyncExtensions
    {
        public static Async<T> FromUniTask<T>(this UniTask<T> task)
        {
            return Async.FromUniTask(task);
        }

        public static void Wait<T>(this UniTask<T> task, Action<T> callback)
        {
            Async.FromUniTask(task).Wait(callback);
        }
    }
}
