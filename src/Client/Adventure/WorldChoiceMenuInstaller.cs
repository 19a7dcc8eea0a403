using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Installer of the world choice menu prefab's context: the menu is the component in the prefab.
    /// </summary>
    public class WorldChoiceMenuInstaller : MonoInstaller<WorldChoiceMenuInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IWorldChoiceMenu>().To<WorldChoiceMenu>().FromComponentInHierarchy().AsSingle();
        }
    }
}
