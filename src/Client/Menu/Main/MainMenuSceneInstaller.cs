/*
 * Sets up the main menu scene's dependency graph with Zenject. It registers the map, cartography,
 * effects, menu, camera, entity view, scene loading and audio services as single shared instances,
 * and hands them the manifests and settings assigned in the inspector. NonLazy services are built
 * when the container starts instead of on first request.
 */
using SongsOfConquest.Client.View.Effects;
using Fennelia.Cartography;

using UnityEngine;
using Zenject;

using SongsOfConquest.Common;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Entities;


namespace SongsOfConquest.Client.Menu.Main
{
    public class MainMenuSceneInstaller : MonoInstaller<MainMenuSceneInstaller>
    {
		[Header("Special Effects")]
		[SerializeField] SpecialEffectsManifest    _adventureEffectManifest;

		[Header("Menu")]
        [SerializeField] MainMenuManager.Settings  _mainMenuSettings = new MainMenuManager.Settings();

		[Header("Camera")]
		[SerializeField] AbstractCameraController.Settings _cameraSettings = new AbstractCameraController.Settings();

        [Header("Entities")]
		[SerializeField] MapEntityManifest  _mapEntityManifest;

		[Header("Audio")]
		[SerializeField] AudioListenerPositioner.Settings  _audioListenerSettings = new AudioListenerPositioner.Settings();
		

		public override void InstallBindings()
		{
			// MapManager can be resolved only through its interfaces, not by its concrete type,
			// unlike MainMenuMapProvider below, which is bound both ways.
			Container.BindInterfacesTo<MapManager>()     .AsSingle();
			Container.BindInterfacesTo<MainMenuMapEntityCache>().AsSingle();
			Container.BindInterfacesAndSelfTo<MainMenuMapProvider>().AsSingle();
			
			// Adds the shared cartography bindings to this same container under the main menu
			// context identifier.
			CartographyContextInstaller.Install(Container, BindingLocation.SCENE, ContextIdentifier.MAIN_MENU, 16);

			Container.Bind<IMapEntityManifest>()			.FromInstance(_mapEntityManifest).AsSingle();

			Container.Bind<ISpecialEffectsManifest>().FromInstance(_adventureEffectManifest).AsSingle();
            Container.BindInterfacesAndSelfTo<SpecialEffectsManager>().AsSingle().NonLazy();

            // WhenInjectedInto makes this settings object reach only MainMenuManager, not other
            // consumers of the same type.
            Container.BindInstance(_mainMenuSettings)		.AsSingle().WhenInjectedInto<MainMenuManager>();
			Container.BindInterfacesAndSelfTo<MainMenuManager>().AsSingle().NonLazy();

			Container.BindInstance(_cameraSettings)			.AsSingle().WhenInjectedInto<MainMenuCameraController>();
			Container.BindInterfacesAndSelfTo<MainMenuCameraController>().AsSingle().NonLazy();

			Container.BindInterfacesAndSelfTo<MainMenuMapEntityViewManager>().AsSingle().NonLazy();

			Container.BindInterfacesAndSelfTo<MainMenuSceneLoader>().AsSingle().NonLazy();

			Container.BindInterfacesAndSelfTo<MainMenuMapEntityAmbientSoundManager>().AsSingle().NonLazy();

			// Like the menu and camera settings, this instance is limited to its one consumer.
			Container.Bind<AudioListenerPositioner.Settings>().FromInstance(_audioListenerSettings).AsSingle().WhenInjectedInto<AudioListenerPositioner>();
			Container.BindInterfacesAndSelfTo<AudioListenerPositioner>().AsSingle().NonLazy();
		}
    }
}
