// Stand-in for the feedback package's tools: a typed event bus that hands each triggered event to its listeners.
using System;
using System.Collections.Generic;

namespace MoreMountains.Tools
{
    public static class MMEventManager
    {
        private static readonly Dictionary<Type, Delegate> Listeners = new Dictionary<Type, Delegate>();

        /// <summary>
        /// A listener added twice runs twice here, unlike MoreMountains' manager, which skips
        /// duplicate subscriptions.
        /// </summary>
        public static void AddListener<T>(Action<T> listener) where T : struct
        {
            Listeners.TryGetValue(typeof(T), out Delegate existing);
            Listeners[typeof(T)] = Delegate.Combine(existing, listener);
        }

        public static void RemoveListener<T>(Action<T> listener) where T : struct
        {
            if (Listeners.TryGetValue(typeof(T), out Delegate existing))
            {
                Listeners[typeof(T)] = Delegate.Remove(existing, listener);
            }
        }

        public static void TriggerEvent<T>(T evt) where T : struct
        {
            if (Listeners.TryGetValue(typeof(T), out Delegate listeners) && listeners != null)
            {
                ((Action<T>)listeners)(evt);
            }
        }
    }
}
