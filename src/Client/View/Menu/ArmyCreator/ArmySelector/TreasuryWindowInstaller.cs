/*
 * Passes the treasury text and warning transform to TreasuryWindow, and binds it as an eager
 * singleton that also implements IInitializable and IDisposable.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class TreasuryWindowInstaller : MonoInstaller<TreasuryWindowInstaller>
	{
		[SerializeField] private UITextMesh _treasuryText;
		[SerializeField] private UITransform _warningTransform;

		public override void InstallBindings()
		{
			var settings = new TreasuryWindow.Settings
			{
				TreasureText = _treasuryText,
				WarningTransform = _warningTransform
			};
			Container.Bind<TreasuryWindow.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<TreasuryWindow>();
			Container.BindInterfacesAndSelfTo<TreasuryWindow>().AsSingle().NonLazy();
		}
	}

}
