/*
 * Controls which game-setup sub-menu the lobby page shows and where the shared back button leads
 * from each one. Start subscribes to every sub-menu's confirm, cancel and select events and picks
 * the first menu to show. OnDestroy removes those subscriptions. All screen changes go through
 * ShowSubMenu, which hides the previous menu, shows the new one and records two pieces of shared
 * state. _currentMenu drives what Back does, and _currentLobbyContext remembers which map list led
 * into the lobby so Back can return there. A network sync handler locks navigation for non-hosts
 * once the game closes to start.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities.Coroutines;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu {
	// This script manages overall navigation in the 'lobby', aka the pre-game Adventure or Custom Game page of the main menu.
	public class LobbyNavigation : MonoBehaviour {
		
		// Sub-menus ----------------------------------------------------------------------------------------------------
		[Header("Sub Menus")]
		[SerializeField] private MapTypeMenu       _mapTypeMenu;
		/// <summary>
		/// Filled in through the inspector; Start and OnDestroy dereference every sub-menu field
		/// without null checks.
		/// </summary>
		[SerializeField] private ChallengeMapsMenu _challengeMapsMenu;
		[SerializeField] private MapSelectMenu      _mapSelectMenu;
		[SerializeField] private LobbyRandomMapSelectionMenu _randomMapMenu;
		[SerializeField] private LobbyMenu         _lobbyMenu;
		
		// Misc ---------------------------------------------------------------------------------------------------------
		[Header("Misc")]
		[SerializeField] private UIBackButton _commonBackButton;

		// Cached context state
		private LobbyContext _currentLobbyContext = LobbyContext.None;
		
		/// <summary>
		/// Zenject fills these before Start runs, so Start can use them freely.
		/// </summary>
		[Inject] private MainMenuManagerContainer _mainMenuManagerContainer;
		[Inject] private IGame                    _game;
		[Inject] private NetworkLocation          _networkLocation;
		[Inject] private IInputManager            _inputManager;
		[Inject] private IClientLobbyFacade       _lobbyFacade;
		[Inject] private ILocalizationHandler     _localizationHandler;
		[Inject] private IMenuSystem              _menuSystem;
		[Inject] private ISoundManager            _soundManager;
		
		
		// Base state
		private GameSetupMenu _currentMenu;
		/// <summary>
		/// True when the lobby state is Dormant at Start; in that case Back from the lobby leaves
		/// for the main menu.
		/// </summary>
		private bool          _isLoadingGame;
		/// <summary>
		/// True for a non-host in an online or local game; such a player skips map selection and
		/// can only leave.
		/// </summary>
		private bool          _isClientInOnlineOrHotseatGame;
		/// <summary>
		/// Set once the game closes for starting, so the start sound plays only once across
		/// repeated sync events.
		/// </summary>
		private bool          _gameStarting = false;

		// Init ---------------------------------------------------------------------------------------------------------
		private void Start() {
			// Sub-menus
			_mapTypeMenu.OnSelectedMapType += HandleSelectedMapTypeMenu;
			
			// Challenge Map Maps
			_challengeMapsMenu.OnConfirm += HandleChallengeConfirmClicked;
			_challengeMapsMenu.OnCancel  += HandleChallengeCancelClicked;
			
			// Misc
			_commonBackButton.OnClicked += HandleBackClicked;
			_randomMapMenu.OnConfirm    += HandleConfirmRandom;
			_randomMapMenu.OnCancel     += HandleCancelRandom;
			_mapSelectMenu.OnConfirm    += HandleConfirmMap;
			_mapSelectMenu.OnCancel     += HandleCancelMapSelect;
            
			// Reset before the first ShowSubMenu call, so the MapType menu is first shown with
			// false (no prior lobby context).
			_currentLobbyContext = LobbyContext.None;

			// hook up sounds for joining lobbies
			_lobbyFacade.NetworkTeamManager.OnSynced        += HandleNetworkSyncForGameStart;
			_lobbyFacade.NetworkPlayerManager.OnPlayerConnected += HandlePlayerConnected;

			// Hides the main menu manager's own back button, since this page uses
			// _commonBackButton instead.
			_mainMenuManagerContainer.CurrentManager.HideBackButton();

			// Important --> ensure that setup data is wiped correctly if you're come down a different playground slide
			_challengeMapsMenu.PrepareEntries();

			// Check optional game conditions
			_isLoadingGame                 = _lobbyFacade.StateType == LobbyStateType.Dormant;
			// Example: Online and not hosting gives true; Online while hosting gives false; any
			// other location gives false.
			_isClientInOnlineOrHotseatGame = (_networkLocation == NetworkLocation.Online || _networkLocation == NetworkLocation.Local) && !_lobbyFacade.IsHosting;
			
			// show map select or lobby if editing existing game
			if (_lobbyFacade.StateType != LobbyStateType.Dormant && !_isClientInOnlineOrHotseatGame) {
				// A host or offline player editing a non-dormant setup starts at map type
				// selection; everyone else lands straight in the lobby.
				ShowSubMenu(GameSetupMenu.MapType);
				_soundManager.PostEvent("Common_CampaignSelectScene_Entry");
			}
			else {
				ShowSubMenu(GameSetupMenu.Lobby);
			}
		}

		/// <summary>
		/// Mirrors Start's subscriptions so the sub-menus and lobby facade stop calling into this
		/// destroyed object.
		/// </summary>
		private void OnDestroy() {
			// Sub-menus
			_mapTypeMenu.OnSelectedMapType -= HandleSelectedMapTypeMenu;
		
			// Challenge Map Maps
			_challengeMapsMenu.OnConfirm -= HandleChallengeConfirmClicked;
			_challengeMapsMenu.OnCancel  -= HandleChallengeCancelClicked;
        
			// Misc
			_commonBackButton.OnClicked -= HandleBackClicked;
			_randomMapMenu.OnConfirm    -= HandleConfirmRandom;
			_randomMapMenu.OnCancel     -= HandleCancelRandom;
			_mapSelectMenu.OnConfirm    -= HandleConfirmMap;
			_mapSelectMenu.OnCancel     -= HandleCancelMapSelect;
			
			// unhook sounds
			_lobbyFacade.NetworkTeamManager.OnSynced                -= HandleNetworkSyncForGameStart;
			_lobbyFacade.NetworkPlayerManager.OnPlayerConnected     -= HandlePlayerConnected;
			
			// Also unregistered in the game-start path; both calls can happen for the same object.
			_inputManager.Unregister(this);
		}

		private void HandlePlayerConnected(IPlayer obj) => _soundManager.PostEvent("Lobby_PlayerJoined");

		// Menu Swap Handling -------------------------------------------------------------------------------------------
		private void HandleSelectedMapTypeMenu(GameSetupMenu selectedMenu) {
			// The AllMaps choice skips the forward sound here; the other choices play it before
			// switching.
			if (selectedMenu != GameSetupMenu.AllMaps) {
				_soundManager.PostEvent("Common_NavigateLobbyForward");
			}

			ShowSubMenu(selectedMenu);
		}

		private void HandleNetworkSyncForGameStart() {
			// Only clients react, because the host is the one who started the game.
			if (_game.isHosting) {
				return;
			}
			
			// The lobby closing is treated as the game starting: back and options controls are
			// hidden and the back handler is removed.
			if (_game.properties.isOpen == false) { // game starting
				if (_gameStarting == false) _soundManager.PostEvent("Lobby_StartGame");

				_gameStarting = true;
				
				_mainMenuManagerContainer.CurrentManager.HideBackButton();
				_mainMenuManagerContainer.CurrentManager.HideOptionsButton();
				_menuSystem.CloseOptions();
				
				_commonBackButton.Active = false;
				_inputManager.Unregister(this);
				
				// Unsubscribing means further back clicks do nothing while the game loads;
				// OnDestroy removing it again is harmless.
				_commonBackButton.OnClicked -= HandleBackClicked;
			}
		}
		
		// Sub Menu Event Handling --------------------------------------------------------------------------------------
		// AllMaps Menu
		private void HandleCancelMapSelect() => ShowSubMenu(GameSetupMenu.Lobby);
		private void HandleCancelRandom()    => ShowSubMenu(GameSetupMenu.Lobby);

		/// <summary>
		/// Random, map-select and challenge confirmations all go forward to the lobby; ShowSubMenu
		/// leaves the context set by the list menu in place.
		/// </summary>
		private void HandleConfirmRandom() {
			_soundManager.PostEvent("Common_NavigateLobbyForward");
			ShowSubMenu(GameSetupMenu.Lobby);
		}
		
		
		private void HandleConfirmMap() {
			_soundManager.PostEvent("Common_NavigateLobbyForward");
			ShowSubMenu(GameSetupMenu.Lobby);
		}

		private void HandleBackClicked() {
			// No backward sound from MapType, because that step leaves the page or opens a
			// confirmation popup.
			if (_currentMenu != GameSetupMenu.MapType) {
				_soundManager.PostEvent("Common_NavigateLobbyBackward");
			}
			
			switch (_currentMenu) {
				case GameSetupMenu.Lobby:
					// Loading or joining players have no map list to return to, so Back goes to
					// the main menu.
					if (_isLoadingGame || _isClientInOnlineOrHotseatGame) {
						_mainMenuManagerContainer.CurrentManager.ChangeScene(MainMenuSceneType.Menu, null, true);
						break;
					}

					switch (_currentLobbyContext) {
						// With no context recorded, Back from the lobby does nothing.
						case LobbyContext.None:
							break;
						case LobbyContext.RegularMaps:
							ShowSubMenu(GameSetupMenu.AllMaps);
							break;
						case LobbyContext.ChallengeMaps:
							ShowSubMenu(GameSetupMenu.ChallengeMap);
							break;
						case LobbyContext.RandomMaps:
							ShowSubMenu(GameSetupMenu.RandomMap);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
					break;
				case GameSetupMenu.MapType:
					// if hosting an online game, show a confirm popup to verify the 'leave game' action
					if (_networkLocation == NetworkLocation.Online && _lobbyFacade.IsHosting && _game.server.Players.All.Length > 1) {
						Vector3 postion = _commonBackButton.Position; // current back button position
						float bottomOffset = 550f;	// offset for elements with 'bottom' transform anchored position
							bottomOffset /= 2160f;	// normalize to full screen
							// Example at a screen height of 1080: 550 / 2160 * 1080 gives a
							// downward shift of 275.
							bottomOffset *= Screen.height; // offset to current screen res (supports 1080p, 1440p, and 4k)
						float popupButtonOffsetX = 350f;	// offset to help popup buttons align with back button
							popupButtonOffsetX /= 2160f;	// normalize to full screen width
							// At the same height of 1080, 350 / 2160 * 1080 gives a shift of 175
							// to the right.
							popupButtonOffsetX *= Screen.height; // offset to current screen res (supports 1080p, 1440p, and 4k)
						postion.x += popupButtonOffsetX;	// apply horizontal offset
						postion.y -= bottomOffset;			// apply vertical offset. MenuSystems popup is already center aligned, so we only ever offset them down.
						
						_menuSystem.ShowConfirmPopup(
							_localizationHandler.GetText("Common/AreYouSure"), 
							_localizationHandler.GetText("Lobby/MultiplayerLeaveConfirmation"), 
							postion, 
							false)
								.Wait(confirm => {
									// A declined popup leaves the player on the MapType menu.
									if (confirm) {
										_mainMenuManagerContainer.CurrentManager.ChangeScene(MainMenuSceneType.Menu, null, true);
									}
								});
					} else {
						_mainMenuManagerContainer.CurrentManager.ChangeScene(MainMenuSceneType.Menu, null, true);
					}
					break;
				case GameSetupMenu.AllMaps:
				case GameSetupMenu.RandomMap:
				case GameSetupMenu.ChallengeMap:
					// Every map list steps back to map type selection, which in turn resets the
					// context to None.
					ShowSubMenu(GameSetupMenu.MapType);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		// Challenge Map Maps
        private void HandleChallengeConfirmClicked() {
			_soundManager.PostEvent("Common_NavigateLobbyForward");
            ShowSubMenu(GameSetupMenu.Lobby);
        }

        /// <summary>
        /// A cancelled challenge list returns to map type selection, unlike the other cancel
        /// handlers, which return to the lobby.
        /// </summary>
        private void HandleChallengeCancelClicked() {
            ShowSubMenu(GameSetupMenu.MapType);
		}

        // Sub Menu Framework -------------------------------------------------------------------------------------------
		private void ShowSubMenu(GameSetupMenu submenu) {
			// Re-selecting the visible menu is a no-op, so Show and Hide are not called twice.
			if (_currentMenu == submenu) return;

			string backButtonText = "Common/Back";
			
			// Hide Current Menu
			HideCurrentMenu();
		
			// Access Current Menu
			_currentMenu                 = submenu;
			// Cleared on every switch; only the lobby case can turn it back on.
			_commonBackButton.UseHoldToConfirm = false;

			switch (submenu) {
				case GameSetupMenu.Lobby:
					backButtonText = (_isLoadingGame || _isClientInOnlineOrHotseatGame) ? "Common/BackToMainMenu" : "Common/Back";

					// The lobby case leaves _currentLobbyContext alone, so HandleBackClicked can
					// route back to the list that led here.
					_lobbyMenu.Show(false);
					
					// Hold-to-confirm is used only when the input mode is TouchPad and the player
					// is a non-host in an online or local game.
					_commonBackButton.UseHoldToConfirm = _inputManager.CurrentInputMode == InputMode.TouchPad && _isClientInOnlineOrHotseatGame;
					break;
				case GameSetupMenu.MapType:
					backButtonText = "Common/BackToMainMenu";
					_mainMenuManagerContainer.CurrentManager.SetTitle(_localizationHandler.GetText("Lobby/MapTypeMenu/Title"));
					// Each Show receives whether a context was set before this call; it is read
					// before the context is overwritten. Example: Lobby reached from AllMaps, then
					// Back to AllMaps, calls Show(true).
					_mapTypeMenu.Show(_currentLobbyContext != LobbyContext.None);
					_currentLobbyContext = LobbyContext.None;
					break;
				case GameSetupMenu.AllMaps:
					_mainMenuManagerContainer.CurrentManager.SetTitle(_localizationHandler.GetText("Lobby/MapSelect/Title"));
					_mapSelectMenu.Show(_currentLobbyContext != LobbyContext.None);
					_currentLobbyContext = LobbyContext.RegularMaps;
					break;
				case GameSetupMenu.RandomMap:
					_mainMenuManagerContainer.CurrentManager.SetTitle(_localizationHandler.GetText("Lobby/RandomMapPopup/Header"));
					_randomMapMenu.Show(_currentLobbyContext != LobbyContext.None);
					_currentLobbyContext = LobbyContext.RandomMaps;
					break;
				case GameSetupMenu.ChallengeMap:
					_mainMenuManagerContainer.CurrentManager.SetTitle(_localizationHandler.GetText("Lobby/ChallengeMapMenu/Title"));
					_challengeMapsMenu.Show(_currentLobbyContext != LobbyContext.None);
					_currentLobbyContext = LobbyContext.ChallengeMaps;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(submenu), submenu, null);
			}

			_commonBackButton.Text = _localizationHandler.GetText(backButtonText);
		}

		/// <summary>
		/// Must run before _currentMenu is overwritten, since it switches on the old value; None
		/// hides nothing.
		/// </summary>
		private void HideCurrentMenu() {
			switch (_currentMenu) {
				case GameSetupMenu.Lobby:
					_lobbyMenu.Hide();
					break;
				case GameSetupMenu.MapType:
					_mapTypeMenu.Hide();
					break;
				case GameSetupMenu.AllMaps:
					_mapSelectMenu.Hide();
					break;
				case GameSetupMenu.RandomMap:
					_randomMapMenu.Hide();
					break;
				case GameSetupMenu.ChallengeMap:
					_challengeMapsMenu.Hide();
					break;
				case GameSetupMenu.None:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		// Utility
		public static IEnumerator AnimateEntry(CanvasGroup canvasGroup, bool fromLeft = true) {
			// Starts invisible; raycast blocking is not set here, only enabled at the end.
			canvasGroup.alpha = 0;
			
			var rect = canvasGroup.GetComponent<RectTransform>();

			// Waits five end-of-frame points, giving layout a few frames to settle before the
			// tween reads positions.
			for (var i = 0; i < 5; i++) {
				yield return new WaitForEndOfFrame();
			}
			
			// Kills tweens already running on the group so a repeated entry does not fight an
			// older fade.
			canvasGroup.DOKill();
			canvasGroup.DOFade(1, 0.2f);
			// Shifts the panel by 0.3 of screen height to the chosen side (324 at a height of
			// 1080), then eases anchored X back to 0 over 0.2 seconds.
			canvasGroup.transform.localPosition += (fromLeft ? Vector3.left : Vector3.right) * (Screen.height * 0.3f);
			rect.DOAnchorPosX(0, 0.2f).SetEase(Ease.OutCubic);
			
			// Set as soon as the tweens start, not when they finish, so the panel takes input
			// while still moving.
			canvasGroup.blocksRaycasts = true;
		}

		// Which kind of map list the lobby was reached from
		private enum LobbyContext {
			RegularMaps   = 0,
			ChallengeMaps = 1,
			RandomMaps    = 2,
			/// <summary>
			/// The starting value, and the value restored whenever the MapType menu is shown.
			/// </summary>
			None          = 3,
		}
	}
}
