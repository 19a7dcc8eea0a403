using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Installer of the world confirm menu prefab's context: the menu is the component in the prefab.
    /// </summary>
    public class WorldConfirmMenuInstaller : MonoInstaller<WorldConfirmMenuInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IWorldConfirmMenu>().To<WorldConfirmMenu>().FromComponentInHierarchy().AsSingle();
        }
    }
}
