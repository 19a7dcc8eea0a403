/*
 * Fills one row of the online client menu with a team's number, name, faction, color, AI
 * difficulty, readiness and connection status. Initialize must be called with the team before the
 * row is useful; it stores the team, and the two buttons, subscribed while the object is enabled,
 * hand that stored team to whichever callbacks the owner has set on OnKillClicked and
 * OnSetAIClicked. Each call sets every icon it toggles, so one row can be filled again.
 */
namespace SongsOfConquest.Client.Menu
{
    using System;
    using global::Zenject;
    using SongsOfConquest.Client.Settings;
    using SongsOfConquest.Client.UI;
    using SongsOfConquest.Common;
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Common.Details;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Client.Lobby;
    using SongsOfConquest.Common.Localization;
    using SongsOfConquest.Client.MapEntities;
    using UnityEngine;

    public class OnlineClientMenuEntry : MonoBehaviour
    {
        [Inject] private ILocalizationHandler _localization;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IPlatformNameManager _platformNameManager;

        private ITeamState _team;
        private bool _isConnected;
        private ClientSyncState _syncState;

        /// <summary>
        /// Set by the owner; both receive the team from the last Initialize call, or null if a
        /// button fires before any call.
        /// </summary>
        public Action<ITeamState> OnKillClicked { get; set; }
        public Action<ITeamState> OnSetAIClicked { get; set; }

        [SerializeField] private UIButton _killTeamButton;
        [SerializeField] private UIButton _setAiButton;
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private UITextMesh _statusText;
        [SerializeField] private UITextMesh _teamIdText;
        [SerializeField] private TeamColorController _teamColorController;
        [SerializeField] private FactionUIController _factionUIController;
        [SerializeField] private GameObject _playerHumanIcon;
        [SerializeField] private GameObject _playerAIIcon;
        [SerializeField] private GameObject _playerAIIconParent;
        [SerializeField] private GameObject _isNotReadyImage;
        [SerializeField] private GameObject _isReadyImage;
        [SerializeField] private UIImage _aiIcon;
        [SerializeField] private UIImage _bannerTransform;

        [Header("Partnerships")]
        [SerializeField] private UITextMesh _partnershipText;
        [SerializeField] private UITransform _partnershipTransform;

        [SerializeField] private Sprite _aiModeSimpleSprite;
        [SerializeField] private Sprite _aiModeFairSprite;
        [SerializeField] private Sprite _aiModeRiskySprite;
        [SerializeField] private Sprite _aiModeWorthySprite;
        [SerializeField] private Sprite _aiModeChallengingSprite;
        [SerializeField] private Sprite _aiModeOverwhelmingSprite;
        [SerializeField] private Sprite _aiModeDeadlySprite;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps handlers from stacking up when the
        /// row is toggled on and off.
        /// </summary>
        private void OnEnable()
        {
            _killTeamButton.OnClicked += HandleKillTeamClicked;
            _setAiButton.OnClicked += HandleSetAiClicked;
        }

        private void OnDisable()
        {
            _killTeamButton.OnClicked -= HandleKillTeamClicked;
            _setAiButton.OnClicked -= HandleSetAiClicked;
        }

