// Stand-in for Zenject's DiContainer instantiation: constructs objects, fills their [Inject] members, and instantiates and injects prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public partial class DiContainer
    {
        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T), null);
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs)
        {
            return (T)Instantiate(typeof(T), extraArgs);
        }

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs)
        {
            List<object> args = ArgumentList(extraArgs);
            object instance = Construct(concreteType, args, null);
            InjectMembers(instance, concreteType, args, null);
            CheckArgumentsUsed(args, concreteType);
            return instance;
        }

        public void Inject(object injectable)
        {
            if (injectable == null)
            {
                throw new ZenjectException("Cannot inject into a null object.");
            }
            TakeFromQueues(injectable);
            InjectMembers(injectable, injectable.GetType(), null, null);
        }

        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, null, null);
        }

        public T InstantiateComponent<T>(GameObject gameObject, IEnumerable<object> extraArgs) where T : Component
        {
            return (T)InstantiateComponent(typeof(T), gameObject, new List<object>(extraArgs), null);
        }

        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefab(prefab, null, null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            return InstantiatePrefab(prefab, parentTransform, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform)
        {
            return (T)InstantiatePrefabForComponent(typeof(T), prefab, parentTransform, null, null);
        }

        public GameObject CreateEmptyGameObject(string name)
        {
            GameObject gameObject = new GameObject(name);
            Transform parent = DefaultParent;
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            return gameObject;
        }

        // ---- Internals shared by the providers ----

        internal object Construct(Type type, List<object> args, InjectContext parent)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                throw new ZenjectException("Cannot instantiate '" + TypeNames.Pretty(type) + "': it is an interface, an abstract class or an open generic type"
                    + Requested(parent));
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ZenjectException("Cannot create engine object '" + TypeNames.Pretty(type) + "' with new: use FromNewComponentOn, FromComponentInNewPrefab or InstantiateComponent"
                    + Requested(parent));
            }
            InjectTypeInfo info = InjectTypeInfo.Get(type);
            if (info.Constructor == null)
            {
                return Activator.CreateInstance(type);
            }
            object[] values = new object[info.ConstructorParameters.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ResolveInjectable(info.ConstructorParameters[i], type, null, args, parent, out _);
            }
            try
            {
                return info.Constructor.Invoke(values);
            }
            catch (TargetInvocationException exception)
            {
                throw Wrap(exception, "Error occurred while instantiating object of type '" + TypeNames.Pretty(type) + "'");
            }
        }

        internal void InjectMembers(object instance, Type type, List<object> args, InjectContext parent)
        {
            InjectTypeInfo info = InjectTypeInfo.Get(type);
            foreach (InjectableInfo member in info.Members)
            {
                object value = ResolveInjectable(member, type, instance, args, parent, out bool found);
                if (found && !(member.Optional && value == null))
                {
                    member.Setter(instance, value);
                }
            }
            foreach (InjectMethod method in info.Methods)
            {
                object[] values = new object[method.Parameters.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = ResolveInjectable(method.Parameters[i], type, instance, args, parent, out _);
                }
                try
                {
                    method.Method.Invoke(instance, values);
                }
                catch (TargetInvocationException exception)
                {
                    throw Wrap(exception, "Error occurred while calling inject method '" + method.Method.Name + "' of type '" + TypeNames.Pretty(type) + "'");
                }
            }
        }

        // An explicit argument of a fitting type wins over the bindings; an optional miss gives the default value.
        private object ResolveInjectable(InjectableInfo info, Type objectType, object instance, List<object> args, InjectContext parent, out bool found)
        {
            if (args != null)
            {
                int index = args.FindIndex(arg => info.MemberType.IsInstanceOfType(arg));
                if (index >= 0)
                {
                    object argument = args[index];
                    args.RemoveAt(index);
                    found = true;
                    return argument;
                }
            }
            InjectContext context = new InjectContext(this, info.MemberType, info.Identifier, info.Optional, objectType, instance, info.Name, parent, false);
            object value = ResolveContext(context, out found);
            if (!found)
            {
                if (info.HasDefault)
                {
                    return info.DefaultValue;
                }
                if (info.MemberType.IsValueType)
                {
                    return Activator.CreateInstance(info.MemberType);
                }
            }
            return value;
        }

        internal static void CheckArgumentsUsed(List<object> args, Type type)
        {
            if (args != null && args.Count > 0)
            {
                throw new ZenjectException("Passed unused arguments when creating '" + TypeNames.Pretty(type) + "': "
                    + string.Join(", ", args.Select(arg => TypeNames.Pretty(arg.GetType()))));
            }
        }

        private static List<object> ArgumentList(IEnumerable<object> extraArgs)
        {
            List<object> args = extraArgs == null ? new List<object>() : extraArgs.ToList();
            if (args.Any(arg => arg == null))
            {
                throw new ZenjectException("Extra arguments cannot be null: the container matches them by their type.");
            }
            return args;
        }

        private static string Requested(InjectContext context)
        {
            return context == null ? "." : ", while resolving " + context.Describe() + ". Object graph:\n" + context.ObjectGraph();
        }

        private static Exception Wrap(TargetInvocationException exception, string message)
        {
            Exception inner = exception.InnerException ?? exception;
            return inner is ZenjectException ? inner : new ZenjectException(message + ": " + inner.Message, inner);
        }

        internal Component InstantiateComponent(Type componentType, GameObject gameObject, List<object> args, InjectContext context)
        {
            if (!typeof(Component).IsAssignableFrom(componentType) || gameObject == null)
            {
                throw new ZenjectException("Cannot add component '" + TypeNames.Pretty(componentType) + "'" + (gameObject == null ? " to a null game object" : ": it is not a component")
                    + Requested(context));
            }
            Component component = gameObject.AddComponent(componentType);
            if (component == null)
            {
                throw new ZenjectException("Could not add component '" + TypeNames.Pretty(componentType) + "' to '" + gameObject.name + "'" + Requested(context));
            }
            InjectMembers(component, componentType, args, context);
            CheckArgumentsUsed(args, componentType);
            return component;
        }

        internal GameObject InstantiatePrefab(Object prefab, Transform parent, InjectContext context)
        {
            GameObject instance = CreateFromPrefab(prefab, parent != null ? parent : DefaultParent, context, out bool activate);
            InjectGameObject(instance, null, null, context);
            if (activate)
            {
                instance.SetActive(true);
            }
            return instance;
        }

        internal object InstantiatePrefabForComponent(Type componentType, Object prefab, Transform parent, List<object> args, InjectContext context)
        {
            GameObject instance = CreateFromPrefab(prefab, parent != null ? parent : DefaultParent, context, out bool activate);
            object component = InjectGameObject(instance, componentType, args, context);
            if (activate)
            {
                instance.SetActive(true);
            }
            return component;
        }

        // The parent for new prefab instances: the given transform, else a named group under the default parent, else the default parent.
        internal Transform ParentFor(Transform parent, string groupName)
        {
            if (parent != null)
            {
                return parent;
            }
            if (groupName == null)
            {
                return DefaultParent;
            }
            Transform root = DefaultParent;
            Transform group = root != null ? root.Find(groupName) : GameObject.Find("/" + groupName)?.transform;
            if (group == null)
            {
                group = new GameObject(groupName).transform;
                if (root != null)
                {
                    group.SetParent(root, false);
                }
            }
            return group;
        }

        // The template is switched off while it is copied, so the copy wakes up (Awake/OnEnable) only after it is injected.
        private static GameObject CreateFromPrefab(Object prefab, Transform parent, InjectContext context, out bool activate)
        {
            GameObject template = prefab as GameObject;
            if (template == null && prefab is Component component && component)
            {
                template = component.gameObject;
            }
            if (template == null)
            {
                throw new ZenjectException((prefab == null ? "Null prefab given for instantiation" : "Invalid prefab '" + prefab.name + "': expected a GameObject or a component")
                    + Requested(context));
            }
            activate = template.activeSelf;
            if (activate)
            {
                template.SetActive(false);
            }
            try
            {
                return parent != null ? Object.Instantiate(template, parent) : Object.Instantiate(template);
            }
            finally
            {
                if (activate)
                {
                    template.SetActive(true);
                }
            }
        }

        // Injects every MonoBehaviour of the new hierarchy (a GameObjectContext takes over its own part) and returns the requested component.
        private object InjectGameObject(GameObject gameObject, Type componentType, List<object> args, InjectContext context)
        {
            List<MonoBehaviour> injectables = new List<MonoBehaviour>();
            CollectInjectables(gameObject, injectables);
            object match = null;
            foreach (MonoBehaviour behaviour in injectables)
            {
                if (match == null && componentType != null && componentType.IsInstanceOfType(behaviour))
                {
                    match = behaviour;
                    TakeFromQueues(behaviour);
                    InjectMembers(behaviour, behaviour.GetType(), args, context);
                }
                else
                {
                    TakeFromQueues(behaviour);
                    InjectMembers(behaviour, behaviour.GetType(), null, context);
                }
            }
            if (componentType == null)
            {
                return CarryInjection(gameObject, context);
            }
            // Zenject throws when the new instance has no component of the requested type. This
            // stub instead adds one to a blank placeholder copy. For an interface or abstract type
            // it picks the component class to add from the stub's own assembly: the only matching
            // class, or else the one whose name, with an "I" in front, is the interface's name.
            if (match == null)
            {
                match = gameObject.GetComponentInChildren(componentType, true);
                Type carried = componentType;
                if (carried.IsAbstract)
                {
                    // Asked by an interface or base class: the one component class that is one (or, of several, the one the interface is named after).
                    Type[] candidates = typeof(DiContainer).Assembly.GetTypes().Where(type => componentType.IsAssignableFrom(type) && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract).ToArray();
                    carried = candidates.Length == 1 ? candidates[0] : candidates.FirstOrDefault(type => "I" + type.Name == componentType.Name) ?? carried;
                }
                if (match == null && gameObject.blankPlaceholder && typeof(Component).IsAssignableFrom(carried) && !carried.IsAbstract)
                {
                    // A blank placeholder prefab carries the component that the binding asks of it.
                    // The parts its own blank fields got are injected with it, children first, as a prefab's are.
                    MonoBehaviour added = (match = gameObject.AddComponent(carried)) as MonoBehaviour;
                    List<MonoBehaviour> parts = new List<MonoBehaviour>();
                    CollectInjectables(gameObject, parts);
                    foreach (MonoBehaviour part in parts.Where(part => !injectables.Contains(part)))
                    {
                        TakeFromQueues(part);
                        InjectMembers(part, part.GetType(), part == added ? args : null, context);
                    }
                }
                if (match == null)
                {
                    throw new ZenjectException("Could not find a component of type '" + TypeNames.Pretty(componentType) + "' in the new instance '" + gameObject.name + "'"
                        + Requested(context));
                }
            }
            CheckArgumentsUsed(args, componentType);
            CarryInjection(gameObject, context);
            return match;
        }

        // A blank placeholder copy carries what the code later reads from it (GetComponent adds it): the new parts are injected before they wake.
        private object CarryInjection(GameObject gameObject, InjectContext context)
        {
            // Zenject injects only the behaviours that exist when the copy is made. For a blank
            // placeholder, this stub also sets injectCarried so that behaviours added to the copy
            // later are injected too, each of them once, tracked by the done set.
            if (gameObject.blankPlaceholder)
            {
                List<MonoBehaviour> injected = new List<MonoBehaviour>();
                CollectInjectables(gameObject, injected);
                HashSet<MonoBehaviour> done = new HashSet<MonoBehaviour>(injected);
                gameObject.injectCarried = () =>
                {
                    List<MonoBehaviour> parts = new List<MonoBehaviour>();
                    CollectInjectables(gameObject, parts);
                    foreach (MonoBehaviour part in parts.Where(done.Add))
                    {
                        TakeFromQueues(part);
                        InjectMembers(part, part.GetType(), null, context);
                    }
                };
            }
            return null;
        }

        // Children first, then the object's own behaviours; below a GameObjectContext only the context itself is taken.
        // A blank placeholder of a prefab field ("...Prefab") stands for a prefab asset, which nothing injects but its copies.
        internal static void CollectInjectables(GameObject gameObject, List<MonoBehaviour> result)
        {
            if (gameObject.blankPrefab)
            {
                return;
            }
            MonoBehaviour[] behaviours = gameObject.GetComponents<MonoBehaviour>();
            GameObjectContext context = behaviours.OfType<GameObjectContext>().FirstOrDefault();
            if (context != null)
            {
                result.Add(context);
                return;
            }
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                CollectInjectables(gameObject.transform.GetChild(i).gameObject, result);
            }
            result.AddRange(behaviours.Where(behaviour => !(behaviour is MonoKernel)));
        }
    }
}
