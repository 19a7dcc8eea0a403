// Stand-in for Zenject's ProjectContext: the root context that lives across scenes; every scene container is its child.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class ProjectContext : Context
    {
        private static ProjectContext instance;
        private DiContainer container;

        public override DiContainer Container => container;

        // Created empty on first use when the host did not call Create.
        public static ProjectContext Instance
        {
            get
            {
                if (instance == null)
                {
                    Create(Enumerable.Empty<IInstaller>());
                }
                return instance;
            }
        }

        public static bool HasInstance => instance != null;

        // Host entry point: builds the "ProjectContext" object (kept across scene loads), installs the given
        // MonoInstallers, ScriptableObjectInstallers and plain Installers, injects, creates NonLazy bindings and initializes.
        public static ProjectContext Create(IEnumerable<IInstaller> installers)
        {
            if (instance != null)
            {
                throw new ZenjectException("The project context already exists.");
            }
            List<IInstaller> list = installers?.ToList() ?? new List<IInstaller>();
            GameObject gameObject = new GameObject("ProjectContext");
            DontDestroyOnLoad(gameObject);
            ProjectContext context = gameObject.AddComponent<ProjectContext>();
            context.Installers = list.OfType<MonoInstaller>();
            context.ScriptableObjectInstallers = list.OfType<ScriptableObjectInstaller>();
            context.NormalInstallers = list.OfType<InstallerBase>();
            IInstaller unknown = list.FirstOrDefault(installer => !(installer is MonoInstaller) && !(installer is ScriptableObjectInstaller) && !(installer is InstallerBase));
            if (unknown != null)
            {
                throw new ZenjectException("Installer '" + unknown.GetType().Name + "' is not a MonoInstaller, ScriptableObjectInstaller or Installer.");
            }
            instance = context;
            context.container = new DiContainer();
            context.container.DefaultParent = gameObject.transform;
            context.InstallAndResolve(context.container, typeof(ProjectKernel), null).Initialize();
            return context;
        }

        public override IEnumerable<GameObject> GetRootGameObjects()
        {
            return new[] { gameObject };
        }

        protected override void GetInjectableMonoBehaviours(List<MonoBehaviour> result)
        {
            CollectOwnHierarchy(result);
        }
    }
}
