/*
 * Builds the lobby's player menu in the scene container: it binds the report popup found in the
 * scene hierarchy, the serialized settings and the menu itself, which is created as soon as
 * bindings are installed.
 */
using SongsOfConquest.Client.Menu.Popup;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyPlayerMenuInstaller : MonoInstaller<LobbyPlayerMenuInstaller>
    {
        [SerializeField]
        private LobbyPlayerMenu.Settings _settings;

        public override void InstallBindings()
        {
            // The rows' player menu reports players through the scene's popup.
            Container.Bind<ReportPlayerPopup>().FromComponentInHierarchy().AsSingle();
            // Scoped so that only the player menu can receive these settings by type.
            Container.BindInstance(_settings).AsSingle().WhenInjectedInto<LobbyPlayerMenu>();
            Container.BindInterfacesAndSelfTo<LobbyPlayerMenu>().AsSingle().NonLazy();
        }
    }
}
