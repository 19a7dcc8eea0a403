/*
 * Registers the client's long-lived services in the project-level Zenject container. These include
 * settings, menu system management, input, waiters, audio, logging, bug reporting, debug stats and
 * rich presence. Most are singletons. A few are resolved through factory methods that forward to
 * another binding, so several contracts share one instance.
 */
using Fennelia.Client.InputManagement;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Debugging;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.BugReporting;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Binds the client's project-wide classes, which live across scene loads.
    /// </summary>
    public class ProjectInstaller : Installer<ProjectInstaller>
    {
        public override void InstallBindings()
        {
            // LaunchSettings is created here eagerly and exposed under its interfaces and its own
            // type.
            Container.BindInterfacesAndSelfTo<LaunchSettings>().FromInstance(new LaunchSettings()).AsSingle();
            Container.Bind<IMenuSystemManager>().To<MenuSystemManager>().AsSingle();
            Container.Bind<ZenjectSceneLoader>().AsSingle();
            Container.Bind<MainMenuManagerContainer>().AsSingle();
            // The scene loader's operations are built from this container: they get the menu system of the loaded scene.
            Container.Bind<IMenuSystem>().FromMethod(context => context.Container.Resolve<IMenuSystemManager>().Main).AsTransient();
            MenuSystemInstaller.InstallMenuSystemBase(Container);

            // NonLazy, so the input manager is created when the container starts even if nothing
            // has requested it yet.
            Container.BindInterfacesAndSelfTo<UnityInputManager>().AsSingle().NonLazy();
            // Maps the concrete InputManager type to the same UnityInputManager singleton rather
            // than creating a second instance.
            Container.Bind<InputManager>().FromMethod(context => context.Container.Resolve<UnityInputManager>()).AsSingle();
            // The screen is taken from whatever IInputManager resolves to, here the
            // UnityInputManager bound above.
            Container.Bind<IScreen>().FromMethod(context => context.Container.Resolve<IInputManager>().Screen).AsSingle();
            Container.BindInterfacesAndSelfTo<GamepadGlobalHotkeys>().AsSingle();
            Container.BindInterfacesAndSelfTo<ClientSettings>().AsSingle();
            Container.BindInterfacesAndSelfTo<UISelectionLayerStack>().AsSingle();
            Container.BindInterfacesTo<CommandWaiter>().AsSingle();
            Container.BindInterfacesTo<SceneLoadingWaiter>().AsSingle();
            Container.BindInterfacesTo<PlatformNameManager>().AsSingle();
            Container.BindInterfacesTo<AOUtils>().AsSingle();
            Container.BindInterfacesTo<Adventure.AsyncOperations.Utils.AdventureGameFactory>().AsSingle();
            Container.BindInterfacesTo<LeakTracker>().AsSingle();
            Container.BindInterfacesTo<CameraDebugController>().AsSingle();
            Container.BindInterfacesTo<Audio.HotlinkManager>().AsSingle();
            // A fresh ScriptableObject instance is created in code rather than loaded from an
            // asset.
            Container.Bind<IMenuIconFactory>().FromInstance(UnityEngine.ScriptableObject.CreateInstance<MenuIconManifest>()).AsSingle();
            Container.BindInterfacesTo<Audio.AudioListenerController>().AsSingle();
            Container.BindInterfacesTo<Logging.GameLog>().AsSingle();
            BugReporterInstaller.Install(Container);
            // The stats-monitor installer is a ScriptableObject, so it is created, injected with
            // this container, and only then asked to install its bindings; this order gives it a
            // container to bind into.
            DebugStatsMonitorInstaller statsMonitor = UnityEngine.ScriptableObject.CreateInstance<DebugStatsMonitorInstaller>();
            Container.Inject(statsMonitor);
            statsMonitor.InstallBindings();
            RichPresence.RichPresenceInstaller.Install(Container);
            Container.BindInterfacesTo<RichPresence.DiscordRichPresenceService>().AsSingle();
            Container.BindInterfacesTo<RichPresence.SteamRichPresenceService>().AsSingle();
        }
    }
}
