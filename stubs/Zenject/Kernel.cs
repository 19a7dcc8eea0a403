// Stand-in for Zenject's kernels: a component on the context object that initializes, ticks and disposes the context's own bindings in execution order.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoKernel : MonoBehaviour
    {
        private List<IInitializable> initializables;
        private List<ITickable> tickables;
        private List<ILateTickable> lateTickables;
        private List<IFixedTickable> fixedTickables;
        private List<IDisposable> disposables;
        private List<ILateDisposable> lateDisposables;
        private bool initialized;
        private bool disposed;

        internal bool IsSetUp => initializables != null;

        // Creates everything bound locally to a lifecycle interface, ordered by BindExecutionOrder (lower first, then binding order).
        internal void Setup(DiContainer container)
        {
            initializables = Collect<IInitializable>(container);
            tickables = Collect<ITickable>(container);
            fixedTickables = Collect<IFixedTickable>(container);
            lateTickables = Collect<ILateTickable>(container);
            disposables = Collect<IDisposable>(container);
            lateDisposables = Collect<ILateDisposable>(container);
        }

        private List<T> Collect<T>(DiContainer container) where T : class
        {
            InjectContext request = new InjectContext(container, typeof(T), null, true, GetType(), this, null, null, true);
            return container.ResolveAllObjects(request).OfType<T>().Distinct<T>(ReferenceEqualityComparer.Instance)
                .OrderBy(item => Order(container, item)).ToList();
        }

        private static int Order(DiContainer container, object item)
        {
            foreach (KeyValuePair<Type, int> entry in container.ExecutionOrders)
            {
                if (entry.Key.IsInstanceOfType(item))
                {
                    return entry.Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// This class has no Start message, unlike Zenject's MonoKernel, which calls Initialize
        /// from Start. Here Initialize does nothing before Setup has filled the lists or on a
        /// second call.
        /// </summary>
        public void Initialize()
        {
            if (initialized || initializables == null)
            {
                return;
            }
            initialized = true;
            foreach (IInitializable initializable in initializables)
            {
                try
                {
                    initializable.Initialize();
                }
                catch (Exception exception) when (!(exception is ZenjectException))
                {
                    throw new ZenjectException("Error occurred while initializing IInitializable with type '" + TypeNames.Pretty(initializable.GetType()) + "': " + exception.Message, exception);
                }
            }
        }

        private void Update()
        {
            if (initialized && !disposed)
            {
                tickables.ForEach(tickable => tickable.Tick());
            }
        }

        private void FixedUpdate()
        {
            if (initialized && !disposed)
            {
                fixedTickables.ForEach(tickable => tickable.FixedTick());
            }
        }

        private void LateUpdate()
        {
            if (initialized && !disposed)
            {
                lateTickables.ForEach(tickable => tickable.LateTick());
            }
        }

        // Disposes every IDisposable then every ILateDisposable; one failing does not stop the others.
        private void OnDestroy()
        {
            if (disposed || disposables == null)
            {
                return;
            }
            disposed = true;
            foreach (IDisposable disposable in disposables)
            {
                Run(disposable.Dispose, disposable, "disposing IDisposable");
            }
            foreach (ILateDisposable lateDisposable in lateDisposables)
            {
                Run(lateDisposable.LateDispose, lateDisposable, "disposing ILateDisposable");
            }
        }

        private void Run(Action action, object target, string what)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogException(new ZenjectException("Error occurred while " + what + " with type '" + TypeNames.Pretty(target.GetType()) + "': " + exception.Message, exception), this);
            }
        }
    }

    public class SceneKernel : MonoKernel
    {
    }

    public class ProjectKernel : MonoKernel
    {
    }

    public class DefaultGameObjectKernel : MonoKernel
    {
    }
}
