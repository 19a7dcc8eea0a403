/*
 * Zenject installer that binds the serialized LobbyMenuButtons.Settings for injection only into
 * LobbyMenuButtons, and binds LobbyMenuButtons as one eagerly created instance under its
 * interfaces and type.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyMenuButtonsInstaller : MonoInstaller<LobbyMenuButtonsInstaller>
    {
        [SerializeField]
        private LobbyMenuButtons.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<LobbyMenuButtons>();
            Container.BindInterfacesAndSelfTo<LobbyMenuButtons>().AsSingle().NonLazy();
        }
    }
}
