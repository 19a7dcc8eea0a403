/*
 * Installs the threat map visualiser window, but only in a game that has a server, since the
 * threat map manager it needs is taken from the server's context. Without a server it logs an
 * error and binds nothing.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Common.Ai.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AdventureAiMapVisualiserWindowInstaller : MonoInstaller<AdventureAiMapVisualiserWindowInstaller>
    {
        /// <summary>
        /// Being optional, _game may stay null, which the server check below treats as having no
        /// server.
        /// </summary>
        [InjectOptional] private IGame _game;
        
        [SerializeField] private AdventureAiMapVisualiserWindow.Settings _settings;
        
        public override void InstallBindings()
        {
            if (_game == null || _game.server == null)
            {
                UnityEngine.Debug.LogError("Trying to install and use the ai threatmap visualizer on the client! Not allowed!");
                return;
            }
            
            // The settings are bound only for injection into the visualiser window, so no other
            // type in this container receives them.
            Container
                .BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<AdventureAiMapVisualiserWindow>();
            // NonLazy creates the window at install time, and binding its interfaces lets the
            // container call its Initialize and Dispose.
            Container.BindInterfacesAndSelfTo<AdventureAiMapVisualiserWindow>().AsSingle().NonLazy();

            // The manager instance is taken from the server's own container and reused for every
            // injection here.
            Container
                .Bind<IAiThreatMapManager>()
                .FromInstance(_game.server.Context.GetInstance<IAiThreatMapManager>())
                .AsCached();
        }
    }
}
