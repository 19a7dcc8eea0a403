/*
 * Binds the serialized settings so that only the window manager receives them, then binds one
 * manager under every interface it implements.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Debugging
{
    public class SceneDebuggerWindowManagerInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
    {
        [SerializeField]
        private SceneDebuggerWindowManager.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<SceneDebuggerWindowManager>();
            Container.BindInterfacesTo<SceneDebuggerWindowManager>().AsSingle();
        }
    }
}
