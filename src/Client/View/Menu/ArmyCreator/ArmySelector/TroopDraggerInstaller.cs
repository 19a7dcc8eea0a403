/*
 * Passes the drag transform and image to TroopDragger, and binds it as an eager singleton so that
 * its Initialize, LateTick and Dispose interfaces are registered.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class TroopDraggerInstaller : MonoInstaller<TroopDraggerInstaller>
	{
		[SerializeField] private UITransform _dragTransform;
		[SerializeField] private UIImage _dragImage;

		public override void InstallBindings()
		{
			var settings = new TroopDragger.Settings
			{
				DragTransform = _dragTransform,
				DragImage = _dragImage
			};
			Container.Bind<TroopDragger.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<TroopDragger>();
			Container.BindInterfacesAndSelfTo<TroopDragger>().AsSingle().NonLazy();
		}
	}

}
