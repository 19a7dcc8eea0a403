/*
 * Wires the battle AI option debugger into a scene, but only where a game with a server exists.
 * The debugger gets three dependencies, each bound only for it: the server's shared list of AI
 * debuggers, a pool of visual items built from a prefab, and the inspector settings.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.UtilityAI;
using Fennelia.ZenjectExtensions;
using SongsOfConquest.Battle.Ai.Debug;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class BattleAiOptionDebuggerInstaller : MonoInstaller<BattleAiOptionDebuggerInstaller>
    {
        [InjectOptional]
        private IGame _game;

        [Inject]
        private AiVisualDebuggerSceneSettings _sceneSettings;

        public AbstractAiOptionDebugger.Settings debuggerSettings = new AbstractAiOptionDebugger.Settings();

        public GameObject ItemPrefab;

        public override void InstallBindings()
        {
            // _game is optional, so a missing game or server logs an error and returns before any
            // binding below is made.
            if (_game == null || _game.server == null)
            {
                UnityEngine.Debug.LogError("Trying to install and use the ai visual debugger on the client! Not allowed!");
                return;
            }

            //Context
            Container.Bind<ContextIdentifier>().FromInstance(ContextIdentifier.Debug).NonLazy();

            // The list is not created here; it is the instance the server's context holds under
            // the Debug identifier.
            Container.Bind<IList<IAiDebugger>>()
                     .FromInstance(_game.server.Context.GetInstance<IList<IAiDebugger>>(ContextIdentifier.Debug))
                     .AsCached()
                     .WhenInjectedInto<BattleAiOptionDebugger>();

            // Each pooled item comes from a new context instantiated from ItemPrefab, parented
            // under the scene settings' canvas parent.
            Container.BindMemoryPoolCustomInterface<AiDebuggerVisualBattleItem, Pool<IAiDebuggerVisualItem>, IPool<IAiDebuggerVisualItem>>()
                     .FromSubContainerResolve()
                     .ByNewContextPrefab(ItemPrefab)
                     .UnderTransform(this._sceneSettings.VisualDebuggerCanvasParent)
                     .WhenInjectedInto<BattleAiOptionDebugger>()
                     .NonLazy();

            Container.BindInstance<AbstractAiOptionDebugger.Settings>(debuggerSettings)
                     .AsSingle()
                     .WhenInjectedInto<BattleAiOptionDebugger>();
            
            // NonLazy creates the debugger at install time.
            Container.BindInterfacesAndSelfTo<BattleAiOptionDebugger>()
                     .AsSingle()
                     .NonLazy();
        }
    }
}
