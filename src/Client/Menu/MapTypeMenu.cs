/*
 * A panel lets the player pick all maps, random maps or challenge maps. Clicking a button raises
 * OnSelectedMapType with the matching GameSetupMenu value, then hides the panel. Start wires the
 * buttons, checks once whether the local player hosts a hotseat or server game, and hides the
 * panel so it starts out invisible. Show and Hide push and pop the panel's selection layer in
 * pairs.
 */
using System;
using DG.Tweening;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    public class MapTypeMenu : MonoBehaviour
    {
        /// <summary>
        /// Raised with the chosen map type just before the panel hides itself.
        /// </summary>
        public Action<GameSetupMenu> OnSelectedMapType;
        
        [SerializeField]
        private UIButton _allMapsButton;
        [SerializeField]
        private UIButton _randomMapsButton;
        [SerializeField]
        private UIButton _challengeMapsButton;
        [SerializeField]
        private UISelectionLayer _selectionLayer;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        
        [Inject]
        private MainMenuManagerContainer _mainMenuManagerContainer;
        [Inject]
        private ILocalizationHandler _localizationHandler;
        [Inject]
        private IUISelectionLayerStack _selectionLayerStack;
        [Inject]
        private IClientLobbyFacade _lobbyFacade;
        [Inject]
        private NetworkLocation _networkLocation;

        /// <summary>
        /// Set only in Start, so later changes to the network location or hosting state do not
        /// affect the challenge button.
        /// </summary>
        private bool _isHotseatOrOnlineHost;
        private void Start()
        {
            _allMapsButton.OnClicked += HandleAllMapsClicked;
            _randomMapsButton.OnClicked += HandleRandomMapsClicked;
            _challengeMapsButton.OnClicked += HandleChallengeMapsClicked;

            _isHotseatOrOnlineHost = (_networkLocation == NetworkLocation.Hotseat || _networkLocation == NetworkLocation.MultiplayerServer) &&
                                     _lobbyFacade.IsHosting;

            // This also zeroes alpha and disables raycasts, so the entry animation in Show starts
            // from a blank panel.
            Hide();
        }

        private void OnDestroy()
        {
            _allMapsButton.OnClicked -= HandleAllMapsClicked;
            _randomMapsButton.OnClicked -= HandleRandomMapsClicked;
            _challengeMapsButton.OnClicked -= HandleChallengeMapsClicked;
        }

        public void Show(bool fromLeft = true)
        {
            gameObject.SetActive(true);
            
            _selectionLayerStack.Push(_selectionLayer);

            // This is set again on every Show, so the button comes back for anyone who is not
            // hosting hotseat or server games.
            _challengeMapsButton.gameObject.SetActive(!_isHotseatOrOnlineHost);

            // Animate entry
            StartCoroutine(LobbyNavigation.AnimateEntry(_canvasGroup, fromLeft));
        }

        public void Hide()
        {
            // Stopping coroutines and tweens first keeps an unfinished entry animation from
            // raising alpha again after the reset below.
            StopAllCoroutines();
            _canvasGroup.DOKill();

            _canvasGroup.alpha = 0;
            _canvasGroup.blocksRaycasts = false;
            gameObject.SetActive(false);
            
            _selectionLayerStack.TryPop(_selectionLayer);
        }

        private void HandleChallengeMapsClicked()
        {
            OnSelectedMapType.SafeInvoke(GameSetupMenu.ChallengeMap);
            Hide();
        }

        private void HandleRandomMapsClicked()
        {
            OnSelectedMapType.SafeInvoke(GameSetupMenu.RandomMap);
            Hide();
        }

        private void HandleAllMapsClicked()
        {
            // The event fires while the panel is still active, and Hide runs afterwards.
            OnSelectedMapType.SafeInvoke(GameSetupMenu.AllMaps);
            Hide();
        }
    }
}
