// Stand-in for the game toolkit's prefab pool: spawns prefab copies under a parent through the DI container and reuses despawned ones.
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest
{
    public class SimpleGameObjectPool<T> where T : Component
    {
        private readonly T _prefab;
        private readonly Transform _parent;
        private readonly DiContainer _container;
        private readonly Stack<T> _inactive = new Stack<T>();

        public SimpleGameObjectPool(T prefab, Transform parent, DiContainer container)
        {
            _prefab = prefab;
            _parent = parent;
            _container = container;
        }

        public Action<T> OnSpawned;
        public Action<T> OnDespawned;

        // In spawn order; callers may reorder it.
        public List<T> ActiveEntries { get; } = new List<T>();

        // Reuses a despawned entry or instantiates the prefab with injection, activates it and puts
        // it last under the parent.
        public T Spawn()
        {
            T entry = null;
            while (_inactive.Count > 0 && entry == null)
            {
                entry = _inactive.Pop();
            }

            if (entry == null)
            {
                entry = _container.InstantiatePrefabForComponent<T>(_prefab, _parent);
            }

            entry.gameObject.SetActive(true);
            entry.transform.SetAsLastSibling();
            ActiveEntries.Add(entry);
            OnSpawned?.Invoke(entry);
            return entry;
        }

        // Entries that are not currently spawned from this pool are ignored.
        public void Despawn(T entry)
        {
            if (!ActiveEntries.Remove(entry))
            {
                return;
            }

            OnDespawned?.Invoke(entry);
            if (entry != null)
            {
                entry.gameObject.SetActive(false);
                _inactive.Push(entry);
            }
        }

        public void DespawnAll()
        {
            for (int i = ActiveEntries.Count - 1; i >= 0; i--)
            {
                Despawn(ActiveEntries[i]);
            }
        }
    }
}
