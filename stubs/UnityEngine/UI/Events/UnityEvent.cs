// Stand-in for the engine's UnityEvent family: listener lists that are invoked in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // Holds the delegates; an invocation works on a snapshot, so listeners added or removed
    // while it runs take effect from the next invocation on.
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added in code are kept. Listeners set up in the Inspector and serialized
        /// with the event are neither stored nor invoked in this stub, unlike Unity.
        /// </summary>
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void AddDelegate(Delegate listener)
        {
            if (listener != null)
            {
                _listeners.Add(listener);
            }
        }

        protected void RemoveDelegate(Delegate listener)
        {
            _listeners.RemoveAll(existing => existing.Equals(listener));
        }

        protected Delegate[] Snapshot()
        {
            return _listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction)listener)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0, T1, T2, T3>)listener)(arg0, arg1, arg2, arg3);
            }
        }
    }
}
