/*
 * Shows one battle side's commander in the HUD. The serialized side flag picks the attacker or
 * defender commander, and setup then fills in the team color, faction art, portrait or hostile
 * symbol, level, frame, essence and player name. Start runs that setup once, subscribes to new
 * turns and the auto-battle buttons, and calls the turn handler right away for the current team;
 * OnDestroy removes the same subscriptions. Each turn the handler works out the local faction for
 * the targeting and popup controllers. It shows the auto-battle buttons only in a PvP battle, to
 * the local non-AI team whose side this instance shows.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.Serialization;
using Fennelia.Networking;
using Zenject;
using UnityEngine.UI;
using Bitwave.Platform;

namespace SongsOfConquest.Client.Battle.HUD
{
    public class BattleCommanderHUD : MonoBehaviour, IUISelectableHolder
    {
        [SerializeField]
        private TeamColorController _teamColorController;
        [SerializeField]
        private FactionUIController _factionUIController;
        [SerializeField]
        private FactionUIController _targetingFactionUIController;
        [SerializeField]
        private FactionUIController _statePopupFactionController;
        [SerializeField]
        private UITextMesh _levelText;
        [SerializeField]
        private Image _frame;
        [SerializeField]
        private BattleEssenceContainer _essenceContainer;
        [SerializeField]
        private UIButton[] _aiAutoBattleButtons;
        [Header("Wielder portrait")]
        [SerializeField, FormerlySerializedAs("_portraitFront")]
        private Image _wielderPortrait;
        [SerializeField]
        private GameObject _wielderPortraitContainer;
        [SerializeField]
        private UIButton _wielderPortraitButton;
        [Header("Hostile portrait")]
        [SerializeField]
        private GameObject _hostileSymbolContainer;
        [Header("Player name")]
        [SerializeField]
        private GameObject _playerNameContainer;
        [SerializeField]
        private UITextMesh _playerNameText;
        /// <summary>
        /// Picks the side this instance shows. True reads the attacker commander and the attacking
        /// team, false the defender, for both SetCommander and the button visibility test in
        /// HandleNewTurn.
        /// </summary>
        [SerializeField]
        private bool _isAttacker = true;

        [Inject]
        private IFactionLookup _factionLookup;
        [Inject]
        private IWielderLookup _wielderLookup;
        [Inject]
        private IClientBattleFacade _battleFacade;
        [Inject]
        private IMenuSystem _menuSystem;
        [Inject]
        private ILavaNetManager _lavaNetManager;
        [Inject]
        private ILocalizationManager _localization;
        [Inject]
        private IPlatformNameManager _platformNameManager;

        /// <summary>
        /// Assigned in SetCommander during Start. SetPlayerName and the auto-battle confirm
        /// callback read it afterwards.
        /// </summary>
        private ICommanderState _commanderState;
        /// <summary>
        /// Raised only after the player confirms the popup and the team has been handed to the AI
        /// auto-battler.
        /// </summary>
        public event Action OnAutoBattle;

        /// <summary>
        /// Faction index of the attacker if the attacker's team is local, otherwise of the
        /// defender. It is recomputed on every new turn.
        /// </summary>
        int localFactionId;

        public Selectable GetSelectable()
        {
            return _wielderPortraitButton.GetSelectable();
        }

        private void Start()
        {
            // SetCommander must run first, because SetPlayerName reads the _commanderState it
            // assigns.
            SetCommander();
            SetPlayerName();
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;

            foreach (UIButton button in _aiAutoBattleButtons)
            {
                button.OnClickedSelf += HandleAiAutoBattleClicked;
            }

            // Runs the turn handler for the team already on turn, so the faction controllers and
            // button visibility are right before the first OnNewTurn event arrives.
            HandleNewTurn(new OnNewTurnPayload { NewTeamId = _battleFacade.Teams.Current.Id });
        }

        private void OnDestroy()
        {
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;

            foreach (UIButton button in _aiAutoBattleButtons)
            {
                button.OnClickedSelf -= HandleAiAutoBattleClicked;
            }
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            localFactionId = _battleFacade.Teams.GetIsLocal(_battleFacade.Commanders.Attacker.TeamId) ? _battleFacade.Commanders.Attacker.TeamFactionIndex : _battleFacade.Commanders.Defender.TeamFactionIndex;
            _targetingFactionUIController.SetFaction(localFactionId);
            _statePopupFactionController.SetFaction(localFactionId);

            ITeamState newTeam = _battleFacade.Teams.Get(payload.NewTeamId);
            bool isPlayerBattle = _battleFacade.GameMode == global::Fennelia.Networking.GameMode.PlayerVsPlayer;
            foreach (UIButton button in _aiAutoBattleButtons)
            {
                // Operator precedence groups the last term as (attacker side and attacking team)
                // or (defender side and defending team). For example, in a PvP battle where a
                // local non-AI attacker is on turn, the attacker HUD shows its buttons and the
                // defender HUD hides them.
                button.gameObject.SetActive(
                    _battleFacade.Teams.GetIsLocal(newTeam.Id) &&
                    isPlayerBattle &&
                    newTeam.AiMode == AiMode.None &&
                    (_isAttacker && newTeam == _battleFacade.Teams.AttackingTeam || !_isAttacker && newTeam == _battleFacade.Teams.DefendingTeam));
            }
        }

        private void SetCommander()
        {
            _commanderState = _isAttacker ? _battleFacade.Commanders.Attacker : _battleFacade.Commanders.Defender;
            ITeamState _team = _battleFacade.Teams.Get(_commanderState.TeamId);
            _teamColorController.Color = _team.Color;
            _factionUIController.SetFaction(_commanderState.TeamFactionIndex);

            // An empty commander state is shown as a hostile collective: a symbol replaces the
            // portrait and the level is hidden.
            bool isCollectiveState = _commanderState.GetIsEmpty();
            var factionVisualDefinition = _factionLookup.GetFactionVisualDefinition(_commanderState.TeamFactionIndex);
            if (isCollectiveState)
            {
                //The team is hostile
                _hostileSymbolContainer.SetActive(true);
                _wielderPortraitContainer.SetActive(false);
                var troopsOfTeam = _battleFacade.Troops.GetAliveTroopsForTeam(_commanderState.TeamId).ToArray();
                // The sort is ascending by troop value, and the reverse puts the highest value
                // first. For example, values 10, 40, 25 end up as 40, 25, 10.
                troopsOfTeam.Sort(CompareByCost);
                var troopsOfTeamDesc = troopsOfTeam.Reverse().ToArray();
                _levelText.enabled = false;

                //Determine the most valuable troop
                var faction = troopsOfTeamDesc[0].Reference.FactionIndex;
                _factionUIController.SetFaction(faction);
                factionVisualDefinition = _factionLookup.GetFactionVisualDefinition(faction);
                // Frame index 0 is used because no commander level exists for this branch.
                _frame.sprite = factionVisualDefinition.WielderFrames.GetCommanderFrame(0);
            }
            else
            {
                _hostileSymbolContainer.SetActive(false);
                _wielderPortraitContainer.SetActive(true);

                // The portrait sprite and the large-portrait setup are applied in the callback
                // given to Wait, which receives the loaded sprite.
                _wielderLookup.Get(_commanderState.Reference)
                    .LoadPortrait(CommanderPortraitType.Standard)
                    .Wait((sprite) =>
                    {
                        _wielderPortrait.sprite = sprite;
                        Adventure.UI.CommanderHUDPortrait.SetupLargePortrait(_wielderPortrait);
                    });
                _levelText.Text = _commanderState.GetLevel().ToString();
                _wielderPortraitButton.SetDetails(_battleFacade.Commanders.GetDetails(_commanderState.Id));
                // The frame sprite is chosen by the commander's level within this faction's frame
                // set.
                _frame.sprite = factionVisualDefinition.WielderFrames.GetCommanderFrame(_commanderState.GetLevel());
            }
            // Resizes the frame image to the size of whichever frame sprite either branch chose.
            _frame.SetNativeSize();

            // Setup essence container
            _essenceContainer.SetCommander(_commanderState);
        }

        private void SetPlayerName()
        {
            // The name shows only when both sides have AiMode None. Through ?., a missing team
            // gives null, which is not None, so the container is hidden.
            if (_battleFacade.Teams.AttackingTeam?.AiMode == AiMode.None &&
                _battleFacade.Teams.DefendingTeam?.AiMode == AiMode.None)
            {
                _playerNameContainer.SetActive(true);
                ITeamState team = _battleFacade.Teams.Get(_commanderState.TeamId);

                // When a hostile team by AI is set to a player owner (i.e. owned by a human player), display the human player's name
                if (team.GetIsNeutral())
                {
                    // Finds the client controlling the neutral team, then the first non-neutral
                    // team containing that client. If none is found, the neutral team's own name
                    // is used.
                    int controllingClient = _battleFacade.Teams.GetClientForTeam(team.Id);
                    ITeamState playerTeam = _battleFacade.Teams.All.FirstOrDefault(t => !t.GetIsNeutral() && _battleFacade.Teams.GetContainsClient(t.Id, controllingClient));
                    if (playerTeam != null)
                    {
                        team = playerTeam;
                    }
                }

                _playerNameText.Text = _platformNameManager.GetName(team);
            }
            else
            {
                _playerNameContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Orders troops ascending by the value from the faction lookup. SetCommander uses it for
        /// the sort before reversing.
        /// </summary>
        private int CompareByCost(IBattleTroopState troop1, IBattleTroopState troop2)
        {
            return _factionLookup.GetTroopValue(troop1.Reference).CompareTo(_factionLookup.GetTroopValue(troop2.Reference));
        }

        private void HandleAiAutoBattleClicked(IUIButton button)
        {
            // A 500-pixel offset in a 2160-pixel-tall reference is scaled to the real screen
            // height. For example, a 1080-pixel screen gives 500 / 2160 * 1080 = 250 pixels below
            // the button.
            float heightOffset = 500f;
            heightOffset /= 2160f;
            heightOffset *= Screen.height;

            _menuSystem.ShowConfirmPopup("Battle/Tooltip/AutoBattle/Header", "Battle/Tooltip/AutoBattle/Description", (Vector2)(button.MonoTransform.position + Vector3.down * heightOffset)).Wait(confirmed =>
            {
                // Declining leaves the team under player control and the button visible.
                if (!confirmed) return;

                _battleFacade.Commands.TurnOnAiAutoBattler(_commanderState.TeamId);
                // Only the clicked button is hidden. The others are reconsidered on the next turn.
                button.MonoTransform.gameObject.SetActive(false);
                OnAutoBattle?.Invoke();
            });
        }
    }
}
