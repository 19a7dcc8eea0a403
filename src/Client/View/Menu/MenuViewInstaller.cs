/*
 * Binds one shared MenuViewManager to itself and its interfaces, including IInitializable.
 */
using Zenject;

namespace SongsOfConquest.Client.View.Menu {
	public class MenuViewInstaller : MonoInstaller<MenuViewInstaller> {
		public override void InstallBindings() {
			Container.BindInterfacesAndSelfTo<MenuViewManager>().AsSingle();
		}
	}
}
