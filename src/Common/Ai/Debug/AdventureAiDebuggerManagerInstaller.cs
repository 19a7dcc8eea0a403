/*
 * Registers the adventure AI debugger manager and its inspector-set settings in the Zenject
 * container; the settings are bound only for injection into that manager.
 */
using SongsOfConquest.Client.Adventure.Debugging;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class AdventureAiDebuggerManagerInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
    {
        [SerializeField]
        private AdventureAiDebuggerManager.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<AdventureAiDebuggerManager>();
            // NonLazy makes the container create the manager at install time, even if nothing
            // requests it.
            Container.BindInterfacesAndSelfTo<AdventureAiDebuggerManager>().AsSingle().NonLazy();
        }
    }
}
