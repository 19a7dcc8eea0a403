/*
 * Binds the performance window's settings for that window only, and binds the window non-lazily
 * under its interfaces and its own type. Zenject therefore creates it at install and calls
 * Initialize and Tick.
 */
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.UI;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiPerformanceInfoWindowInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
    {
        [SerializeField] AiPerformanceInfoWindow.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<AiPerformanceInfoWindow>();

            Container.BindInterfacesAndSelfTo<AiPerformanceInfoWindow>()
                .AsSingle()
                .NonLazy();
        }
    }
}
