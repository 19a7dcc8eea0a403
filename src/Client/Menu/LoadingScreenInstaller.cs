using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Installer of the loading screen scene, which the scene loader shows while a scene loads.
    /// </summary>
    public class LoadingScreenInstaller : MonoInstaller<LoadingScreenInstaller>
    {
        [SerializeField] private LoadingScreenMenu.Settings _settings;
        [SerializeField] private LoadingScreenManifest _manifest;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings).WhenInjectedInto<LoadingScreenMenu>();
            Container.BindInstance(_manifest).WhenInjectedInto<LoadingScreenMenu>();
            Container.BindInterfacesAndSelfTo<LoadingScreenMenu>().AsSingle().NonLazy();
        }
    }
}
