/*
 * One row of the player menu. It shows a team's name, faction, colour, alive state, AI difficulty
 * and partnership number, with buttons for the platform user menu, sending resources and a
 * non-aggression pact. SetTeam binds the team and resolves its platform user id through the owning
 * network client. RefreshInteractable recomputes which buttons the local team in control may use.
 * OnEnable redraws the visuals every time the row is activated. OnEnable dereferences _teamState,
 * so SetTeam must run before the row is first enabled.
 */
using Bitwave.Platform;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Localization;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Details;
using UnityEngine.UI;
using SongsOfConquest.Client.MapEntities;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventurePlayerMenuEntry : MonoBehaviour
    {
        [SerializeField]
        private GameObject _deadContainer;
        
        [Header("Name")]
        [SerializeField]
        private UIButton _nameButton;
        [SerializeField]
        private UITextMesh _nameText;
		[Header("AI")]
		[SerializeField]
		private GameObject _aiContainer;
		[SerializeField]
		private UIImage _aiIcon;
		[SerializeField]
		private Sprite _aiModeSimpleSprite;
		[SerializeField]
		private Sprite _aiModeFairSprite;
		[SerializeField]
		private Sprite _aiModeRiskySprite;
		[SerializeField]
		private Sprite _aiModeWorthySprite;
		[SerializeField]
		private Sprite _aiModeChallengingSprite;
		[SerializeField]
		private Sprite _aiModeOverwhelmingSprite;
		[SerializeField]
		private Sprite _aiModeDeadlySprite;
		[SerializeField]
		private UIImage _playerIcon;
		[SerializeField]
		private Sprite _aiPlayerIconSprite;
        
        [Header("Resources")]
        [SerializeField]
        private UIButton _resourceButton;
        [SerializeField]
        private SendResourcePopup _resourcePopup;
        
        [Header("Partnership")]
        [SerializeField]
        private UITextMesh _partnershipId;
        [SerializeField]
        private GameObject _inPartnershipIcon;
        [SerializeField]
        private GameObject _soloIcon;
        [SerializeField]
        private UITransform _partnetshipTransform;

        [Header("Non aggression pact")]
        [SerializeField]
        private NonAggressionPactButton _nonAggressionPactButton;        
        
        [Inject]
        private PlatformUserMenu _platformUserMenu;
        [Inject]
        private ILocalizationHandler _localization;
        [Inject]
        private IClientAdventureFacade _adventureFacade;
        [Inject]
        private IGame _game;
        [Inject]
        private IPlatformUtility _platformUtility;
        [Inject]
        private IPlatformNameManager _platformNameManager;
        
        private ITeamState _teamState;
        private NativeUserID _nativeUserID;

        /// <summary>
        /// Null until SetTeam is called.
        /// </summary>
        public ITeamState Team => _teamState;

        /// <summary>
        /// Checks controls in priority order: the name button if interactable, then the pact button
        /// if active, then the resource button if active and interactable. Returns null for an
        /// inactive row or when none of these apply.
        /// </summary>
        public Selectable Selectable
        {
            get
            {
                if (!gameObject.activeSelf)
                {
                    return null;
                }

                if (_nameButton.Interactable)
                {
                    return _nameButton.GetSelectable();
                }

                if (_nonAggressionPactButton.gameObject.activeSelf)
                {
                    return _nonAggressionPactButton.Selectable;
                }

                if (_resourceButton.gameObject.activeSelf && _resourceButton.Interactable)
                {
                    return _resourceButton.GetSelectable();
                }
                return null;
            }
        }
        
        private void Awake()
        {
            _resourceButton.OnClicked += HandlResourceButtonClicked;
            // Kept non-interactable until RefreshInteractable decides otherwise.
            _nameButton.Interactable = false;
            _nameButton.OnClicked += HandleNameClicked;
        }

        private void OnDestroy()
        {
            _resourceButton.OnClicked -= HandlResourceButtonClicked;
            _nameButton.OnClicked -= HandleNameClicked;
        }

        private void HandleNameClicked()
        {
            // _nativeUserID can be null when no user id was resolved. The menu opens only if the
            // platform user menu reports that some action is available.
            if (_platformUserMenu.CanPerformAnyAction(_nativeUserID, -1))
            {
                _platformUserMenu.Show(_nameButton.Position, _nativeUserID, null, InputLevel.Adventure);
            }
        }

        private void HandlResourceButtonClicked()
        {
            _resourcePopup.Show(_teamState.Id, _resourceButton.Position);
        }

        public void SetTeam(ITeamState team)
        {
            _teamState = team;
            _nameText.Text = _platformNameManager.GetName(team);

            // Maps the team to its owning client, then to that client's network player. A missing
            // player or an empty userID leaves _nativeUserID null.
            int client = _adventureFacade.Teams.GetClientForTeam(_teamState.Id);
            INetworkPlayer networkPlayer = _game.GetNetworkPlayer(client);
            _nativeUserID = null;
            if (!string.IsNullOrEmpty(networkPlayer?.userID))
            {
                _nativeUserID = _platformUtility.TryParseFromString(networkPlayer.userID);
            }

            IPartnershipState partnership = _adventureFacade.Teams.GetPartnershipByTeamId(_teamState.Id);
            // Exactly one of the two icons is shown: solo for a partnership of at most one team,
            // partnership otherwise.
            _soloIcon.gameObject.SetActive(partnership.TeamsInPartnership.Length <= 1);
            _inPartnershipIcon.gameObject.SetActive(partnership.TeamsInPartnership.Length > 1);
        }

        public void RefreshInteractable()
        {
            // The name button is usable only for a human-controlled team that is neither the team
            // in control nor local to this client. This way the platform menu never opens on a
            // player sitting at this machine.
            _nameButton.Interactable = _teamState.IsHumanPlayer() 
                                       && _teamState.AiMode == AiMode.HumanPlayer
                                       && _teamState.Id != _adventureFacade.Teams.LocalTeamInControlId
                                       && !_adventureFacade.Teams.GetIsLocal(_teamState.Id);
            
            // Resources can be sent only to living partners of the team in control, never to the
            // team in control itself.
            bool showResourceButton = _adventureFacade.Teams.IsInPartnership(_adventureFacade.Teams.LocalTeamInControlId, _teamState.Id) 
                                      && _teamState.Id != _adventureFacade.Teams.LocalTeamInControlId 
                                      && _teamState.IsAlive;
            
            _resourceButton.Interactable = showResourceButton;
            // Setting Active as well as Interactable hides the button, so the Selectable getter
            // skips it too.
            _resourceButton.Active = showResourceButton;
            if (showResourceButton)
            {
                _resourceButton.SetTooltip(_localization.GetText("Adventure/CoopMenu/ResourceHeader", _platformNameManager.GetName(_teamState).Highlight()));
            }
            
            // Refreshed on each call so the pact button reflects the current team in control
            // against this row's team.
            _nonAggressionPactButton.SetRemoteTeam(_teamState.Id);
        }

		/// <summary>
		/// Maps the difficulty to its icon and sets a tooltip whose text key is built from the enum
		/// name, for example FairAi gives "Common/AiMode/FairAi". An unlisted difficulty returns
		/// early, leaving the icon, tooltip and player icon as they were.
		/// </summary>
		private void SetAsAI(AiDifficulty difficulty)
		{
			switch (difficulty)
			{ 
				case AiDifficulty.SimpleAi:
					_aiIcon.Sprite = _aiModeSimpleSprite;
					break;
				case AiDifficulty.FairAi:
					_aiIcon.Sprite = _aiModeFairSprite;
					break;
				case AiDifficulty.RiskyAi:
					_aiIcon.Sprite = _aiModeRiskySprite;
					break;
				case AiDifficulty.WorthyAi:
					_aiIcon.Sprite = _aiModeWorthySprite;
					break;
				case AiDifficulty.ChallengingAi:
					_aiIcon.Sprite = _aiModeChallengingSprite;
					break;
				case AiDifficulty.OverwhelmingAi:
					_aiIcon.Sprite = _aiModeOverwhelmingSprite;
					break;
				case AiDifficulty.DeadlyAi:
					_aiIcon.Sprite = _aiModeDeadlySprite;
					break;
				default:
					return;
			}

			_aiIcon.SetDetails(new PlainTextDetails()
			{
				TitleKey = "Lobby/LobbyPlayerMenu/SetAiDifficulty",
				TextKey = $"Common/AiMode/{difficulty.ToString()}"
			});
			
			// The player portrait is swapped for the AI sprite and resized to that sprite's own
			// dimensions.
			_playerIcon.Sprite = _aiPlayerIconSprite;
			_playerIcon.SetNativeSize();
		}
        
        private void OnEnable()
        {
            GetComponent<FactionUIController>().SetFaction(_teamState.FactionIndex);
            GetComponent<TeamColorController>().Color = _teamState.Color;
            _deadContainer.SetActive(!_teamState.IsAlive);
            // The AI block is shown, and its icon filled in, only for computer-controlled teams.
            _aiContainer.SetActive(_teamState.AiMode == AiMode.ComputerPlayer);
            if (_aiContainer.activeSelf)
            {
                SetAsAI(_teamState.AiDifficulty);
            }
            // Eliminated teams get their name drawn in the negative colour.
            _nameText.FontColor = _teamState.IsAlive ? FontColor.White : FontColor.Negative;
            // Partnership ids start at zero but are displayed from one, so partnership Id 0 shows
            // as "1" in both the label and the tooltip.
            int partnershipNr = _adventureFacade.Teams.GetPartnershipByTeamId(_teamState.Id).Id+1;
            _partnershipId.Text = partnershipNr.ToString();
            _partnetshipTransform.SetDetails(new PlainTextDetails()
            {
                Text = _localization.GetText("Lobby/LobbyPlayerMenu/CoopExplanation", partnershipNr.ToString().Highlight())
            });
        }
    }
}