        public void Initialize(ITeamState teamState, bool isConnected, bool isHosting, ClientSyncState syncState, IPartnershipState partnershipState)
        {
            _team = teamState;
            _isConnected = isConnected;
            _syncState = syncState;

            // Ids are zero-based but shown one-based: team Id 0 is displayed as "1"; the
            // partnership number below does the same.
            _teamIdText.Text = (teamState.Id + 1).ToString();

            // Both icons start hidden so that exactly one is switched on by the name branch below,
            // even when the row is refilled.
            _playerHumanIcon.SetActive(false);
            _playerAIIcon.SetActive(false);
            _playerAIIconParent.gameObject.SetActive(_team.AiMode != AiMode.Disabled);

            _partnershipTransform.SetDetails(new PlainTextDetails
            {
                Title = _localization.GetText("Lobby/LobbyPlayerMenu/Coop"),
                Text = _localization.GetText("Lobby/LobbyPlayerMenu/CoopExplanation", partnershipState.Id + 1),
            });

            _partnershipText.Text = (partnershipState.Id + 1).ToString();

            _killTeamButton.Text = _localization.GetText("Common/ClientDisconnectMenu/Entry/KillButton");
            _setAiButton.Text = _localization.GetText("Common/ClientDisconnectMenu/Entry/SetAIButton");

            var name = _platformNameManager.GetName(_team);
            // Defeat is checked first, so a defeated AI team is labelled as defeated and gets the
            // human icon, not the AI icon or difficulty image.
            if (!_team.IsAlive)
            {
                _nameText.Text = _localization.GetText("Lobby/LobbyPlayerMenu/DefeatedPlayer", name);
                _playerHumanIcon.SetActive(true);
            }
            else if (_team.AiMode != AiMode.Disabled)
            {
                _nameText.Text = _localization.GetText("Lobby/LobbyPlayerMenu/AIPlayer", name);
                _playerAIIcon.SetActive(true);

                SetAIImage(teamState.AiDifficulty);
            }
            else
            {
                _nameText.Text = name;
                _playerHumanIcon.SetActive(true);
            }

            // The faction's name key goes to the banner details unlocalized, while its description
            // is localized here first.
            var faction = _factionLookup.GetFaction(_team.FactionIndex);
            var factionDescription = _localization.GetText(faction.DescriptionKey);

            _bannerTransform.SetNativeSize();
            _bannerTransform.SetDetails(new FactionLobbyDetails
            {
                TitleKey = faction.NameKey,
                LoreText = factionDescription
            });
            _factionUIController.SetFaction(teamState.FactionIndex);

            _teamColorController.Color = teamState.Color;

            // True only for a non-null sync state whose type is Default; a null state counts as
            // not synced.
            var hasSyncState = syncState is { StateType: ClientSyncStateType.Default };

            // These two conditions are exact negations of each other, so one of the ready and
            // not-ready images is always shown: AI teams are always ready, and a human team is
            // ready only when connected with a Default sync state.
            _isReadyImage.SetActive(teamState.AiMode != AiMode.Disabled
                || (hasSyncState && _isConnected)
            );
            _isNotReadyImage.SetActive(teamState.AiMode == AiMode.Disabled
                && (!hasSyncState || !_isConnected)
            );

            // Kill and set-AI are offered only to the host, and only for a living human-controlled
            // team that is not connected.
            var hostingDisconnectedPlayer = (!_isConnected && teamState.AiMode == AiMode.Disabled) && isHosting && teamState.IsAlive;
            _killTeamButton.Active = hostingDisconnectedPlayer;
            _setAiButton.Active = hostingDisconnectedPlayer;

            // Disconnection wins over sync state for human teams; any AI team, connected or not,
            // falls through to Connected.
            if (!_isConnected && _team.AiMode == AiMode.Disabled)
            {
                _statusText.Text = _localization.GetText("Common/ClientDisconnectMenu/Entry/Disconnected");
            }
            else if (_syncState != null
                && _syncState.StateType != ClientSyncStateType.Default
                && _team.AiMode == AiMode.Disabled
            )
            {
                // The key is built from the enum member's name, so each non-Default
                // ClientSyncStateType value needs a matching localization entry.
                _statusText.Text = _localization.GetText($"Common/ClientDisconnectMenu/Entry/{_syncState.StateType.ToString()}");
            }
            else
            {
                _statusText.Text = _localization.GetText("Common/ClientDisconnectMenu/Entry/Connected");
            }
        }

        private void HandleSetAiClicked() => OnSetAIClicked.SafeInvoke(_team);

        private void HandleKillTeamClicked() => OnKillClicked.SafeInvoke(_team);

        /// <summary>
        /// Picks the sprite for the difficulty; a value outside the seven listed cases leaves the
        /// previous sprite in place, though the tooltip is still set.
        /// </summary>
        private void SetAIImage(AiDifficulty difficulty)
        {
            switch (difficulty)
            {
                case AiDifficulty.Simple: _aiIcon.Sprite = _aiModeSimpleSprite; break;
                case AiDifficulty.Fair: _aiIcon.Sprite = _aiModeFairSprite; break;
                case AiDifficulty.Risky: _aiIcon.Sprite = _aiModeRiskySprite; break;
                case AiDifficulty.Worthy: _aiIcon.Sprite = _aiModeWorthySprite; break;
                case AiDifficulty.Challenging: _aiIcon.Sprite = _aiModeChallengingSprite; break;
                case AiDifficulty.Overwhelming: _aiIcon.Sprite = _aiModeOverwhelmingSprite; break;
                case AiDifficulty.Deadly: _aiIcon.Sprite = _aiModeDeadlySprite; break;
            }
            // The tooltip key also uses the enum name, for example Fair gives
            // "Common/AiMode/Fair".
            _aiIcon.SetDetails(new PlainTextDetails {
                TextKey = $"Common/AiMode/{difficulty}"
            });
        }
    }
}
