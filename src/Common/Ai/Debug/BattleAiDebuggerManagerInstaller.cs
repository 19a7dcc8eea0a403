/*
 * Binds the serialized BattleAiDebuggerManager.Settings so only BattleAiDebuggerManager receives
 * them, then binds the manager and every interface it implements as one non-lazy singleton, so it
 * is created when the container is built rather than on first request.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.Battle.UI;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Troops;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Common.Ai.Debug
{
	public class BattleAiDebuggerManagerInstaller : MonoInstaller<SceneDebuggerWindowManagerInstaller>
	{
		[SerializeField] private BattleAiDebuggerManager.Settings _settings;

		public override void InstallBindings()
		{
			Container.BindInstance<BattleAiDebuggerManager.Settings>(_settings).AsSingle().WhenInjectedInto<BattleAiDebuggerManager>();
			Container.BindInterfacesAndSelfTo<BattleAiDebuggerManager>().AsSingle().NonLazy();
		}
	}
}
