/*
 * Binds the team info window's settings for that window only, and binds the window non-lazily
 * under its interfaces and its own type, so Zenject creates it at install.
 */
using SongsOfConquest.Client.Adventure.Debugging;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiTeamInfoWindowInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
    {
        [SerializeField] AiTeamInfoWindow.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<AiTeamInfoWindow>();

            Container.BindInterfacesAndSelfTo<AiTeamInfoWindow>()
                .AsSingle()
                .NonLazy();
        }
    }
}
