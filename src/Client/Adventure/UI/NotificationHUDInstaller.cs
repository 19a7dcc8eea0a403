/*
 * Binds the notification HUD. Each pooled entry is built from the entry prefab in its own
 * subcontainer under the entry container, and the pool is injected only into NotificationHUD. The
 * settings, registry, HUD and listener are bound as singletons.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	public class NotificationHUDInstaller : MonoInstaller<NotificationHUDInstaller>
	{
		[SerializeField] private NotificationHUD.Settings _settings;
		[SerializeField] private GameObject _entryPrefab;
		[SerializeField] private Transform _entryContainer;

		public override void InstallBindings()
		{
			Container.BindMemoryPoolCustomInterface<INotificationHUDEntry, UIPool<INotificationHUDEntry>, IUIPool<INotificationHUDEntry>>(false)
				.FromSubContainerResolve()
				.ByNewContextPrefab(_entryPrefab)
				.UnderTransform(_entryContainer)
				.WhenInjectedInto<NotificationHUD>()
				.NonLazy();

			Container.Bind<NotificationHUD.Settings>().FromInstance(_settings).AsSingle();
			Container.BindInterfacesTo<NotificationHUDRegistry>().AsSingle();
			// NonLazy creates the instance when the container starts instead of on first request.
			Container.BindInterfacesAndSelfTo<NotificationHUD>().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<NotificationHUDListener>().AsSingle().NonLazy();
		}
	}
}
