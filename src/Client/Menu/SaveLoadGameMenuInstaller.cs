using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Binds the save/load menu of a scene whose menu system offers saving and loading; the
    /// settings reach only that menu, which is built with the scene.
    /// </summary>
    public class SaveLoadGameMenuInstaller : MonoInstaller<SaveLoadGameMenuInstaller>
    {
        public SaveLoadGameMenu.Settings Settings = new SaveLoadGameMenu.Settings();

        public override void InstallBindings()
        {
            Container.Bind<SaveLoadGameMenu.Settings>().FromInstance(Settings).AsSingle().WhenInjectedInto<SaveLoadGameMenu>();
            Container.BindInterfacesAndSelfTo<SaveLoadGameMenu>().AsSingle().NonLazy();
        }
    }
}
