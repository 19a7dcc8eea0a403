/*
 * Registers the menu scene's bindings in a Zenject container: an optional exception detector, the
 * confirm popup found in the scene, a single eagerly created MenuSystem, and shared scene-loading
 * and async-task services.
 */
namespace SongsOfConquest.Client.Menu
{
    using global::Zenject;
    using global::RuntimeTools;
    using SongsOfConquest.Client.Adventure;
    using SongsOfConquest.Client.Menu.Loading;
    using SongsOfConquest.Client.Settings;
    using SongsOfConquest.Common.Gamestate;
    using UnityEngine;

    [CreateAssetMenu(fileName = "MenuSystem", menuName = "Commanders/Installers/MenuSystem Installer")]
    public class MenuSystemInstaller : ScriptableObjectInstaller<MenuSystemInstaller>
    {
        [Inject] private LaunchSettings _launchSettings;

        public override void InstallBindings()
        {
            if (_launchSettings.EnableExceptionDetector) { ExceptionDetectorInstaller.InstallBindings(Container); }

            Container.Bind<ConfirmPopup>().FromComponentInHierarchy().AsSingle();

            // Zenject runs lower orders first, so 9999 puts MenuSystem's initialize, tick and
            // dispose callbacks after bindings left at the default order.
            Container.BindExecutionOrder<MenuSystem>(9999);
            Container.BindInterfacesAndSelfTo<MenuSystem>().AsSingle().NonLazy();

            InstallMenuSystemBase(Container);
        }

        public static void InstallMenuSystemBase(DiContainer container)
        {
            // Static and guarded by HasBinding so other installers can share it; whichever binding
            // is added first stays, and a repeated call adds nothing.
            if (!container.HasBinding<ISceneLoader>())
            {
                container.Bind<ISceneLoader>().To<SceneLoader>().AsSingle();
            }

            if (!container.HasBinding<Fennelia.Utilities.IAsyncTaskProcessor>())
            {
                container.BindInterfacesAndSelfTo<Fennelia.Utilities.AsyncTaskProcessor>().AsSingle();
            }
        }
    }
}
