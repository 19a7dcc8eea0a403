/*
 * Binds the inspector-edited settings only into ClientDisconnectMenu and registers that menu as a
 * single, eagerly created instance bound to its interfaces and its own type.
 */
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class ClientDisconnectMenuInstaller : MonoInstaller<ClientDisconnectMenuInstaller>
	{
		[UnityEngine.SerializeField]
		private ClientDisconnectMenu.Settings _settings;

		public override void InstallBindings()
		{
			Container.Bind<ClientDisconnectMenu.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<ClientDisconnectMenu>();
			Container.BindInterfacesAndSelfTo<ClientDisconnectMenu>().AsSingle().NonLazy();
		}
	}
}
