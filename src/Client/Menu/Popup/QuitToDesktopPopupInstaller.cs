/*
 * Binds the inspector-edited QuitToDesktopPopup.Settings for injection into QuitToDesktopPopup
 * only, and binds that popup as one eagerly created instance reachable through its interfaces and
 * type.
 */
using Zenject;

namespace SongsOfConquest.Client.Menu.Popup
{
    public class QuitToDesktopPopupInstaller : MonoInstaller<QuitToDesktopPopupInstaller>
    {
        public QuitToDesktopPopup.Settings _settings = new QuitToDesktopPopup.Settings();
        
        public override void InstallBindings()
        {
            Container.Bind<QuitToDesktopPopup.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<QuitToDesktopPopup>();
            Container.BindInterfacesAndSelfTo<QuitToDesktopPopup>().AsSingle().NonLazy();
        }
    }
}
