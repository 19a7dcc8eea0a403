/*
 * Registers the game list menu with Zenject: its inspector settings go only to GameListMenu, and
 * one menu instance is bound to the interfaces it implements.
 */
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu
{
    public class GameListMenuInstaller : MonoInstaller<GameListMenuInstaller>
    {
        [UnityEngine.SerializeField] private GameListMenu.Settings _settings;
        
        public override void InstallBindings()
        {
            Container
                .BindInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<GameListMenu>();
            
            // NonLazy creates the menu when the container is built, even if nothing requests its
            // interfaces.
            Container
                .BindInterfacesTo<GameListMenu>()
                .AsSingle()
                .NonLazy();
        }
    }
}
