using SongsOfConquest.Client.Menu;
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
            Container.BindInterfacesAndSelfTo<LaunchSettings>().FromInstance(new LaunchSettings()).AsSingle();
            Container.Bind<IMenuSystemManager>().To<MenuSystemManager>().AsSingle();
            Container.Bind<ZenjectSceneLoader>().AsSingle();
            MenuSystemInstaller.InstallMenuSystemBase(Container);
        }
    }
}
