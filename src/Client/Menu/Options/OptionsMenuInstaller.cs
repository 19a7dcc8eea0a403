/*
 * Registers the options menu and its pages in a Zenject container. The settings asset goes only to
 * OptionsMenu. The shared menu factory collection is installed only when no outer context already
 * bound it. Each page class is bound as a single instance.
 */
using Zenject;
using SongsOfConquest.Client.Menu.Utils;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuInstaller : MonoInstaller<OptionsMenuInstaller>
    {
        public OptionsMenu.Settings settings;
        public MenuFactoryCollectionSettings FactorySettings;

        public override void InstallBindings()
        {
            Container.BindInstance(settings).AsSingle().WhenInjectedInto<OptionsMenu>();
            if (!Container.HasBinding<IMenuFactoryCollection>())
            {
                FactorySettings.Install(Container);
            }

            Container.BindInterfacesTo<OptionsMenuGameplayContent>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuVideoContent>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuAudioContent>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuControlsContent>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuLevelEditorContent>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuOtherContent>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuBlockedPlayers>().AsSingle();
            Container.BindInterfacesTo<OptionsMenuTrailerContent>().AsSingle();
            // The tutorials page needs the tutorial manager, which only some contexts bind (before
            // this installer runs).
            if (Container.HasBinding<ITutorialManager>())
            {
                Container.BindInterfacesTo<OptionsMenuTutorialContent>().AsSingle();
            }
            // The gamepad and key-bind pages are bound by concrete type only, so they are not
            // among the interface bindings of the other pages and must be requested by class.
            Container.Bind<OptionsMenuGamepadContent>().AsSingle();
            Container.Bind<OptionsMenuKeyBindContent>().AsSingle();

            // NonLazy builds the menu when the container starts, not on first request, and it is
            // bound after every page.
            Container.BindInterfacesAndSelfTo<OptionsMenu>().AsSingle().NonLazy();
        }
    }
}
