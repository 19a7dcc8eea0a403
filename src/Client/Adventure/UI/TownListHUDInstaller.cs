/*
 * Sets up the town list HUD in Zenject. It pools ITownListHUDEntry instances, each built from the
 * entry prefab in its own subcontainer under the entry parent, and gives the pool only to
 * TownListUI. TownListUI itself is bound as a non-lazy singleton under all its interfaces.
 */
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	public class TownListHUDInstaller : MonoInstaller<TownListHUDInstaller>
	{
		[SerializeField] 
		private TownListUI.Settings _settings;

		[SerializeField] 
		private GameObject _entryPrefab;
		
		[SerializeField]
		private Transform _entryParent;
		
		
		
		public override void InstallBindings()
		{
			Container.BindMemoryPoolCustomInterface<ITownListHUDEntry, UIPool<ITownListHUDEntry>, IUIPool<ITownListHUDEntry>>(false)
				.FromSubContainerResolve().ByNewContextPrefab(_entryPrefab).UnderTransform(_entryParent).WhenInjectedInto<TownListUI>().NonLazy();
			// These two settings are bound by their own types, so TownListUI can inject them
			// directly rather than reading them from Settings.
			Container.BindInstance(_settings.CloseOnSelect).AsSingle().WhenInjectedInto<TownListUI>();
			Container.BindInstance(_settings.HotkeyInputIcon).AsSingle().WhenInjectedInto<TownListUI>();
			Container.BindInstance<TownListUI.Settings>(_settings).AsSingle().WhenInjectedInto<TownListUI>();
			Container.BindInterfacesAndSelfTo<TownListUI>().AsSingle().NonLazy();
		}
	}

}
