/*
 * Shows and hides the lobby screen and keeps its map preview and "player joining" notice in step
 * with lobby facade events. Start subscribes to map, team and handshake events, then calls Hide so
 * the menu begins invisible and ignores raycasts. OnDestroy removes the same handlers. Show pushes
 * the selection layer, sets the main menu title from the network location, draws the current map
 * and starts the entry animation. Hide pops the layer, stops animations and hides the map settings
 * submenu. Map and team events update the preview only while the object is active in the
 * hierarchy.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Adventure.AsyncOperations.Utils;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.Lobby;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class LobbyMenu : MonoBehaviour
    {
        #region Fields
        [Inject]
        private MainMenuManagerContainer _mainMenuManagerContainer;

        [Inject]
        private NetworkLocation _networkLocation;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        [Inject]
        private IUISelectionLayerStack _selectionLayerStack;

        [Inject]
        private IClientLobbyFacade _lobbyFacade;

        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private UISelectionLayer _selectionLayer;
        [SerializeField]
        private LobbyMapPreview _mapPreview;
        [SerializeField]
        private LobbyMapSettingsMenu _mapSettingsMenu;

        [SerializeField]
        private UITextMesh _playerJoiningNotification;
        #endregion


        #region MonoBehaviour

        private void Start()
        {
            _lobbyFacade.Commands.OnMapChanged += HandleMapChanged;
            _lobbyFacade.Commands.OnTeamUpdated += HandleTeamUpdated;
            _lobbyFacade.Commands.OnHandshakeStateChanged += HandleHandshakeStateChanged;

            RefreshPlayerJoiningNotification();
            Hide();
        }

        private void OnDestroy()
        {
            _lobbyFacade.Commands.OnMapChanged -= HandleMapChanged;
            _lobbyFacade.Commands.OnTeamUpdated -= HandleTeamUpdated;
            _lobbyFacade.Commands.OnHandshakeStateChanged -= HandleHandshakeStateChanged;
        }
        #endregion MonoBehaviour

        private void HandleHandshakeStateChanged()
        {
            RefreshPlayerJoiningNotification();
        }

        private void RefreshPlayerJoiningNotification()
        {
            // Stop any text still being written before choosing new text, so an older write cannot
            // continue over the new one.
            _playerJoiningNotification.AbortWriteText();
            if (_lobbyFacade.HandshakeState == LobbyHandshakeState.WaitingForPlayer)
            {
                _playerJoiningNotification.WriteText(_localizationHandler.GetText("Lobby/PlayerJoiningNotification"), 100);
            }
            else
            {
                // Any handshake state other than waiting for a player clears the notice.
                _playerJoiningNotification.Text = "";
            }
        }

        public void Show(bool fromLeft = true)
        {
            // Maps the location to a game mode, for example Local gives Local and NetworkClient
            // gives NetworkClient; any other location falls back to NetworkHost.
            var gameMode = _networkLocation switch
            {
                NetworkLocation.Local => AdventureGameMode.Local,
                NetworkLocation.NetworkClient => AdventureGameMode.NetworkClient,
                _ => AdventureGameMode.NetworkHost,
            };
            _selectionLayerStack.Push(_selectionLayer);
            _mainMenuManagerContainer.CurrentManager.SetTitle(LoadingScreenUtils.GetGameTypeText(gameMode, _localizationHandler), true);
            _mapPreview.ShowMap(_lobbyFacade.CurrentMapProviderData, _lobbyFacade.CurrentMap, _lobbyFacade.StartingLocations);
            // The fromLeft flag is passed through to the entry animation unchanged.
            StartCoroutine(LobbyNavigation.AnimateEntry(_canvasGroup, fromLeft));
        }
        public void Hide()
        {
            // Stops the entry coroutine started by Show, so it cannot raise the alpha again after
            // the menu is hidden.
            StopAllCoroutines();
            // TryPop allows for the layer not being on the stack, as when Start calls Hide before
            // any Show.
            _selectionLayerStack.TryPop(_selectionLayer);
            // Kill running fades first; otherwise a tween could overwrite the alpha of zero set on
            // the next line.
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0;
            _canvasGroup.blocksRaycasts = false;
            _mapSettingsMenu.Hide();
        }

        private void HandleTeamUpdated(OnTeamUpdatedPayload obj)
        {
            // Events that arrive while this object or a parent is inactive are ignored; Show
            // redraws the full map the next time the menu opens.
            if (gameObject.activeInHierarchy)
            {
                _mapPreview.RefreshStartingLocations(_lobbyFacade.StartingLocations);
            }
        }

        private void HandleMapChanged(OnMapChangedPayload obj)
        {
            if (gameObject.activeInHierarchy)
            {
                _mapPreview.ShowMap(_lobbyFacade.CurrentMapProviderData, _lobbyFacade.CurrentMap, _lobbyFacade.StartingLocations);
            }
        }
    }
}
