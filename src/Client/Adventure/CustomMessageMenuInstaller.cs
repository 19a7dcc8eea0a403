using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Installer of the custom message menu prefab's context: the menu is the component in the prefab.
    /// </summary>
    public class CustomMessageMenuInstaller : MonoInstaller<CustomMessageMenuInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<ICustomMessageMenu>().To<CustomMessageMenu>().FromComponentInHierarchy().AsSingle();
        }
    }
}
