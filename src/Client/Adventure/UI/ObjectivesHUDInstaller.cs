/*
 * Sets up the objectives HUD for dependency injection. It binds a memory pool of HUD entries, each
 * created from a new context on the entry prefab under the given container, and makes that pool
 * injectable only into ObjectivesHUD. It also binds the HUD as a single eager instance exposed
 * through its interfaces, together with its settings and an array of objective providers.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Objectives;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	/// <summary>
	/// Dependency injection installer that sets up our ObjectivesHUD.
	/// </summary>
	public class ObjectivesHUDInstaller : MonoInstaller<ObjectivesHUDInstaller>
	{
		[Inject]           private IGame   _game;
		[SerializeField]   private ObjectivesHUD.Settings _settings;
		[SerializeField]   private GameObject _entryPrefab;
		[SerializeField]   private Transform  _entryContainer;

		public override void InstallBindings()
		{
			Container
				.BindMemoryPoolCustomInterface<IObjectivesHUDEntry, UIPool<IObjectivesHUDEntry>, IUIPool<IObjectivesHUDEntry>>()
				.FromSubContainerResolve()
				.ByNewContextPrefab(_entryPrefab)
				.UnderTransform(_entryContainer)
				.WhenInjectedInto<ObjectivesHUD>()
				.NonLazy();
			
			Container.Bind<ObjectivesHUD.Settings>().FromInstance(_settings).AsSingle();
			Container.BindInterfacesAndSelfTo<ObjectivesHUD>().AsSingle().NonLazy();
			// The providers are collected once, while the bindings are installed, and the
			// resulting array is bound for ObjectivesHUD alone.
			IObjectiveProvider[] providers = _game.client.Context.GetAllInstances<IObjectiveProvider>();
			Container.BindInstance(providers).AsSingle().WhenInjectedInto<ObjectivesHUD>();
		}
	}
}
