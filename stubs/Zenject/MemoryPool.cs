// Stand-in for Zenject's memory pools: keep despawned items for reuse and create new ones through the binding's provider when empty.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public interface IMemoryPool
    {
        int NumTotal { get; }

        int NumActive { get; }

        int NumInactive { get; }

        Type ItemType { get; }

        void Resize(int desiredPoolSize);

        void Clear();

        void ExpandBy(int numToAdd);

        void ShrinkBy(int numToRemove);

        void Despawn(object obj);
    }

    public interface IDespawnableMemoryPool<TValue> : IMemoryPool
    {
        void Despawn(TValue item);
    }

    public interface IMemoryPool<TValue> : IDespawnableMemoryPool<TValue>
    {
        TValue Spawn();
    }

    internal interface IMemoryPoolSetup
    {
        void Setup(Func<object> create, int initialSize);
    }

    public abstract class MemoryPoolBase<TContract> : IMemoryPool, IMemoryPoolSetup
    {
        private readonly Stack<TContract> inactiveItems = new Stack<TContract>();
        private Func<object> create;
        private int activeCount;

        public int NumTotal => NumInactive + NumActive;

        public int NumActive => activeCount;

        public int NumInactive => inactiveItems.Count;

        public Type ItemType => typeof(TContract);

        void IMemoryPoolSetup.Setup(Func<object> newCreate, int initialSize)
        {
            create = newCreate;
            ExpandBy(initialSize);
        }

        public void Despawn(TContract item)
        {
            if (inactiveItems.Contains(item))
            {
                throw new ZenjectException("Tried to return an item to pool '" + TypeNames.Pretty(GetType()) + "' twice.");
            }
            activeCount--;
            inactiveItems.Push(item);
            // No cap follows here: Zenject's pool also resizes down to the binding's maximum size
            // when a despawn leaves more inactive items than that.
            OnDespawned(item);
        }

        void IMemoryPool.Despawn(object obj)
        {
            Despawn((TContract)obj);
        }

        public void Resize(int desiredPoolSize)
        {
            if (desiredPoolSize < 0)
            {
                throw new ZenjectException("Attempted to resize pool '" + TypeNames.Pretty(GetType()) + "' to a negative amount.");
            }
            while (inactiveItems.Count > desiredPoolSize)
            {
                OnDestroyed(inactiveItems.Pop());
            }
            while (inactiveItems.Count < desiredPoolSize)
            {
                inactiveItems.Push(AllocNew());
            }
        }

        public void Clear()
        {
            Resize(0);
        }

        public void ExpandBy(int numToAdd)
        {
            Resize(inactiveItems.Count + numToAdd);
        }

        public void ShrinkBy(int numToRemove)
        {
            Resize(Math.Max(0, inactiveItems.Count - numToRemove));
        }

        protected TContract GetInternal()
        {
            if (inactiveItems.Count == 0)
            {
                // An empty pool always grows by exactly one item here, while Zenject's pool
                // follows the binding's expand method, which can also double the pool or refuse to
                // grow.
                ExpandBy(1);
            }
            TContract item = inactiveItems.Pop();
            activeCount++;
            OnSpawned(item);
            return item;
        }

        private TContract AllocNew()
        {
            if (create == null)
            {
                throw new ZenjectException("Pool '" + TypeNames.Pretty(GetType()) + "' was not created through a BindMemoryPool binding, so it cannot create items.");
            }
            object item = create();
            if (item == null)
            {
                throw new ZenjectException("The provider of pool '" + TypeNames.Pretty(GetType()) + "' returned a null item.");
            }
            TContract typed = (TContract)item;
            OnCreated(typed);
            return typed;
        }

        protected virtual void OnCreated(TContract item)
        {
        }

        protected virtual void OnDestroyed(TContract item)
        {
        }

        protected virtual void OnSpawned(TContract item)
        {
        }

        protected virtual void OnDespawned(TContract item)
        {
        }
    }

    public class MemoryPool<TValue> : MemoryPoolBase<TValue>, IMemoryPool<TValue>
    {
        public TValue Spawn()
        {
            TValue item = GetInternal();
            Reinitialize(item);
            return item;
        }

        protected virtual void Reinitialize(TValue item)
        {
        }
    }

    // Items are inactive while pooled and return under their original parent when despawned.
    public class MonoMemoryPool<TValue> : MemoryPool<TValue> where TValue : Component
    {
        private Transform originalParent;

        protected override void OnCreated(TValue item)
        {
            item.gameObject.SetActive(false);
            originalParent = item.transform.parent;
        }

        protected override void OnDestroyed(TValue item)
        {
            Object.Destroy(item.gameObject);
        }

        protected override void OnSpawned(TValue item)
        {
            item.gameObject.SetActive(true);
        }

        protected override void OnDespawned(TValue item)
        {
            item.gameObject.SetActive(false);
            if (item.transform.parent != originalParent)
            {
                item.transform.SetParent(originalParent, false);
            }
        }
    }
}
