// Stand-in for the game toolkit's object pool: reuses items made by a factory, with callbacks on take, recycle and destroy.
using System;
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    public class SimplePool<T> : IDisposable
    {
        private readonly Func<T> _creationCallback;
        private readonly bool _expandable;
        private readonly Action<T> _activationCallback;
        private readonly Action<T> _deactivationCallback;
        private readonly Action<T> _destroyCallback;
        private readonly Stack<T> _inactive = new Stack<T>();
        private readonly List<T> _active = new List<T>();

        // initialSize items are made up front; a pool that is not expandable makes no more than that
        // and Take returns default once they are all in use.
        public SimplePool(Func<T> creationCallback, int initialSize = 0, bool expandable = true, Action<T> activationCallback = null,
            Action<T> deactivationCallback = null, Action<T> destroyCallback = null)
        {
            _creationCallback = creationCallback;
            _expandable = expandable;
            _activationCallback = activationCallback;
            _deactivationCallback = deactivationCallback;
            _destroyCallback = destroyCallback;

            for (int i = 0; i < initialSize; i++)
            {
                T item = _creationCallback();
                _deactivationCallback?.Invoke(item);
                _inactive.Push(item);
            }
        }

        public int CountActive => _active.Count;

        public T Take()
        {
            T item;
            if (_inactive.Count > 0)
            {
                item = _inactive.Pop();
            }
            else if (_expandable)
            {
                item = _creationCallback();
            }
            else
            {
                return default(T);
            }

            _active.Add(item);
            _activationCallback?.Invoke(item);
            return item;
        }

        // Items that are not currently taken from this pool are ignored.
        public void Recycle(T item)
        {
            if (!_active.Remove(item))
            {
                return;
            }

            _deactivationCallback?.Invoke(item);
            _inactive.Push(item);
        }

        public void RecycleAll()
        {
            for (int i = _active.Count - 1; i >= 0; i--)
            {
                Recycle(_active[i]);
            }
        }

        // A copy, so callers may recycle while they walk it.
        public List<T> GetActive()
        {
            return new List<T>(_active);
        }

        // Destroys every item, taken or not, and empties the pool.
        public void Dispose()
        {
            foreach (T item in _active)
            {
                _destroyCallback?.Invoke(item);
            }

            foreach (T item in _inactive)
            {
                _destroyCallback?.Invoke(item);
            }

            _active.Clear();
            _inactive.Clear();
        }
    }
}
