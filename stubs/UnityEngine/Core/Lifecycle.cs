// Stand-in for the engine's native lifecycle: creates components, sends Awake/OnEnable/Start/Update/OnDisable/OnDestroy, destroys objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Finds message methods by name on the class hierarchy (any visibility) and calls them, logging their exceptions.
    internal static class Messages
    {
        /// <summary>
        /// Messages looks up parameterless methods by name through the class chain, caching misses
        /// too, and logs any exception they throw. Lifecycle tracks every attached Behaviour and
        /// adds components along with the ones they require. It runs Awake and OnEnable on
        /// activation, Start in passes, and other messages through RunMessage. It also handles
        /// queued or immediate destruction, and Reset destroys every live object.
        /// </summary>
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo method))
            {
                return method;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null && current != typeof(Object); current = current.BaseType)
            {
                method = current.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method != null && !method.IsGenericMethodDefinition)
                {
                    break;
                }
                method = null;
            }
            cache[(type, name)] = method;
            return method;
        }

        public static object Send(Object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            return method == null ? null : Call(target, method);
        }

        public static object Call(Object target, MethodInfo method)
        {
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception, target);
            }
            return null;
        }
    }

    internal static class Lifecycle
    {
        private static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<(Object Target, float DueTime)> pendingDestroys = new List<(Object, float)>();

        public static Type[] RequiredComponents(Type type)
        {
            return type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
                .SelectMany(attribute => new[] { attribute.m_Type0, attribute.m_Type1, attribute.m_Type2 })
                .Where(required => required != null).Distinct().ToArray();
        }

        public static Component AddComponent(GameObject gameObject, Type type, bool fill)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (!Object.IsAlive(gameObject))
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(gameObject.transform is RectTransform))
                {
                    ReplaceTransform(gameObject);
                }
                return gameObject.transform;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && gameObject.GetExistingComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + gameObject.name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (Type required in RequiredComponents(type))
            {
                if (gameObject.GetExistingComponent(required) == null && !required.IsAbstract && !required.IsInterface)
                {
                    AddComponent(gameObject, required, fill);
                }
            }
            Component component = Create(type);
            if (component == null)
            {
                return null;
            }
            Attach(gameObject, component);
            if (fill)
            {
                Placeholders.Fill(component, gameObject);
            }
            if (gameObject.activeInHierarchy)
            {
                Wake(component);
            }
            return component;
        }

        public static Component Create(Type type)
        {
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception is TargetInvocationException ? exception.InnerException ?? exception : exception);
                return null;
            }
        }

        public static void Attach(GameObject gameObject, Component component)
        {
            component.owner = gameObject;
            gameObject.components.Add(component);
            if (component is Behaviour behaviour)
            {
                behaviours.Add(behaviour);
            }
        }

        private static void ReplaceTransform(GameObject gameObject)
        {
            Transform old = gameObject.transformComponent;
            RectTransform rect = new RectTransform();
            rect.owner = gameObject;
            rect.localRotation = old.localRotation;
            rect.localScale = old.localScale;
            rect.parentTransform = old.parentTransform;
            rect.SetLocalPosition(old.localPositionValue);
            if (old.parentTransform != null)
            {
                List<Transform> siblings = old.parentTransform.children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            else
            {
                List<Transform> roots = SceneManager.RootTransformsOf(gameObject);
                int index = roots.IndexOf(old);
                if (index >= 0)
                {
                    roots[index] = rect;
                }
            }
            foreach (Transform child in old.children)
            {
                child.parentTransform = rect;
                rect.children.Add(child);
            }
            old.children.Clear();
            gameObject.components[gameObject.components.IndexOf(old)] = rect;
            gameObject.transformComponent = rect;
            MarkDestroyed(old);
        }

        public static void Wake(Component component)
        {
            if (!(component is Behaviour behaviour) || behaviour.isDestroyed || !behaviour.owner.activeInHierarchy)
            {
                return;
            }
            if (!behaviour.awakeCalled)
            {
                behaviour.awakeCalled = true;
                Messages.Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.enableCalled && !behaviour.isDestroyed && behaviour.owner.activeInHierarchy)
            {
                behaviour.enableCalled = true;
                Messages.Send(behaviour, "OnEnable");
            }
        }

        public static void Send(Behaviour behaviour, string message)
        {
            Messages.Send(behaviour, message);
        }

        // Awake/OnEnable for every component in the now active part of the hierarchy, parents first.
        public static void Activate(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                Wake(component);
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.owner.activeSelf)
                {
                    Activate(child.owner);
                }
            }
        }

        // OnDisable for every enabled behaviour in the part of the hierarchy that just went inactive; their coroutines stop.
        public static void Deactivate(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                Disable(component);
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.owner.activeSelf)
                {
                    Deactivate(child.owner);
                }
            }
        }

        private static void Disable(Component component)
        {
            if (!(component is Behaviour behaviour))
            {
                return;
            }
            if (behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Messages.Send(behaviour, "OnDisable");
            }
            if (behaviour is MonoBehaviour monoBehaviour)
            {
                CoroutineScheduler.StopAll(monoBehaviour);
            }
        }

        public static void BroadcastHierarchy(GameObject gameObject, string message)
        {
            foreach (GameObject current in gameObject.SelfAndDescendants())
            {
                foreach (Component component in current.components.ToArray())
                {
                    if (component is Behaviour behaviour && behaviour.awakeCalled && !behaviour.isDestroyed)
                    {
                        Messages.Send(behaviour, message);
                    }
                }
            }
        }

        public static void BroadcastAll(string message)
        {
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.awakeCalled && !behaviour.isDestroyed)
                {
                    Messages.Send(behaviour, message);
                }
            }
        }

        public static void RunStarts()
        {
            // Unity runs Start once before a behaviour's first Update, with no fixed order between
            // behaviours. Here pending behaviours go deepest in the hierarchy first. Up to 100
            // passes pick up behaviours enabled during another's Start, and any still left wait
            // for the next call.
            for (int pass = 0; pass < 100; pass++)
            {
                // The objects a behaviour's fields hold (its placeholders, below it) start before it, as scene objects it refers to.
                Behaviour[] pending = behaviours.Where(behaviour => !behaviour.startCalled && behaviour.enableCalled && !behaviour.isDestroyed).OrderByDescending(behaviour => Depth(behaviour.transform)).ToArray();
                if (pending.Length == 0)
                {
                    return;
                }
                foreach (Behaviour behaviour in pending)
                {
                    if (behaviour.startCalled || !behaviour.enableCalled || behaviour.isDestroyed)
                    {
                        continue;
                    }
                    behaviour.startCalled = true;
                    object result = Messages.Send(behaviour, "Start");
                    if (result is System.Collections.IEnumerator routine && behaviour is MonoBehaviour monoBehaviour)
                    {
                        monoBehaviour.StartCoroutine(routine);
                    }
                }
            }
        }

        private static int Depth(Transform transform) => transform.parent == null ? 0 : 1 + Depth(transform.parent);

        public static void RunMessage(string message)
        {
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.startCalled && behaviour.enableCalled && !behaviour.isDestroyed)
                {
                    MethodInfo method = Messages.Find(behaviour.GetType(), message);
                    if (method != null)
                    {
                        Messages.Call(behaviour, method);
                    }
                }
            }
        }

        public static void ScheduleDestroy(Object target, float delay)
        {
            // The delay is measured against Time.time, and the object stays alive until
            // ProcessDestroys runs at or after that time; a zero delay waits for the next
            // ProcessDestroys, as Unity defers Destroy to the end of the frame.
            pendingDestroys.Add((target, Time.time + Math.Max(0f, delay)));
        }

        public static void ProcessDestroys()
        {
            var due = pendingDestroys.Where(entry => entry.DueTime <= Time.time).ToList();
            pendingDestroys.RemoveAll(entry => entry.DueTime <= Time.time);
            foreach (var entry in due)
            {
                DestroyNow(entry.Target);
            }
            behaviours.RemoveAll(behaviour => behaviour.isDestroyed);
        }

        public static void DestroyNow(Object target)
        {
            if (!Object.IsAlive(target) || target.isDestroying)
            {
                return;
            }
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    component.isDestroying = true;
                    Disable(component);
                    SendDestroy(component);
                    InvokeScheduler.Cancel(component as MonoBehaviour, null);
                    component.owner?.components.Remove(component);
                    MarkDestroyed(component);
                    break;
                default:
                    target.isDestroying = true;
                    if (target is ScriptableObject)
                    {
                        Messages.Send(target, "OnDisable");
                        Messages.Send(target, "OnDestroy");
                    }
                    MarkDestroyed(target);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject gameObject)
        {
            List<GameObject> hierarchy = gameObject.SelfAndDescendants().ToList();
            foreach (GameObject current in hierarchy)
            {
                current.isDestroying = true;
                current.components.ForEach(component => component.isDestroying = true);
            }
            if (gameObject.activeInHierarchy)
            {
                Deactivate(gameObject);
            }
            foreach (GameObject current in hierarchy)
            {
                foreach (Component component in current.components.ToArray())
                {
                    Disable(component);
                    SendDestroy(component);
                    InvokeScheduler.Cancel(component as MonoBehaviour, null);
                }
            }
            Transform parent = gameObject.transform.parentTransform;
            if (parent != null)
            {
                parent.children.Remove(gameObject.transform);
                gameObject.transform.parentTransform = null;
            }
            else
            {
                SceneManager.RemoveRoot(gameObject);
            }
            foreach (GameObject current in hierarchy)
            {
                current.components.ForEach(MarkDestroyed);
                MarkDestroyed(current);
            }
        }

        private static void SendDestroy(Component component)
        {
            if (component is Behaviour behaviour && behaviour.awakeCalled)
            {
                behaviour.awakeCalled = false;
                Messages.Send(behaviour, "OnDestroy");
            }
        }

        private static void MarkDestroyed(Object target)
        {
            target.isDestroyed = true;
            Object.LiveObjects.Remove(target);
        }

        public static void Reset()
        {
            pendingDestroys.Clear();
            for (int pass = 0; pass < 10 && Object.LiveObjects.Count > 0; pass++)
            {
                foreach (GameObject root in SceneManager.AllRootObjects(true).ToArray())
                {
                    DestroyNow(root);
                }
                foreach (Object remaining in Object.LiveObjects.ToArray())
                {
                    DestroyNow(remaining is Component component && Object.IsAlive(component.owner) ? component.owner : remaining);
                }
            }
            foreach (Object remaining in Object.LiveObjects.ToArray())
            {
                remaining.isDestroyed = true;
            }
            Object.LiveObjects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
        }
    }
}
