/*
 * Installs the AI town info window only when an IGame with a server is present. It takes the
 * IServerAdventureFacade from the server context and binds it here, binds the serialized settings
 * only for AiTownInfoWindow, and binds the window with its interfaces as a non-lazy singleton.
 * This creates the window at install time, and Zenject drives its Initialize, Tick and Dispose.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
	public class AiTownInfoWindowInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
	{
		[SerializeField] private AiTownInfoWindow.Settings _settings;
		[InjectOptional] private IGame _game;

		public override void InstallBindings()
		{
			// On a client-only game this logs an error and binds nothing, so no window is created.
			if (_game == null || _game.server == null)
			{
				UnityEngine.Debug.LogError("Trying to install and use the AiTownInfoWindowInstaller on the client! Not allowed!");
				return;
			}

			IServerAdventureFacade facade = _game.server.Context.GetInstance<IServerAdventureFacade>();

			Container.BindInstance<IServerAdventureFacade>(facade).AsSingle();
			Container.BindInstance<AiTownInfoWindow.Settings>(_settings).AsSingle().WhenInjectedInto<AiTownInfoWindow>();
			Container.BindInterfacesAndSelfTo<AiTownInfoWindow>().AsSingle().NonLazy();
		}
	}
}
