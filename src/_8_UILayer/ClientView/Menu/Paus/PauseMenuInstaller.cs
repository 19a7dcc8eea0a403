using Zenject;

namespace _8_UILayer.ClientView.Menu.Paus
{
    /// <summary>
    /// Binds the pause menu of a scene whose menu system offers pausing; the settings reach only
    /// the pause menu, which is built with the scene so its buttons are wired at once.
    /// </summary>
    public class PauseMenuInstaller : MonoInstaller<PauseMenuInstaller>
    {
        public PauseMenu.Settings Settings = new PauseMenu.Settings();

        public override void InstallBindings()
        {
            Container.Bind<PauseMenu.Settings>().FromInstance(Settings).AsSingle().WhenInjectedInto<PauseMenu>();
            Container.BindInterfacesAndSelfTo<PauseMenu>().AsSingle().NonLazy();
        }
    }
}
