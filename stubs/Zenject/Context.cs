// Stand-in for Zenject's Context: a MonoBehaviour owning a container; installs its installers, injects its hierarchy and starts its kernel.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        [SerializeField] private List<MonoInstaller> monoInstallers = new List<MonoInstaller>();
        [SerializeField] private List<ScriptableObjectInstaller> scriptableObjectInstallers = new List<ScriptableObjectInstaller>();
        private readonly List<InstallerBase> normalInstallers = new List<InstallerBase>();

        public abstract DiContainer Container { get; }

        // MonoInstallers to run; when none are set, those on the context's own game object are used.
        public IEnumerable<MonoInstaller> Installers
        {
            get => monoInstallers;
            set => Replace(monoInstallers, value);
        }

        public IEnumerable<ScriptableObjectInstaller> ScriptableObjectInstallers
        {
            get => scriptableObjectInstallers;
            set => Replace(scriptableObjectInstallers, value);
        }

        public IEnumerable<InstallerBase> NormalInstallers
        {
            get => normalInstallers;
            set => Replace(normalInstallers, value);
        }

        public abstract IEnumerable<GameObject> GetRootGameObjects();

        protected abstract void GetInjectableMonoBehaviours(List<MonoBehaviour> result);

        private static void Replace<T>(List<T> list, IEnumerable<T> items)
        {
            List<T> copy = items?.ToList() ?? new List<T>();
            list.Clear();
            list.AddRange(copy);
        }

        // Queues the hierarchy, runs extra bindings, the hierarchy's ZenjectBindings and the installers (plain, scriptable object, then mono),
        // injects what is still queued, builds the kernel and creates the NonLazy bindings. Initialize is left to the caller.
        internal MonoKernel InstallAndResolve(DiContainer container, Type kernelType, Action<DiContainer> extraBindings)
        {
            container.OwnerContext = this;
            List<MonoBehaviour> injectables = new List<MonoBehaviour>();
            GetInjectableMonoBehaviours(injectables);
            foreach (MonoBehaviour behaviour in injectables)
            {
                if (behaviour != this)
                {
                    container.QueueForInject(behaviour);
                }
            }
            extraBindings?.Invoke(container);
            injectables.OfType<ZenjectBinding>().ToList().ForEach(binding => binding.Install(container));
            List<IInstaller> installers = new List<IInstaller>();
            installers.AddRange(normalInstallers);
            installers.AddRange(scriptableObjectInstallers.Where(installer => installer != null));
            List<MonoInstaller> monos = monoInstallers.Where(installer => installer != null).ToList();
            installers.AddRange(monos.Count > 0 ? monos : GetComponents<MonoInstaller>().ToList());
            foreach (IInstaller installer in installers)
            {
                container.Inject(installer);
                installer.InstallBindings();
            }
            container.FlushInjectQueue();
            MonoKernel kernel = GetComponent(kernelType) as MonoKernel;
            if (kernel == null || kernel.IsSetUp)
            {
                kernel = (MonoKernel)gameObject.AddComponent(kernelType);
            }
            kernel.Setup(container);
            container.ResolveNonLazy();
            return kernel;
        }

        // The context's own behaviours (except itself and kernels), then everything below it.
        protected void CollectOwnHierarchy(List<MonoBehaviour> result)
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                if (behaviour != this && !(behaviour is MonoKernel))
                {
                    result.Add(behaviour);
                }
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                DiContainer.CollectInjectables(transform.GetChild(i).gameObject, result);
            }
        }
    }
}
