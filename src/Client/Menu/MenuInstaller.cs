using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    //Main installer for the menu system.
    [CreateAssetMenu(fileName = "MenuInstaller", menuName = "Commanders/Menu/MenuInstaller")]
    public class MenuInstaller : ScriptableObjectInstaller<MenuInstaller>
    {
        public override void InstallBindings()
        {
            Debug.Log("Install menu system");
            // Sub-installers are found under the container's default parent transform and
            // installed before MenuSystem is bound, so their bindings are registered in the same
            // container by the time MenuSystem is resolved.
            FindBindAndInstallMonoInstallers(Container.DefaultParent);
            // NonLazy makes the single shared MenuSystem get created when the container starts,
            // not on first request.
            Container.BindInterfacesAndSelfTo<MenuSystem>().AsSingle().NonLazy();
        }

        private void FindBindAndInstallMonoInstallers(Transform root, bool stopIfContextIsFound = false)
        {
            List<MonoInstaller> childInstallers = new List<MonoInstaller>();
            MenuContext.FindMonoInstallersRecursively(childInstallers, root, stopIfContextIsFound);

            foreach (MonoInstaller subInstaller in childInstallers)
            {
                Debug.Log("Installing "+subInstaller.name);
                Container.Inject(subInstaller); //We explicitly call inject on the subinstaller, because it is added lazily and not registered through sceneContext.
                // Inject must run first so the sub-installer's own injected fields are filled
                // before its bindings are installed.
                subInstaller.InstallBindings();
            }
        }
    }
}
