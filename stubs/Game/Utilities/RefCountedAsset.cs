// Stand-in for the game toolkit's reference-counted asset handle: holds a loaded asset until its holder releases it.
using UnityEngine;

namespace Fennelia.Utilities
{
    public interface IRefCountedAsset<out T>
    {
        T Value { get; }

        void Release();
    }

    internal sealed class RefCountedAsset<T> : IRefCountedAsset<T>
    {
        private T _value;
        private bool _released;

        public RefCountedAsset(T value)
        {
            _value = value;
        }

        public T Value => _value;

        public void Release()
        {
            if (_released)
            {
                Debug.LogWarning("An asset handle was released more than once.");
                return;
            }

            _released = true;
            _value = default(T);
        }
    }
}
