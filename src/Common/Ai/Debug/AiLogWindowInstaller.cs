/*
 * Binds the log window's settings for that window only, and binds the window non-lazily under its
 * interfaces and its own type. Zenject therefore creates it, calls Initialize and calls Dispose on
 * teardown.
 */
using SongsOfConquest.Client.Adventure.Debugging;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AiLogWindowInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
    {
        [SerializeField] AiLogRuntimeWindow.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<AiLogRuntimeWindow>();

            Container.BindInterfacesAndSelfTo<AiLogRuntimeWindow>()
                .AsSingle()
                .NonLazy();
        }
    }
}
