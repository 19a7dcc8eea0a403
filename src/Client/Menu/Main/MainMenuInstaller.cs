using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
	[RequireComponent(typeof(UITransform))]
	public class MainMenuInstaller : MonoInstaller<MainMenuInstaller>
	{
		public GameObject MainMenuFoldoutPrefab;
		public MainMenu.Settings _settings;

		public override void InstallBindings()
		{
			// Each foldout is built from its own context prefab and subcontainer, so the foldout's
			// bindings stay inside that instance; it is made under this menu's UI object, as a
			// foldout sizes itself within its parent.
			Container.BindFactory<VerticalFoldout, VerticalFoldout.Factory>()
				.FromSubContainerResolve()
				.ByNewContextPrefab(MainMenuFoldoutPrefab)
				.UnderTransform(transform)
				.WhenInjectedInto<MainMenu>();

			Container.Bind<MainMenu.Settings>()
				.FromInstance(_settings)
				.AsSingle()
				.WhenInjectedInto<MainMenu>();

			// NonLazy builds MainMenu as soon as the installer runs, without waiting for something
			// to request it.
			Container.BindInterfacesAndSelfTo<MainMenu>()
				.AsSingle()
				.NonLazy();
		}
	}
}
