/*
 * Hands the layout's serialized scene references to Layout through a Settings object, and binds
 * Layout as a single, eagerly created instance.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class LayoutInstaller : MonoInstaller<LayoutInstaller>
	{
		[SerializeField] private UITransform _leftTransform;
		[SerializeField] private UITransform _rightTransform;
		[SerializeField] private UITransform _commanderPortraitTransform;
		[SerializeField] private UnityTransform _armySlotsTransform;
		[SerializeField] private UISprite[] _armySlots;

		public override void InstallBindings()
		{
			var settings = new Layout.Settings
			{
				LeftTransform = _leftTransform,
				RightTransform = _rightTransform,
				CommanderPortraitTransform = _commanderPortraitTransform,
				ArmySlotsTransform = _armySlotsTransform,
				ArmySlots = _armySlots
			};
			// The settings binding is limited to injection into Layout, so other classes in this
			// container cannot receive these references.
			Container.Bind<Layout.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<Layout>();
			Container.BindInterfacesAndSelfTo<Layout>().AsSingle().NonLazy();
		}
	}
}
