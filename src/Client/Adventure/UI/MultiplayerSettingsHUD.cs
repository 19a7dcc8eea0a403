/*
 * Runs a slide-out panel of multiplayer settings for the host and keeps it in sync with the
 * adventure state. Start keeps the component only for an online host with at least two human
 * teams. It caches the local team's interaction state and the turn style, then subscribes to hover
 * and command events. Command events refresh the cached values and the toggles, and toggle changes
 * go back out as commands. HandleButtonUpdate uses the two cached values to decide whether the
 * panel button is active, and OnDestroy removes the subscriptions.
 */
using DG.Tweening;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure.UpdateMapSettingsCommand;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class MultiplayerSettingsHUD : MonoBehaviour
    {
        [SerializeField] private UIButton _container = default;
        [SerializeField] private Toggle _simTurnToggle = default;
        [SerializeField] private Toggle _humanHostileToggle = default;
        [SerializeField] private UIToggle _simTurnTooltipHolder = default;
        [SerializeField] private UIToggle _humanHostileTooltipHolder = default;

        [Inject] private readonly IClientAdventureFacade _facade = default;
        [Inject] private readonly IGame _game = default;
        [Inject] private readonly ILocalizationHandler _localizationHandler = default;

        private RectTransform _rectTransform;
        /// <summary>
        /// Captured in Start before any hover tween runs; hover exit slides back to this x.
        /// </summary>
        private Vector2 _hiddenPosition;
        private bool _simTurns;
        /// <summary>
        /// Watching is only the initial value; Start overwrites it before any handler is
        /// subscribed.
        /// </summary>
        private TeamInteractionState _teamInteractionState = TeamInteractionState.Watching;

        private void Start()
        {
            // Failing any one condition destroys the object, for example an online host with only
            // one human team.
            if (!_game.isOnline || !_game.isHosting || _facade.Teams.HumanControlledTeamsCount < 2)
            {
                Destroy(gameObject);
                return;
            }

            _teamInteractionState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControl.Id);
            _simTurns = _facade.Teams.CurrentTurnStyle == TurnStyle.Simultaneous;

            _rectTransform = _container.GetComponent<RectTransform>();
            _hiddenPosition = _rectTransform.anchoredPosition;
            _container.OnHoverEnter += HandleHoverEnter;
            _container.OnHoverExit += HandleHoverExit;
            _facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdate;
            _facade.Commands.OnTurnStyleUpdated += HandleTurnStyleUpdated;
            _facade.Commands.OnMapSettingsUpdated += HandleHumanHostileUpdated;
            _facade.Commands.OnNewTurn += HandleNewTurn;

            // Runs before the listener below is attached, so setting isOn here sends no turn-style
            // command.
            HandleTurnStyleUpdated();

            _simTurnToggle.onValueChanged.AddListener((value) =>
            {
                _facade.Commands.SetTurnStyle(value ?
                    TurnStyle.Simultaneous :
                    TurnStyle.Turn_Based);
            });

            HandleHumanHostileUpdated();

            _humanHostileToggle.onValueChanged.AddListener((value) =>
            {
                // The toggle's value is ignored; the command always carries ChangeType.Value.
                _facade.Commands.ToggleHumanFightForHostile(ChangeType.Value);
            });
        }

        private void OnDestroy()
        {
            _container.OnHoverEnter -= HandleHoverEnter;
            _container.OnHoverExit -= HandleHoverExit;
            _facade.Commands.OnTurnStyleUpdated -= HandleTurnStyleUpdated;
            _facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdate;
            _facade.Commands.OnMapSettingsUpdated -= HandleHumanHostileUpdated;
            _simTurnToggle.onValueChanged.RemoveAllListeners();
            _humanHostileToggle.onValueChanged.RemoveAllListeners();
            _facade.Commands.OnNewTurn -= HandleNewTurn;
        }

        /// <summary>
        /// Refreshes the cached state and the toggle but leaves button visibility alone; only the
        /// round and new-turn handlers call HandleButtonUpdate, and Start never does.
        /// </summary>
        private void HandleTurnStyleUpdated()
        {
            UpdateSimTurnsAndInteractionState();

            _simTurnToggle.isOn = _simTurns;
            // The key is the opposite of the state: the Off text while the toggle is on, the On
            // text while it is off.
            var text = _localizationHandler.GetText(_simTurnToggle.isOn ?
                "Adventure/MultiplayerSettings/SimTurnsOff" :
                "Adventure/MultiplayerSettings/SimTurnsOn");
            _simTurnTooltipHolder.SetTooltip(text);
        }

        private void HandleHumanHostileUpdated()
        {
            // SetIsOnWithoutNotify mirrors the map setting without firing the listener, which
            // would otherwise send a toggle command back.
            _humanHostileToggle.SetIsOnWithoutNotify(_facade.MapSettings.HumansFightForHostiles);
            var text = _localizationHandler.GetText(_humanHostileToggle.isOn ?
                "Adventure/MultiplayerSettings/HumanHostileOff" :
                "Adventure/MultiplayerSettings/HumanHostileOn");
            _humanHostileTooltipHolder.SetTooltip(text);
        }

        private void HandleHoverExit(IUIButton obj)
        {
            // Killing the running tween first lets a quick exit reverse a half-finished slide
            // instead of two tweens competing.
            _rectTransform.DOKill();
            _rectTransform.DOAnchorPosX(_hiddenPosition.x, 0.2f).SetEase(Ease.OutCirc);
        }

        private void HandleHoverEnter(IUIButton obj)
        {
            _rectTransform.DOKill();
            // Slides to x = 35 over 0.2 seconds.
            _rectTransform.DOAnchorPosX(35, 0.2f).SetEase(Ease.OutCirc);
        }

        private void HandleHideButton()
        {
            _container.Active = false;
        }

        private void HandleShowButton()
        {
            _container.Active = true;
        }

        private void HandleButtonUpdate()
        {
            // The human team count is checked again on every update, so the panel is removed if it
            // drops below two mid-game.
            if (_facade.Teams.HumanControlledTeamsCount < 2)
            {
                Destroy(gameObject);
                return;
            }

            // With simultaneous turns the button is hidden while the state is UserControlled or
            // None and shown otherwise; turn-based, it is shown only for
            // UserControlledAndNotPlayed.
            if (_simTurns)
            {
                if (_teamInteractionState == TeamInteractionState.UserControlled ||
                    _teamInteractionState == TeamInteractionState.None)
                {
                    HandleHideButton();
                }
                else
                {
                    HandleShowButton();
                }
            }
            else
            {
                if (_teamInteractionState == TeamInteractionState.UserControlledAndNotPlayed)
                {
                    HandleShowButton();
                }
                else
                {
                    HandleHideButton();
                }
            }
        }

        private void HandleRoundDataUpdate(OnRoundDataUpdated dataUpdated)
        {
            // Refresh first, because HandleButtonUpdate reads only the cached fields.
            UpdateSimTurnsAndInteractionState();

            HandleButtonUpdate();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // Turns where every team is neutral are skipped; All is also true for an empty team
            // list.
            if (payload.NewTurn.Teams.All(x => _facade.Teams.Get(x.TeamId).GetIsNeutral()))
                return;

            UpdateSimTurnsAndInteractionState();

            HandleButtonUpdate();
        }

        private void UpdateSimTurnsAndInteractionState()
        {
            _teamInteractionState = _facade.Teams.GetTeamInteractionState(_facade.Teams.LocalTeamInControl.Id);
            _simTurns = _facade.Teams.CurrentTurnStyle == TurnStyle.Simultaneous;
        }
    }
}
