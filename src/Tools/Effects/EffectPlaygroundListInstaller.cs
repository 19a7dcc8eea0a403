/*
 * A Zenject installer that wires the effect playground list from scene references. It packs the
 * container and asset finder into a Settings instance and binds it, then binds a factory that
 * creates UIButton from the prefab. Both bindings apply only when injecting into
 * EffectPlaygroundList. Finally it binds the list itself.
 */
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Tools.Effects
{
	public class EffectPlaygroundListInstaller : MonoInstaller<EffectPlaygroundListInstaller>
	{
		public UIButton ButtonPrefab;
		public UITransform ButtonContainer;
		public AssetFinder AssetFinder;

		public override void InstallBindings()
		{
			EffectPlaygroundList.Settings settings = new EffectPlaygroundList.Settings();
			settings.ButtonContainer = ButtonContainer;
			settings.AssetFinder = AssetFinder;
			Container.Bind<EffectPlaygroundList.Settings>()
				.FromInstance(settings)
				.AsSingle()
				.WhenInjectedInto<EffectPlaygroundList>();

			Container.BindFactory<IUIButton, UIButtonFactory>()
				.To<UIButton>()
				.FromComponentInNewPrefab(ButtonPrefab.gameObject)
				.WhenInjectedInto<EffectPlaygroundList>();

			// With NonLazy, the container creates the list during installation, so its constructor
			// runs even if nothing requests it.
			Container.BindInterfacesAndSelfTo<EffectPlaygroundList>()
				.AsSingle()
				.NonLazy();
		}
	}
}
