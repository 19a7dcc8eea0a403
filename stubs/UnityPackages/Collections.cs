// Stand-in for the engine's native collections: NativeList/NativeArray kept in managed arrays, shared by every copy of the struct as the native ones are.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// Only Temp and Persistent exist here, while Unity's Allocator also defines other values such
    /// as TempJob.
    /// </summary>
    public enum Allocator
    {
        Temp = 2,
        Persistent = 4
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }

    // The storage behind a native container; copies of the container struct point at the same one.
    internal sealed class NativeBuffer<T>
    {
        public T[] Items;
        public int Count;
        public bool Disposed;

        public NativeBuffer(int capacity)
        {
            Items = new T[Math.Max(capacity, 4)];
        }

        public void EnsureCapacity(int capacity)
        {
            if (capacity > Items.Length)
            {
                Array.Resize(ref Items, Math.Max(capacity, Items.Length * 2));
            }
        }

        public void Check(int index, int length)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("The native container has been disposed.");
            }
            if ((uint)index >= (uint)length)
            {
                throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + length + "' Length.");
            }
        }
    }

    public struct NativeArray<T> where T : struct
    {
        private readonly NativeBuffer<T> _buffer;
        private readonly int _length;

        internal NativeArray(NativeBuffer<T> buffer, int length)
        {
            _buffer = buffer;
            _length = length;
        }

        public int Length => _length;

        /// <summary>
        /// Unlike Unity's NativeArray, this stub's indexer has no setter and the struct has no
        /// Dispose, so a view can only be read.
        /// </summary>
        public T this[int index]
        {
            get
            {
                _buffer.Check(index, _length);
                return _buffer.Items[index];
            }
        }
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        private NativeBuffer<T> _buffer;

        public NativeList(Allocator allocator) : this(1, allocator)
        {
        }

        /// <summary>
        /// The allocator argument is ignored: storage is a managed array that lives until Dispose
        /// or garbage collection, unlike Unity's NativeList, which allocates native memory with
        /// leak detection.
        /// </summary>
        public NativeList(int initialCapacity, Allocator allocator)
        {
            _buffer = new NativeBuffer<T>(initialCapacity);
        }

        public bool IsCreated => _buffer != null && !_buffer.Disposed;

        public int Length => Buffer.Count;

        public T this[int index]
        {
            get
            {
                Buffer.Check(index, _buffer.Count);
                return _buffer.Items[index];
            }
            set
            {
                Buffer.Check(index, _buffer.Count);
                _buffer.Items[index] = value;
            }
        }

        internal NativeBuffer<T> Buffer
        {
            get
            {
                if (!IsCreated)
                {
                    throw new ObjectDisposedException("The NativeList has not been created or has been disposed.");
                }
                return _buffer;
            }
        }

        public void Add(T value)
        {
            NativeBuffer<T> buffer = Buffer;
            buffer.EnsureCapacity(buffer.Count + 1);
            buffer.Items[buffer.Count++] = value;
        }

        // Keeps the order of the remaining elements.
        public void RemoveAt(int index)
        {
            NativeBuffer<T> buffer = Buffer;
            buffer.Check(index, buffer.Count);
            buffer.Count--;
            Array.Copy(buffer.Items, index + 1, buffer.Items, index, buffer.Count - index);
            buffer.Items[buffer.Count] = default;
        }

        public void Dispose()
        {
            if (_buffer != null)
            {
                _buffer.Disposed = true;
                _buffer.Items = Array.Empty<T>();
                _buffer.Count = 0;
            }
            _buffer = null;
        }

        // A view of the list's current elements over the same storage.
        public static implicit operator NativeArray<T>(NativeList<T> list)
        {
            return new NativeArray<T>(list.Buffer, list.Length);
        }
    }

    public static class NativeListExtensions
    {
        public static bool Contains<T>(this NativeList<T> list, T value) where T : struct, IEquatable<T>
        {
            NativeBuffer<T> buffer = list.Buffer;
            for (int i = 0; i < buffer.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(buffer.Items[i], value))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class NotBurstCompatibleExtensions
    {
        // Replaces the list's contents with a copy of the array.
        public static void CopyFromNBC<T>(this NativeList<T> list, T[] array) where T : struct
        {
            NativeBuffer<T> buffer = list.Buffer;
            buffer.EnsureCapacity(array.Length);
            Array.Copy(array, buffer.Items, array.Length);
            if (buffer.Count > array.Length)
            {
                Array.Clear(buffer.Items, array.Length, buffer.Count - array.Length);
            }
            buffer.Count = array.Length;
        }
    }
}
