// Stand-in for Zenject's SceneContext: the context of one loaded scene; the host adds it, gives it installers and calls Run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : Context
    {
        // Set by ZenjectSceneLoader; the next SceneContext to run installs it before its installers, then clears it.
        public static Action<DiContainer> ExtraBindingsInstallMethod;

        private static int running;
        private static readonly List<MonoKernel> deferredKernels = new List<MonoKernel>();
        private DiContainer container;

        public override DiContainer Container => container;

        // When true (the default) new objects made by the container go under this object, else to the scene root.
        public bool ParentNewObjectsUnderSceneContext { get; set; } = true;

        // The container of the scene this one's parent contract names (another loaded scene's), else the project's.
        public DiContainer ParentContainer { get; set; }

        internal static bool IsRunning => running > 0;

        // Sub-context kernels created while a scene starts are initialized right after the scene's own kernel.
        internal static void DeferInitialize(MonoKernel kernel)
        {
            deferredKernels.Add(kernel);
        }

        // Child of the project container: binds ZenjectSceneLoader and the extra bindings, runs the installers,
        // injects every MonoBehaviour of the scene (inactive ones too), creates NonLazy bindings, then initializes.
        // beforeInitialize runs between the injection and Initialize: the host wakes the scene's objects there,
        // as the engine runs their Awake after the context's own.
        public void Run(Action beforeInitialize = null)
        {
            if (container != null)
            {
                throw new ZenjectException("SceneContext.Run was called twice on '" + name + "'.");
            }
            DiContainer parent = ParentContainer ?? ProjectContext.Instance.Container;
            container = parent.CreateSubContainer();
            container.DefaultParent = ParentNewObjectsUnderSceneContext ? transform : null;
            Action<DiContainer> extraBindings = ExtraBindingsInstallMethod;
            ExtraBindingsInstallMethod = null;
            int firstDeferred = deferredKernels.Count;
            MonoKernel kernel;
            List<MonoKernel> deferred;
            running++;
            try
            {
                kernel = InstallAndResolve(container, typeof(SceneKernel), newContainer =>
                {
                    newContainer.Bind<ZenjectSceneLoader>().AsSingle();
                    extraBindings?.Invoke(newContainer);
                });
            }
            finally
            {
                running--;
                deferred = deferredKernels.GetRange(firstDeferred, deferredKernels.Count - firstDeferred);
                deferredKernels.RemoveRange(firstDeferred, deferred.Count);
            }
            beforeInitialize?.Invoke();
            kernel.Initialize();
            foreach (MonoKernel subKernel in deferred)
            {
                if (subKernel != null)
                {
                    subKernel.Initialize();
                }
            }
        }

        public override IEnumerable<GameObject> GetRootGameObjects()
        {
            return gameObject.scene.GetRootGameObjects();
        }

        protected override void GetInjectableMonoBehaviours(List<MonoBehaviour> result)
        {
            foreach (GameObject root in GetRootGameObjects())
            {
                DiContainer.CollectInjectables(root, result);
            }
        }
    }
}
