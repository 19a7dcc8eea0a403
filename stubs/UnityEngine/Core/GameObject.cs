// Stand-in for the engine's GameObject: holds components and children, raises their lifecycle on activation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal SceneData rootScene;
        private bool activeSelfFlag = true;
        private string tagValue = "Untagged";
        // A blank placeholder for a GameObject or component field (missing prefab art), and its clones: it carries whatever component the code reads from it.
        internal bool blankPlaceholder;
        // Set on a blank placeholder copy made by a container: a component later read from it is injected before it wakes, as its prefab's own would be.
        internal Action injectCarried;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, WantsRect(components), null, null)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // Creates the object under a parent, or as a root of the given scene (the active one when null).
        internal GameObject(string name, bool rect, Transform parent, SceneData scene)
        {
            this.name = name;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
            if (parent != null)
            {
                transformComponent.parentTransform = parent;
                parent.children.Add(transformComponent);
            }
            else
            {
                SceneManager.AddRoot(this, scene);
            }
        }

        private static bool WantsRect(Type[] components)
        {
            return components.Any(type => typeof(RectTransform).IsAssignableFrom(type)
                || Lifecycle.RequiredComponents(type).Contains(typeof(RectTransform)));
        }

        public Transform transform => transformComponent;

        public GameObject gameObject => this;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed)
                {
                    return false;
                }
                Transform current = transformComponent;
                while (true)
                {
                    // A blank placeholder of a prefab field ("...Prefab") stands for a prefab asset: it never wakes, only its copies do.
                    if (!current.owner.activeSelfFlag || current.owner.blankPlaceholder && current.owner.name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    if (current.parentTransform == null)
                    {
                        return current.owner.rootScene == null || !current.owner.rootScene.IsAssetStore;
                    }
                    current = current.parentTransform;
                }
            }
        }

        public int layer { get; set; }

        public string tag
        {
            get => tagValue;
            set => tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public Scene scene => SceneManager.SceneOf(this);

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || isDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive)
                {
                    Lifecycle.Activate(this);
                }
                else
                {
                    Lifecycle.Deactivate(this);
                }
            }
        }

        internal void SetActiveSilently(bool value)
        {
            activeSelfFlag = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Lifecycle.AddComponent(this, componentType, EngineLoop.FillPlaceholders);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            Component existing = GetExistingComponent(type);
            if (existing != null || !blankPlaceholder)
            {
                return existing;
            }
            if (type.IsAbstract || type.IsInterface)
            {
                // Asked by an interface or base class: the one component class that is one (or, of several, the one the interface is named after).
                type = carried.GetOrAdd(type, asked => { Type[] found = asked.Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).Distinct()
                    .Where(x => asked.IsAssignableFrom(x) && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract).ToArray(); return found.Length == 1 ? found[0] : found.FirstOrDefault(x => "I" + x.Name == asked.Name) ?? asked; });
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                return null;
            }
            if (injectCarried == null)
            {
                return AddComponent(type);
            }
            bool active = activeSelfFlag;
            activeSelfFlag = false;
            Component added = AddComponent(type);
            activeSelfFlag = active;
            injectCarried();
            Lifecycle.Activate(this);
            return added;
        }

        internal Component GetExistingComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && IsAlive(component))
                {
                    return component;
                }
            }
            return null;
        }

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Type> carried = new System.Collections.Concurrent.ConcurrentDictionary<Type, Type>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(component => component is T && IsAlive(component)).Cast<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return ComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(ComponentsInChildren(typeof(T), includeInactive).Cast<T>());
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform current = transformComponent; current != null; current = current.parent)
            {
                if (includeInactive || current.owner.activeInHierarchy)
                {
                    Component found = current.owner.GetComponent(type);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            for (Transform current = transformComponent; current != null; current = current.parent)
            {
                if (includeInactive || current.owner.activeInHierarchy)
                {
                    found.AddRange(current.owner.GetComponents<T>());
                }
            }
            return found.ToArray();
        }

        // Depth-first over this object and its descendants, skipping inactive subtrees unless asked.
        private IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject gameObject in SelfAndDescendants())
            {
                if (!includeInactive && !gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (type.IsInstanceOfType(component) && IsAlive(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transformComponent.children.ToArray())
            {
                foreach (GameObject descendant in child.owner.SelfAndDescendants())
                {
                    yield return descendant;
                }
            }
        }

        // Active objects by name, or by a path of names ending at the object ("/a/b" must start at a root).
        public static GameObject Find(string name)
        {
            bool fromRoot = name.StartsWith("/");
            string[] parts = (fromRoot ? name.Substring(1) : name).Split('/');
            foreach (GameObject root in SceneManager.AllRootObjects())
            {
                foreach (GameObject candidate in root.SelfAndDescendants())
                {
                    if (candidate.activeInHierarchy && MatchesPath(candidate, parts, fromRoot))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        private static bool MatchesPath(GameObject gameObject, string[] parts, bool fromRoot)
        {
            Transform current = gameObject.transform;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (current == null || current.name != parts[i])
                {
                    return false;
                }
                current = current.parentTransform;
            }
            return !fromRoot || current == null;
        }
    }
}
