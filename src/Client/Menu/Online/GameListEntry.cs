/*
 * One row in the online game list. Refresh copies a network game's id, name, open state and
 * version match into the row and sets its icons, tooltips, overlay and player count text. The row
 * counts as joinable only when the game is open, not invite-only and reports the same application
 * version as this build. Single clicks always report the row, id and name, while double clicks
 * report the id only for joinable rows. The selection highlight picks one of two visuals by
 * joinability and is refreshed on select, deselect and enable.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;


namespace SongsOfConquest.Client.Menu.Online
{
    public class GameListEntry : MonoBehaviour, ISelectHandler, IDeselectHandler
	{
		[SerializeField] private UITextMesh _nameText;
		[SerializeField] private UITextMesh _playerInfoText;
		[SerializeField] private UIButton _button;
		[SerializeField] private UIImage _selectedVisual;
		[SerializeField] private UIImage _selectedNonOpenVisual;
        [SerializeField] private UIImage _lockedGameIcon;
        [SerializeField] private UIImage _playableGameIcon;
		[SerializeField] private UIImage _versionMismatchIcon;
		[SerializeField] private UIImage _lockedOverlay;

        [Inject] private IPlatformUtility _platformUtility;

        private string _gameId;
		private string _gameName;
		private bool _open;
		private bool _matchingVersions;

        public Action<string> OnDoubleClicked { get; set; }
		public bool Open => _open;
		public bool MatchingVersions => _matchingVersions;

		public Action<GameListEntry, string, string> OnClickedEntry { get; set; }

        #region unity

        /// <summary>
        /// Handlers are attached on enable and detached on disable, so a disabled row raises no
        /// click events, and the selection check here covers a row that is re-enabled while already
        /// selected.
        /// </summary>
        private void OnEnable()
        {
            _button.OnClicked += HandleButtonOnClicked;
            _button.OnDoubleClicked += HandleButtonOnDoubleClicked;

            if (EventSystem.current != null)
            {
                UpdateSelectedVisuals(EventSystem.current.currentSelectedGameObject == gameObject);
            }
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleButtonOnClicked;
            _button.OnDoubleClicked -= HandleButtonOnDoubleClicked;
        }

        #endregion

        #region handlers

        private void HandleButtonOnDoubleClicked()
        {
			if(_open && _matchingVersions)
			{
                OnDoubleClicked.SafeInvoke(_gameId);
			}
        }

        private void HandleButtonOnClicked()
        {
            OnClickedEntry.SafeInvoke(this, _gameId, _gameName);
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            UpdateSelectedVisuals(true);
        }
        void IDeselectHandler.OnDeselect(BaseEventData eventData)
        {
            UpdateSelectedVisuals(false);
        }

        private void UpdateSelectedVisuals(bool selected)
        {
			// While selected exactly one of the two highlights shows, chosen by joinability, and
			// when deselected neither does.
			bool joinable = _open && _matchingVersions;
			_selectedVisual.gameObject.SetActive(selected && joinable);
			_selectedNonOpenVisual.gameObject.SetActive(selected && !joinable);
        }

        #endregion

        public void Refresh(INetworkGameInfo networkGame, ILocalizationHandler localizationHandler)
        {
            // All three icons are cleared first so nothing set for a game shown earlier in this
            // row carries over.
            _lockedGameIcon.Active = false;
            _versionMismatchIcon.Active = false;
            _playableGameIcon.Active = false;

            _gameId = networkGame.GameId;
            _gameName = networkGame.GameName;
            // For example, an open game that is invite-only gives _open false, so the row shows
            // the locked icon with the invite-only tooltip and skips the version icon entirely.
            _open = networkGame.IsOpen && !networkGame.IsInviteOnly;
            _matchingVersions = Application.version == networkGame.ApplicationVersion;
			
            _lockedGameIcon.Active = !_open;
            if (!networkGame.IsOpen)
            {
                _lockedGameIcon.SetTooltip(localizationHandler.GetText("Networking/CantJoinGameInProgress"));
            }
            else if (networkGame.IsInviteOnly)
            {
                _lockedGameIcon.SetTooltip(localizationHandler.GetText("Networking/CantJoinGameThatIsInviteOnly"));
            }
			
			if (_open)
			{
				// The unknown_version marker produces no suffix, and any other value is appended
				// in parentheses with a v prefix after the mismatch text.
				string versionStr = networkGame.ApplicationVersion == "unknown_version" ? string.Empty : $"(v{networkGame.ApplicationVersion})";

				// The tooltip below is set even when versions match, but the icon stays hidden in
				// that case.
				_versionMismatchIcon.Active = !_matchingVersions;
				_versionMismatchIcon.SetTooltip($"{localizationHandler.GetText("Networking/Error/FailedToJoinBecauseOfApplicationVersionMismatch").SoftRed()}{versionStr?.SoftRed()}");
			}
			
			_lockedOverlay.Active = !_open || !_matchingVersions;
			
			_playableGameIcon.Active = _open && _matchingVersions;
			
			_nameText.Text = _gameName;
			// Shows the current player count over the maximum, with the maximum wrapped in a low
			// tag.
			_playerInfoText.Text = $"{networkGame.PlayerCount}/<low>{networkGame.MaxPlayers}</low>";
        }
    }
}
