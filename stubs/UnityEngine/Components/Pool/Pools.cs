// Stand-in for the engine's object pools: a working ObjectPool with create/get/release/destroy callbacks and the shared static pools built on it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }

        T Get();

        PooledObject<T> Get(out T v);

        void Release(T element);

        void Clear();
    }

    // Returns its value to the pool when disposed, for use in a using statement.
    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T value;
        private readonly IObjectPool<T> pool;

        public PooledObject(T value, IObjectPool<T> pool)
        {
            this.value = value;
            this.pool = pool;
        }

        public void Dispose()
        {
            pool.Release(value);
        }
    }

    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        private readonly Stack<T> inactive = new Stack<T>();
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet;
        private readonly Action<T> actionOnRelease;
        private readonly Action<T> actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0)
            {
                throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            }
            this.createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
        }

        public int CountAll { get; private set; }

        public int CountInactive => inactive.Count;

        public T Get()
        {
            T element;
            if (inactive.Count == 0)
            {
                element = createFunc();
                CountAll++;
            }
            else
            {
                element = inactive.Pop();
            }
            actionOnGet?.Invoke(element);
            return element;
        }

        public PooledObject<T> Get(out T v)
        {
            v = Get();
            return new PooledObject<T>(v, this);
        }

        // Beyond maxSize released elements are destroyed instead of kept.
        public void Release(T element)
        {
            if (collectionCheck && inactive.Count > 0 && inactive.Contains(element))
            {
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            }
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize)
            {
                inactive.Push(element);
            }
            else
            {
                CountAll--;
                actionOnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            if (actionOnDestroy != null)
            {
                foreach (T element in inactive)
                {
                    actionOnDestroy(element);
                }
            }
            inactive.Clear();
            CountAll = 0;
        }

        public void Dispose()
        {
            Clear();
        }
    }

    public class GenericPool<T> where T : class, new()
    {
        internal static readonly ObjectPool<T> Pool = new ObjectPool<T>(() => new T());

        public static T Get()
        {
            return Pool.Get();
        }

        public static PooledObject<T> Get(out T value)
        {
            return Pool.Get(out value);
        }

        public static void Release(T toRelease)
        {
            Pool.Release(toRelease);
        }
    }

    // Collections are emptied when they go back to the pool.
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        internal static readonly ObjectPool<TCollection> Pool = new ObjectPool<TCollection>(() => new TCollection(), actionOnRelease: l => l.Clear());

        public static TCollection Get()
        {
            return Pool.Get();
        }

        public static PooledObject<TCollection> Get(out TCollection value)
        {
            return Pool.Get(out value);
        }

        public static void Release(TCollection toRelease)
        {
            Pool.Release(toRelease);
        }
    }

    public class ListPool<T> : CollectionPool<List<T>, T>
    {
    }
}

namespace UnityEngine.Rendering
{
    // The render pipeline's own list pool; it shares the engine pool of lists.
    public static class ListPool<T>
    {
        /// <summary>
        /// Unity's render-pipeline ListPool owns a pool separate from UnityEngine.Pool.ListPool;
        /// here both hand out and take back the same lists.
        /// </summary>
        public static List<T> Get()
        {
            return Pool.ListPool<T>.Get();
        }

        public static Pool.PooledObject<List<T>> Get(out List<T> value)
        {
            return Pool.ListPool<T>.Get(out value);
        }

        public static void Release(List<T> toRelease)
        {
            Pool.ListPool<T>.Release(toRelease);
        }
    }
}
