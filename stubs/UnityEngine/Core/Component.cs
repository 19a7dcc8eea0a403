// Stand-in for the engine's Component and Behaviour: parts attached to a GameObject, with enable state and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Component forwards tag checks and every component lookup to the owning GameObject, so these
    /// calls behave exactly as GameObject's do. Behaviour keeps its own enabled flag and sends
    /// OnEnable or OnDisable only once Awake has run and the owner is active in the hierarchy, at
    /// most once per change of state.
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string tag)
        {
            return owner.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return owner.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            owner.GetComponents(results);
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return owner.GetComponentInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            owner.GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            owner.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return owner.GetComponentInParent<T>(includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            return owner.GetComponentInParent(type, includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInParent<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        internal bool awakeCalled;
        internal bool enableCalled;
        internal bool startCalled;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                if (isDestroyed || owner == null || !awakeCalled || !owner.activeInHierarchy)
                {
                    return;
                }
                if (value && !enableCalled)
                {
                    enableCalled = true;
                    Lifecycle.Send(this, "OnEnable");
                }
                else if (!value && enableCalled)
                {
                    enableCalled = false;
                    Lifecycle.Send(this, "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => enableCalled && !isDestroyed;

        internal void SetEnabledSilently(bool value)
        {
            enabledFlag = value;
        }
    }
}
