/*
 * Registers both lobby map menus with Zenject as single instances, each bound to itself and its
 * interfaces. Each menu receives its serialized Settings only when they are injected into that
 * menu. NonLazy creates both menus when the container is built, not on first request.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyMapSettingsMenuInstaller : MonoInstaller<LobbyMapSettingsMenuInstaller>
    {
        [SerializeField]
        LobbyMapSettingsMenu.Settings _mapSettings;
        [SerializeField]
        LobbyMapSelectMenu.Settings _selectSettings;

        public override void InstallBindings()
        {
            Container.BindInstance(_selectSettings)
                .AsSingle()
                .WhenInjectedInto<LobbyMapSelectMenu>();

            Container.BindInterfacesAndSelfTo<LobbyMapSelectMenu>()
               .AsSingle().NonLazy();
            
            Container.BindInstance(_mapSettings)
                .AsSingle()
                .WhenInjectedInto<LobbyMapSettingsMenu>();

            // FromComponentInHierarchy takes an existing scene component instead of constructing
            // one, so the scene must contain a LobbyMapSettingsMenu.
            Container.BindInterfacesAndSelfTo<LobbyMapSettingsMenu>()
                .FromComponentInHierarchy().AsSingle().NonLazy();
        }
    }
}
