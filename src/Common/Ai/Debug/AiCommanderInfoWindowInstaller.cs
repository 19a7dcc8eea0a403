/*
 * A Zenject installer for the commander debug window that works only where the game hosts a
 * server. Otherwise it logs an error and binds nothing. It takes the server facade, the AI data
 * registry and the decision input from the server's context and exposes them in this container, so
 * the window and its rows read server-side AI state. The settings are bound only for the window,
 * and the window is bound non-lazily, so it is created and initialized during install.
 */
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using Zenject;
using UnityEngine;
using Fennelia.Networking;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiCommanderInfoWindowInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
    {
        [SerializeField] AiCommanderInfoWindow.Settings _settings;

        [InjectOptional] IGame _game;

        public override void InstallBindings()
        {
            // _game is an optional injection, so a missing game and a client-only game both end
            // here.
            if (_game == null || _game.server == null)
            {
                UnityEngine.Debug.LogError("Trying to install and use the AiCommanderInfoWindowInstaller on the client! Not allowed!");
                return;
            }

            IServerAdventureFacade serverFacade = _game.server.Context.GetInstance<IServerAdventureFacade>();

            Container.BindInstance(serverFacade)
                .AsSingle();

            // AsCached hands out the single server instance to every consumer.
            Container.Bind<IAiDataRegistry>().FromInstance(_game.server.Context.GetInstance<IAiDataRegistry>()).AsCached();
            Container.Bind<AdventureDecisionInput>().FromInstance(_game.server.Context.GetInstance<AdventureDecisionInput>()).AsCached();

            Container.BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<AiCommanderInfoWindow>();

            Container.BindInterfacesAndSelfTo<AiCommanderInfoWindow>()
                .AsSingle()
                .NonLazy();
        }
    }
}
