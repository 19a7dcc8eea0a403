// Stand-in for Zenject's GameObjectContext: a sub-container for one object (often a prefab instance), installed when its parent injects it.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class GameObjectContext : Context
    {
        private DiContainer container;

        public override DiContainer Container => container;

        public override IEnumerable<GameObject> GetRootGameObjects()
        {
            return new[] { gameObject };
        }

        protected override void GetInjectableMonoBehaviours(List<MonoBehaviour> result)
        {
            CollectOwnHierarchy(result);
        }

        // Called by the parent container's injection: installs the MonoInstallers of this object into a child container.
        [Inject]
        private void Construct(DiContainer parentContainer)
        {
            if (container != null)
            {
                throw new ZenjectException("GameObjectContext '" + name + "' was injected twice.");
            }
            container = parentContainer.CreateSubContainer();
            container.DefaultParent = transform;
            MonoKernel kernel = InstallAndResolve(container, typeof(DefaultGameObjectKernel), null);
            if (SceneContext.IsRunning)
            {
                SceneContext.DeferInitialize(kernel);
            }
            else
            {
                kernel.Initialize();
            }
        }
    }
}
