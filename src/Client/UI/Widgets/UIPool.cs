using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A pool of views: spawned items are shown and pooled ones hidden, through IPoolable.Active
    /// or else their game object. Items destroyed by the pool take their game object with them.
    /// </summary>
    public class UIPool<T> : MemoryPool<T>, IUIPool<T>
    {
        private readonly List<T> _spawned = new List<T>();

        public void DespawnAll()
        {
            foreach (var item in _spawned.ToArray())
            {
                Despawn(item);
            }
        }

        protected override void OnCreated(T item)
        {
            SetActive(item, false);
        }

        protected override void OnSpawned(T item)
        {
            _spawned.Add(item);
            SetActive(item, true);
        }

        protected override void OnDespawned(T item)
        {
            _spawned.Remove(item);
            SetActive(item, false);
        }

        protected override void OnDestroyed(T item)
        {
            if (item is Component component)
            {
                Object.Destroy(component.gameObject);
            }
        }

        private static void SetActive(T item, bool active)
        {
            if (item is IPoolable poolable)
            {
                poolable.Active = active;
            }
            else if (item is Component component)
            {
                component.gameObject.SetActive(active);
            }
        }
    }
}
