// Stand-in for Zenject's fluent binders: record what a Bind statement asks for and turn it into providers when the container next resolves.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum BindingKind
    {
        Normal,
        Factory,
        Pool
    }

    internal enum FromKind
    {
        New,
        Instance,
        Method,
        ComponentInHierarchy,
        ComponentInNewPrefab,
        NewComponentOn,
        SubContainerPrefab
    }

    internal enum ScopeKind
    {
        Unset,
        Transient,
        Cached,
        Single
    }

    internal sealed class BindInfo
    {
        public BindingKind Kind;
        public readonly List<Type> ContractTypes = new List<Type>();
        public readonly List<Type> ToTypes = new List<Type>();
        public object Identifier;
        public object ConcreteIdentifier;
        public ScopeKind Scope;
        public FromKind From;
        public object Instance;
        public Func<InjectContext, object> Method;
        public Object Prefab;
        public GameObject TargetGameObject;
        public Transform ParentTransform;
        public string GroupName;
        public bool IncludeInactive = true;
        public readonly List<object> Arguments = new List<object>();
        public Func<InjectContext, bool> Condition;
        public bool NonLazy;
        // Factories and pools: the created item type and the factory/pool class.
        public Type ItemType;
        public Type HolderType;
        public int InitialSize;

        public void Apply(DiContainer container)
        {
            switch (Kind)
            {
                case BindingKind.Factory:
                    Register(container, new CachedProvider(container, new FactoryProvider(container, HolderType, ItemType, ItemProvider(container))));
                    break;
                case BindingKind.Pool:
                    Register(container, new CachedProvider(container, new PoolProvider(container, HolderType, ItemType, ItemProvider(container), InitialSize)));
                    break;
                default:
                    FinalizeNormal(container);
                    break;
            }
        }

        private void FinalizeNormal(DiContainer container)
        {
            if (From == FromKind.Instance)
            {
                foreach (Type contract in ContractTypes.Concat(ToTypes))
                {
                    if (Instance != null && !contract.IsInstanceOfType(Instance))
                    {
                        throw new ZenjectException("Invalid instance given when binding '" + TypeNames.Pretty(contract) + "': an object of type '"
                            + TypeNames.Pretty(Instance.GetType()) + "' does not derive from it.");
                    }
                }
                Register(container, new InstanceProvider(container, Instance));
                return;
            }
            if (From == FromKind.Method)
            {
                Register(container, Scoped(container, new MethodProvider(container, Method), null));
                return;
            }
            if (ToTypes.Count == 0)
            {
                foreach (Type contract in ContractTypes)
                {
                    container.Register(new BindingKey(contract, Identifier), Scoped(container, Creator(container, contract), contract), Condition, NonLazy);
                }
                return;
            }
            foreach (Type concrete in ToTypes)
            {
                foreach (Type contract in ContractTypes)
                {
                    if (!contract.IsAssignableFrom(concrete))
                    {
                        throw new ZenjectException("Invalid type given during bind command: '" + TypeNames.Pretty(concrete) + "' does not derive from '" + TypeNames.Pretty(contract) + "'.");
                    }
                }
                Register(container, Scoped(container, Creator(container, concrete), concrete));
            }
        }

        private void Register(DiContainer container, Provider provider)
        {
            foreach (Type contract in ContractTypes)
            {
                container.Register(new BindingKey(contract, Identifier), provider, Condition, NonLazy);
            }
        }

        // A binding with AsSingle or AsCached keeps one object for all the contracts of its statement.
        private Provider Scoped(DiContainer container, Provider provider, Type concrete)
        {
            if (Scope != ScopeKind.Single && Scope != ScopeKind.Cached)
            {
                return provider;
            }
            bool creates = From == FromKind.New || From == FromKind.ComponentInNewPrefab || From == FromKind.NewComponentOn;
            if (Scope == ScopeKind.Single && creates && concrete != null)
            {
                container.MarkSingle(concrete, ConcreteIdentifier);
            }
            return new CachedProvider(container, provider);
        }

        private Provider ItemProvider(DiContainer container)
        {
            Type concrete = ToTypes.Count > 0 ? ToTypes[0] : ItemType;
            if (!ItemType.IsAssignableFrom(concrete))
            {
                throw new ZenjectException("Invalid type given during bind command: '" + TypeNames.Pretty(concrete) + "' does not derive from '" + TypeNames.Pretty(ItemType) + "'.");
            }
            if (From == FromKind.Instance || From == FromKind.Method)
            {
                return From == FromKind.Instance ? new InstanceProvider(container, Instance) : (Provider)new MethodProvider(container, Method);
            }
            return Creator(container, concrete);
        }

        private Provider Creator(DiContainer container, Type concrete)
        {
            switch (From)
            {
                case FromKind.ComponentInHierarchy:
                    return new HierarchyProvider(container, concrete, IncludeInactive);
                case FromKind.ComponentInNewPrefab:
                    return new PrefabProvider(container, concrete, Prefab, ParentTransform, GroupName, Arguments);
                case FromKind.NewComponentOn:
                    return new NewComponentOnProvider(container, concrete, TargetGameObject, Arguments);
                case FromKind.SubContainerPrefab:
                    return new SubContainerPrefabProvider(container, concrete, Prefab, ParentTransform, GroupName);
                default:
                    return new NewProvider(container, concrete, Arguments);
            }
        }
    }

    // Returned by every Bind call; each method changes the pending binding and returns the binder for chaining.
    public class FromBinder<TContract>
    {
        internal readonly BindInfo Info;

        internal FromBinder(BindInfo info)
        {
            Info = info;
        }

        public FromBinder<TContract> WithId(object identifier)
        {
            Info.Identifier = identifier;
            return this;
        }

        public FromBinder<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            Info.ToTypes.Clear();
            Info.ToTypes.Add(typeof(TConcrete));
            return new FromBinder<TConcrete>(Info);
        }

        public FromBinder<TContract> FromInstance(TContract instance)
        {
            Info.From = FromKind.Instance;
            Info.Instance = instance;
            return this;
        }

        public FromBinder<TContract> FromMethod(Func<InjectContext, TContract> method)
        {
            Info.From = FromKind.Method;
            Info.Method = context => method(context);
            return this;
        }

        public FromBinder<TContract> FromComponentInHierarchy(bool includeInactive = true)
        {
            Info.From = FromKind.ComponentInHierarchy;
            Info.IncludeInactive = includeInactive;
            return this;
        }

        public FromBinder<TContract> FromComponentInNewPrefab(Object prefab)
        {
            Info.From = FromKind.ComponentInNewPrefab;
            Info.Prefab = prefab;
            return this;
        }

        public FromBinder<TContract> FromNewComponentOn(GameObject gameObject)
        {
            Info.From = FromKind.NewComponentOn;
            Info.TargetGameObject = gameObject;
            return this;
        }

        public SubContainerBinder<TContract> FromSubContainerResolve()
        {
            return new SubContainerBinder<TContract>(this);
        }

        /// <summary>
        /// Zenject offers UnderTransform only where a GameObject is created. Here any binding
        /// stores it, but Creator reads ParentTransform only for new-prefab and
        /// sub-container-prefab bindings, and the value is otherwise dropped.
        /// </summary>
        public FromBinder<TContract> UnderTransform(Transform parent)
        {
            Info.ParentTransform = parent;
            return this;
        }

        public FromBinder<TContract> UnderTransformGroup(string groupName)
        {
            Info.GroupName = groupName;
            return this;
        }

        public FromBinder<TContract> AsSingle()
        {
            Info.Scope = ScopeKind.Single;
            return this;
        }

        public FromBinder<TContract> AsCached()
        {
            Info.Scope = ScopeKind.Cached;
            return this;
        }

        public FromBinder<TContract> AsTransient()
        {
            Info.Scope = ScopeKind.Transient;
            return this;
        }

        public FromBinder<TContract> WithConcreteId(object concreteIdentifier)
        {
            Info.ConcreteIdentifier = concreteIdentifier;
            return this;
        }

        public FromBinder<TContract> WithArguments(params object[] arguments)
        {
            foreach (object argument in arguments)
            {
                if (argument == null)
                {
                    throw new ZenjectException("WithArguments cannot take null values: the container matches arguments by their type.");
                }
            }
            Info.Arguments.Clear();
            Info.Arguments.AddRange(arguments);
            return this;
        }

        public FromBinder<TContract> WhenInjectedInto<TTarget>()
        {
            Type target = typeof(TTarget);
            Info.Condition = context => context.ObjectType != null && target.IsAssignableFrom(context.ObjectType);
            return this;
        }

        public FromBinder<TContract> WhenInjectedInto(params Type[] targets)
        {
            Info.Condition = context => context.ObjectType != null && targets.Any(t => t.IsAssignableFrom(context.ObjectType));
            return this;
        }

        public FromBinder<TContract> NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }

        /// <summary>
        /// Zenject offers WithInitialSize only on memory-pool bindings. Here any binding accepts
        /// it, but Apply passes InitialSize on only when the binding kind is Pool.
        /// </summary>
        public FromBinder<TContract> WithInitialSize(int size)
        {
            Info.InitialSize = size;
            return this;
        }
    }

    public class SubContainerBinder<TContract>
    {
        private readonly FromBinder<TContract> binder;

        internal SubContainerBinder(FromBinder<TContract> binder)
        {
            this.binder = binder;
        }

        public FromBinder<TContract> ByNewContextPrefab(Object prefab)
        {
            binder.Info.From = FromKind.SubContainerPrefab;
            binder.Info.Prefab = prefab;
            return binder;
        }
    }
}
