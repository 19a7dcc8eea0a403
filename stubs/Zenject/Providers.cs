// Stand-in for Zenject's providers: the ways a binding produces its object (new, instance, method, prefab, component, sub-container, factory, pool) and caching.
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    // Create returns the constructed object and, separately, the injection still to run on it,
    // so that a cached object is stored before its members are filled (field cycles then resolve).
    internal abstract class Provider
    {
        protected readonly DiContainer Container;

        protected Provider(DiContainer container)
        {
            Container = container;
        }

        public abstract object Create(InjectContext context, out Action inject);
    }

    internal sealed class CachedProvider : Provider
    {
        private readonly Provider inner;
        private object instance;
        private bool created;
        private bool creating;

        public CachedProvider(DiContainer container, Provider inner) : base(container)
        {
            this.inner = inner;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            if (created)
            {
                inject = null;
                return instance;
            }
            if (creating)
            {
                throw new ZenjectException("Circular dependency detected while resolving " + context.Describe() + ". Object graph:\n" + context.ObjectGraph());
            }
            creating = true;
            try
            {
                instance = inner.Create(context, out inject);
            }
            finally
            {
                creating = false;
            }
            created = true;
            return instance;
        }
    }

    internal sealed class InstanceProvider : Provider
    {
        private readonly object instance;

        public InstanceProvider(DiContainer container, object instance) : base(container)
        {
            this.instance = instance;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            inject = instance == null ? null : () => Container.LazyInject(instance);
            return instance;
        }
    }

    internal sealed class MethodProvider : Provider
    {
        private readonly Func<InjectContext, object> method;

        public MethodProvider(DiContainer container, Func<InjectContext, object> method) : base(container)
        {
            this.method = method;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            inject = null;
            return method(context);
        }
    }

    internal sealed class NewProvider : Provider
    {
        private readonly Type concreteType;
        private readonly List<object> arguments;

        public NewProvider(DiContainer container, Type concreteType, List<object> arguments) : base(container)
        {
            this.concreteType = concreteType;
            this.arguments = arguments;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            List<object> args = new List<object>(arguments);
            object instance = Container.Construct(concreteType, args, context);
            inject = () =>
            {
                Container.InjectMembers(instance, concreteType, args, context);
                DiContainer.CheckArgumentsUsed(args, concreteType);
            };
            return instance;
        }
    }

    internal sealed class HierarchyProvider : Provider
    {
        private readonly Type componentType;
        private readonly bool includeInactive;

        public HierarchyProvider(DiContainer container, Type componentType, bool includeInactive) : base(container)
        {
            this.componentType = componentType;
            this.includeInactive = includeInactive;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            Context owner = Container.NearestContext();
            IEnumerable<GameObject> roots = owner != null ? owner.GetRootGameObjects() : UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
            foreach (GameObject root in roots)
            {
                foreach (Component component in root.GetComponentsInChildren<Component>(includeInactive))
                {
                    if (componentType.IsInstanceOfType(component) && !ReferenceEquals(component, context.ObjectInstance))
                    {
                        inject = () => Container.LazyInject(component);
                        return component;
                    }
                }
            }
            // Real Zenject never adds a missing component for FromComponentInHierarchy; this stub
            // adds one to a blankPlaceholder context object instead of throwing.
            if (owner is GameObjectContext && owner.gameObject.blankPlaceholder && typeof(Component).IsAssignableFrom(componentType) && !componentType.IsAbstract)
            {
                // A blank placeholder context prefab carries the component that a binding of its context asks of its hierarchy.
                Component added = owner.gameObject.AddComponent(componentType);
                inject = () => Container.Inject(added);
                return added;
            }
            string where = owner != null ? "the hierarchy of context '" + owner.name + "'" : "the active scene";
            throw new ZenjectException("Could not find a component of type '" + TypeNames.Pretty(componentType) + "' in " + where
                + " for a FromComponentInHierarchy binding. Object graph:\n" + context.ObjectGraph());
        }
    }

    internal sealed class PrefabProvider : Provider
    {
        private readonly Type componentType;
        private readonly Object prefab;
        private readonly Transform parent;
        private readonly string groupName;
        private readonly List<object> arguments;

        public PrefabProvider(DiContainer container, Type componentType, Object prefab, Transform parent, string groupName, List<object> arguments) : base(container)
        {
            this.componentType = componentType;
            this.prefab = prefab;
            this.parent = parent;
            this.groupName = groupName;
            this.arguments = arguments;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            inject = null;
            return Container.InstantiatePrefabForComponent(componentType, prefab, Container.ParentFor(parent, groupName), new List<object>(arguments), context);
        }
    }

    internal sealed class NewComponentOnProvider : Provider
    {
        private readonly Type componentType;
        private readonly GameObject target;
        private readonly List<object> arguments;

        public NewComponentOnProvider(DiContainer container, Type componentType, GameObject target, List<object> arguments) : base(container)
        {
            this.componentType = componentType;
            this.target = target;
            this.arguments = arguments;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            inject = null;
            return Container.InstantiateComponent(componentType, target, new List<object>(arguments), context);
        }
    }

    // Instantiates a prefab whose root carries a GameObjectContext and resolves the type from that context's own container.
    internal sealed class SubContainerPrefabProvider : Provider
    {
        private readonly Type resolvedType;
        private readonly Object prefab;
        private readonly Transform parent;
        private readonly string groupName;

        public SubContainerPrefabProvider(DiContainer container, Type resolvedType, Object prefab, Transform parent, string groupName) : base(container)
        {
            this.resolvedType = resolvedType;
            this.prefab = prefab;
            this.parent = parent;
            this.groupName = groupName;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            inject = null;
            GameObject instance = Container.InstantiatePrefab(prefab, Container.ParentFor(parent, groupName), context);
            // A blank placeholder would carry any component asked of it, so its context is made below.
            GameObjectContext subContext = instance.blankPlaceholder ? null : instance.GetComponent<GameObjectContext>();
            // Real Zenject's ByNewContextPrefab only uses a GameObjectContext already on the
            // prefab root and never adds a context or picks an installer by type name; this stub
            // does both for a blankPlaceholder instance.
            Type installer = subContext == null && instance.blankPlaceholder ? EntryInstaller() : null;
            if (installer != null)
            {
                // A blank placeholder prefab carries a context with the installer named after the class that gives the type.
                // Made inactive, as a prefab is, so that the installer's blank parts wake only once injected.
                bool active = instance.activeSelf;
                instance.SetActive(false);
                instance.injectCarried = null;
                subContext = instance.AddComponent<GameObjectContext>();
                subContext.Installers = new[] { (MonoInstaller)instance.AddComponent(installer) };
                Container.Inject(subContext);
                instance.SetActive(active);
            }
            if (subContext == null || subContext.Container == null)
            {
                throw new ZenjectException("Expected the prefab '" + prefab.name + "' to have a GameObjectContext on its root for FromSubContainerResolve().ByNewContextPrefab, while resolving "
                    + context.Describe() + ". Object graph:\n" + context.ObjectGraph());
            }
            InjectContext subRequest = new InjectContext(subContext.Container, resolvedType, null, false, context.ObjectType, context.ObjectInstance,
                context.MemberName, context, true);
            return subContext.Container.ResolveContext(subRequest, out _);
        }

        /// <summary>
        /// Walks the resolved type's assembly in the order GetTypes returns. It returns the first
        /// type it meets that is concrete, is assignable to the resolved type and has a
        /// same-assembly type named its full name plus "Installer" deriving from MonoInstaller. It
        /// returns null when no type matches, which then ends in the missing-context exception.
        /// </summary>
        private Type EntryInstaller()
        {
            foreach (Type type in resolvedType.Assembly.GetTypes())
            {
                Type installer = !type.IsAbstract && resolvedType.IsAssignableFrom(type) ? type.Assembly.GetType(type.FullName + "Installer") : null;
                if (installer != null && typeof(MonoInstaller).IsAssignableFrom(installer))
                {
                    return installer;
                }
            }
            return null;
        }
    }

    // Builds the factory object and gives it the item provider it calls on every Create.
    internal sealed class FactoryProvider : Provider
    {
        private readonly Type factoryType;
        private readonly Type valueType;
        private readonly Provider itemProvider;

        public FactoryProvider(DiContainer container, Type factoryType, Type valueType, Provider itemProvider) : base(container)
        {
            this.factoryType = factoryType;
            this.valueType = valueType;
            this.itemProvider = itemProvider;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            object factory = Container.Construct(factoryType, null, context);
            InjectContext itemRequest = new InjectContext(Container, valueType, null, false, factoryType, factory, null, null, false);
            ((IPlaceholderFactory)factory).SetCreator(() => Container.CreateFrom(itemProvider, itemRequest));
            inject = () => Container.InjectMembers(factory, factoryType, null, context);
            return factory;
        }
    }

    // Builds the pool object; once its members are injected it gets the item provider and fills its initial size.
    internal sealed class PoolProvider : Provider
    {
        private readonly Type poolType;
        private readonly Type itemType;
        private readonly Provider itemProvider;
        private readonly int initialSize;

        public PoolProvider(DiContainer container, Type poolType, Type itemType, Provider itemProvider, int initialSize) : base(container)
        {
            this.poolType = poolType;
            this.itemType = itemType;
            this.itemProvider = itemProvider;
            this.initialSize = initialSize;
        }

        public override object Create(InjectContext context, out Action inject)
        {
            object pool = Container.Construct(poolType, null, context);
            InjectContext itemRequest = new InjectContext(Container, itemType, null, false, poolType, pool, null, null, false);
            inject = () =>
            {
                Container.InjectMembers(pool, poolType, null, context);
                (pool as IMemoryPoolSetup)?.Setup(() => Container.CreateFrom(itemProvider, itemRequest), initialSize);
            };
            return pool;
        }
    }
}
