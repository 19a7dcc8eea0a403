/*
 * Binds the inspector-set settings and one shared PauseMenuUIBlocker into the Zenject container.
 */
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class PauseMenuUIBlockerInstaller : MonoInstaller<PauseMenuUIBlockerInstaller>
    {
        [UnityEngine.SerializeField]
        private PauseMenuUIBlocker.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<PauseMenuUIBlocker.Settings>().FromInstance(_settings).AsSingle();

            // NonLazy creates the blocker at install time rather than on first injection.
            Container.BindInterfacesAndSelfTo<PauseMenuUIBlocker>().AsSingle().NonLazy();
        }
    }
}
