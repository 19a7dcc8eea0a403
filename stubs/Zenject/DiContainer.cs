// Stand-in for Zenject's DiContainer: holds bindings, resolves dependencies through parent containers, and queues objects for injection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    internal readonly struct BindingKey : IEquatable<BindingKey>
    {
        public readonly Type Type;
        public readonly object Identifier;

        public BindingKey(Type type, object identifier)
        {
            Type = type;
            Identifier = identifier;
        }

        public bool Equals(BindingKey other)
        {
            return Type == other.Type && Equals(Identifier, other.Identifier);
        }

        public override bool Equals(object obj)
        {
            return obj is BindingKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() * 31 + (Identifier?.GetHashCode() ?? 0);
        }
    }

    internal sealed class ProviderInfo
    {
        public BindingKey Key;
        public Provider Provider;
        public Func<InjectContext, bool> Condition;
        public bool NonLazy;
        public DiContainer Container;
    }

    public partial class DiContainer
    {
        // Providers whose object is being constructed; one re-entry is allowed (nested creations), a second means a cycle.
        private static readonly Dictionary<Provider, int> constructing = new Dictionary<Provider, int>();

        private readonly DiContainer parentContainer;
        private readonly Dictionary<BindingKey, List<ProviderInfo>> providers = new Dictionary<BindingKey, List<ProviderInfo>>();
        private readonly List<ProviderInfo> providerOrder = new List<ProviderInfo>();
        private readonly List<BindInfo> pendingBindings = new List<BindInfo>();
        private readonly List<object> injectQueue = new List<object>();
        private readonly HashSet<object> queued = new HashSet<object>(ReferenceEqualityComparer.Instance);
        private readonly HashSet<(Type, object)> singles = new HashSet<(Type, object)>();
        private Transform defaultParent;
        private bool hasDefaultParent;

        internal readonly List<KeyValuePair<Type, int>> ExecutionOrders = new List<KeyValuePair<Type, int>>();
        internal Context OwnerContext;

        public DiContainer() : this(null)
        {
        }

        private DiContainer(DiContainer parentContainer)
        {
            this.parentContainer = parentContainer;
            // Only DiContainer is bound to the new container here, whereas Zenject binds both
            // DiContainer and IInstantiator to it.
            Bind<DiContainer>().FromInstance(this);
        }

        // Where new game objects go when no parent is given; a sub-container uses its parent's unless set.
        public Transform DefaultParent
        {
            get => hasDefaultParent ? defaultParent : parentContainer?.DefaultParent;
            set
            {
                defaultParent = value;
                hasDefaultParent = true;
            }
        }

        public DiContainer CreateSubContainer()
        {
            return new DiContainer(this);
        }

        // ---- Binding ----

        public FromBinder<TContract> Bind<TContract>()
        {
            return new FromBinder<TContract>(StartBinding(BindingKind.Normal, typeof(TContract)));
        }

        public FromBinder<object> Bind(params Type[] contractTypes)
        {
            return new FromBinder<object>(StartBinding(BindingKind.Normal, contractTypes));
        }

        public FromBinder<TContract> BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        public FromBinder<TConcrete> BindInterfacesTo<TConcrete>()
        {
            BindInfo info = StartBinding(BindingKind.Normal, typeof(TConcrete).GetInterfaces());
            info.ToTypes.Add(typeof(TConcrete));
            return new FromBinder<TConcrete>(info);
        }

        public FromBinder<TConcrete> BindInterfacesAndSelfTo<TConcrete>()
        {
            BindInfo info = StartBinding(BindingKind.Normal, typeof(TConcrete).GetInterfaces().Append(typeof(TConcrete)).ToArray());
            info.ToTypes.Add(typeof(TConcrete));
            return new FromBinder<TConcrete>(info);
        }

        public FromBinder<TContract> Rebind<TContract>()
        {
            Unbind<TContract>();
            return Bind<TContract>();
        }

        // Removes this container's bindings of the type without an id; parent bindings are untouched.
        public bool Unbind<TContract>()
        {
            FlushBindings();
            BindingKey key = new BindingKey(typeof(TContract), null);
            if (!providers.Remove(key))
            {
                return false;
            }
            providerOrder.RemoveAll(info => info.Key.Equals(key));
            return true;
        }

        public FromBinder<TValue> BindFactory<TValue, TFactory>() where TFactory : PlaceholderFactory<TValue>
        {
            BindInfo info = StartBinding(BindingKind.Factory, typeof(TFactory));
            info.ItemType = typeof(TValue);
            info.HolderType = typeof(TFactory);
            return new FromBinder<TValue>(info);
        }

        public FromBinder<TItemContract> BindMemoryPool<TItemContract, TPool>()
        {
            return BindPool<TItemContract>(typeof(TPool), typeof(TPool));
        }

        // The pool is reachable through TPoolContract (and through TPoolConcrete too when asked).
        public FromBinder<TItemContract> BindMemoryPoolCustomInterface<TItemContract, TPoolConcrete, TPoolContract>(bool includeConcreteType = false)
            where TPoolConcrete : TPoolContract
        {
            return includeConcreteType
                ? BindPool<TItemContract>(typeof(TPoolConcrete), typeof(TPoolContract), typeof(TPoolConcrete))
                : BindPool<TItemContract>(typeof(TPoolConcrete), typeof(TPoolContract));
        }

        // Lower orders initialize, tick and dispose first; unlisted types use 0.
        public void BindExecutionOrder<T>(int order)
        {
            ExecutionOrders.Add(new KeyValuePair<Type, int>(typeof(T), order));
        }

        private FromBinder<TItem> BindPool<TItem>(Type poolType, params Type[] contracts)
        {
            BindInfo info = StartBinding(BindingKind.Pool, contracts);
            info.ItemType = typeof(TItem);
            info.HolderType = poolType;
            return new FromBinder<TItem>(info);
        }

        private BindInfo StartBinding(BindingKind kind, params Type[] contracts)
        {
            FlushBindings();
            BindInfo info = new BindInfo { Kind = kind };
            info.ContractTypes.AddRange(contracts);
            pendingBindings.Add(info);
            return info;
        }

        // Bind statements are finished by their fluent calls, so they become providers only at the next container call.
        internal void FlushBindings()
        {
            while (pendingBindings.Count > 0)
            {
                BindInfo info = pendingBindings[0];
                pendingBindings.RemoveAt(0);
                info.Apply(this);
            }
        }

        internal void Register(BindingKey key, Provider provider, Func<InjectContext, bool> condition, bool nonLazy)
        {
            ProviderInfo info = new ProviderInfo { Key = key, Provider = provider, Condition = condition, NonLazy = nonLazy, Container = this };
            if (!providers.TryGetValue(key, out List<ProviderInfo> list))
            {
                list = new List<ProviderInfo>();
                providers[key] = list;
            }
            list.Add(info);
            providerOrder.Add(info);
        }

        internal void MarkSingle(Type concreteType, object concreteIdentifier)
        {
            if (!singles.Add((concreteType, concreteIdentifier)))
            {
                throw new ZenjectException("Type '" + TypeNames.Pretty(concreteType) + "' is bound with AsSingle more than once in the same container. "
                    + "Bind it in one statement with all its contracts, or use AsCached for separate objects.");
            }
        }

        // ---- Resolving ----

        public bool HasBinding<TContract>()
        {
            return FindMatches(Request(typeof(TContract), null, true)).Count > 0;
        }

        public TContract Resolve<TContract>()
        {
            return (TContract)Resolve(typeof(TContract));
        }

        public object Resolve(Type contractType)
        {
            return ResolveContext(Request(contractType, null, false), out _);
        }

        public TContract ResolveId<TContract>(object identifier)
        {
            return (TContract)ResolveContext(Request(typeof(TContract), identifier, false), out _);
        }

        public TContract TryResolve<TContract>() where TContract : class
        {
            return (TContract)ResolveContext(Request(typeof(TContract), null, true), out _);
        }

        public List<TContract> ResolveAll<TContract>()
        {
            return ResolveAllObjects(Request(typeof(TContract), null, true)).Cast<TContract>().ToList();
        }

        private InjectContext Request(Type type, object identifier, bool optional)
        {
            return new InjectContext(this, type, identifier, optional, null, null, null, null, false);
        }

        internal object ResolveContext(InjectContext context, out bool found)
        {
            ProviderInfo match = FindUnique(context);
            if (match != null)
            {
                found = true;
                return CreateFrom(match, context);
            }
            Type elementType = ListElementType(context.MemberType);
            if (elementType != null)
            {
                List<object> items = ResolveAllObjects(context.WithMemberType(elementType));
                if (items.Count > 0 || context.Optional)
                {
                    IList list = context.MemberType.IsArray
                        ? Array.CreateInstance(elementType, items.Count)
                        : (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (list.IsFixedSize) list[i] = items[i]; else list.Add(items[i]);
                    }
                    found = true;
                    return list;
                }
            }
            found = false;
            if (!context.Optional)
            {
                throw new ZenjectException("Unable to resolve " + context.Describe() + ". Object graph:\n" + context.ObjectGraph());
            }
            return null;
        }

        internal List<object> ResolveAllObjects(InjectContext context)
        {
            List<object> results = new List<object>();
            foreach ((ProviderInfo info, int _) in FindMatches(context))
            {
                object instance = CreateFrom(info, context);
                if (instance != null)
                {
                    results.Add(instance);
                }
            }
            return results;
        }

        // Matching bindings of this container, then of each parent in turn (only this one for local requests).
        private List<(ProviderInfo, int)> FindMatches(InjectContext context)
        {
            List<(ProviderInfo, int)> matches = new List<(ProviderInfo, int)>();
            BindingKey key = new BindingKey(context.MemberType, context.Identifier);
            int distance = 0;
            for (DiContainer container = this; container != null; container = container.parentContainer, distance++)
            {
                container.FlushBindings();
                if (container.providers.TryGetValue(key, out List<ProviderInfo> list))
                {
                    foreach (ProviderInfo info in list.ToArray())
                    {
                        if (info.Condition == null || info.Condition(context))
                        {
                            matches.Add((info, distance));
                        }
                    }
                }
                if (context.LocalOnly)
                {
                    break;
                }
            }
            return matches;
        }

        // The closest container wins; within one container a conditional binding beats an unconditional one.
        private ProviderInfo FindUnique(InjectContext context)
        {
            ProviderInfo best = null;
            int bestDistance = int.MaxValue;
            bool ambiguous = false;
            foreach ((ProviderInfo info, int distance) in FindMatches(context))
            {
                if (distance > bestDistance)
                {
                    continue;
                }
                if (distance < bestDistance)
                {
                    best = info;
                    bestDistance = distance;
                    ambiguous = false;
                }
                else if (info.Condition != null && best.Condition == null)
                {
                    best = info;
                    ambiguous = false;
                }
                else if ((info.Condition != null) == (best.Condition != null))
                {
                    ambiguous = true;
                }
            }
            if (ambiguous)
            {
                throw new ZenjectException("Found multiple matches when only one was expected for " + context.Describe() + ". Object graph:\n" + context.ObjectGraph());
            }
            return best;
        }

        private static object CreateFrom(ProviderInfo info, InjectContext context)
        {
            return info.Container.CreateFrom(info.Provider, context);
        }

        internal object CreateFrom(Provider provider, InjectContext context)
        {
            constructing.TryGetValue(provider, out int depth);
            if (depth >= 2)
            {
                throw new ZenjectException("Circular dependency detected while resolving " + context.Describe() + ". Object graph:\n" + context.ObjectGraph());
            }
            constructing[provider] = depth + 1;
            object instance;
            Action inject;
            try
            {
                instance = provider.Create(context, out inject);
            }
            finally
            {
                if (depth == 0)
                {
                    constructing.Remove(provider);
                }
                else
                {
                    constructing[provider] = depth;
                }
            }
            inject?.Invoke();
            return instance;
        }

        private static Type ListElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (!type.IsGenericType)
            {
                return null;
            }
            Type definition = type.GetGenericTypeDefinition();
            bool isList = definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>);
            return isList ? type.GetGenericArguments()[0] : null;
        }

        // Creates every NonLazy binding of this container, straight from its provider (conditions do not apply).
        internal void ResolveNonLazy()
        {
            FlushBindings();
            foreach (ProviderInfo info in providerOrder.Where(info => info.NonLazy).ToList())
            {
                CreateFrom(info, new InjectContext(this, info.Key.Type, info.Key.Identifier, true, null, null, null, null, true));
            }
        }

        internal Context NearestContext()
        {
            for (DiContainer container = this; container != null; container = container.parentContainer)
            {
                if (container.OwnerContext != null)
                {
                    return container.OwnerContext;
                }
            }
            return null;
        }

        // ---- Injection queue ----

        // Objects queued here are injected when the context starts, or earlier when something resolves them.
        public void QueueForInject(object instance)
        {
            if (instance != null && queued.Add(instance))
            {
                injectQueue.Add(instance);
            }
        }

        // Injects the object now if it is still waiting in this container's (or a parent's) queue.
        public T LazyInject<T>(T instance)
        {
            for (DiContainer container = this; container != null && instance != null; container = container.parentContainer)
            {
                if (container.queued.Contains(instance))
                {
                    container.Inject(instance);
                    break;
                }
            }
            return instance;
        }

        internal void FlushInjectQueue()
        {
            while (injectQueue.Count > 0)
            {
                object next = injectQueue[0];
                injectQueue.RemoveAt(0);
                queued.Remove(next);
                if (!(next is UnityEngine.Object unityObject) || unityObject)
                {
                    Inject(next);
                }
            }
        }

        private void TakeFromQueues(object instance)
        {
            for (DiContainer container = this; container != null; container = container.parentContainer)
            {
                if (container.queued.Remove(instance))
                {
                    container.injectQueue.RemoveAt(container.injectQueue.FindIndex(item => ReferenceEquals(item, instance)));
                }
            }
        }
    }
}
