/*
 * Keeps the end-turn button's interactable state and its label current during a battle. Awake
 * subscribes to battle command events, command-waiter events and scene loading. Each of these
 * routes to RefreshEndTurnButton, which restarts a short delayed check of whether the turn can
 * end, and OnDestroy removes the battle and waiter subscriptions. A click ends the turn only if
 * the facade still allows it, cancelling any controller cast and playing a sound first. Control
 * changes rebuild the tooltip and gamepad label with the mapped button name.
 */
using System.Collections;
using Fennelia.Sound;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.HUD
{
    public class BattleEndTurnHUD : MonoBehaviour, IControlChangeHandler
    {
        [SerializeField]
        private UIButton _endTurnButton;
        [SerializeField]
        private UITextMesh _gamepadEndTurnLabel;
        
        [Inject]
        private IClientBattleFacade _battleFacade;
        [Inject]
        private IInputManager _inputManager;
        [Inject]
        private ISceneLoadingWaiter _loadingWaiter;
        [Inject]
        private IBattleHudSignals _hudSignals;
        [Inject]
        private ISoundManager _soundManager;
        [Inject]
        private Common.Localization.ILocalizationHandler _localizationHandler;
        [Inject]
        private ICommandWaiter _commandWaiter;

        private void Awake()
        {
            _battleFacade.Commands.OnQueueChanged += RefreshEndTurnButton;
            _battleFacade.Commands.OnBeginBattle += RefreshEndTurnButton;
            _battleFacade.Commands.OnTroopAbilityActivationCompleted += HandleTroopAbilityActivated;
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
            _commandWaiter.OnBeginWait += HandleBeginWait;
            _commandWaiter.OnWaitQueueEmpty += HandleWaitFinished;
            _endTurnButton.OnClicked += HandleEndTurnButtonClicked;

            // HandleLoadingFinished runs after scene loading and gives the button its first
            // refresh.
            _loadingWaiter.Wait(HandleLoadingFinished);
            // Registers this component so OnControlsChanged can be called when the controls
            // change.
            InputManagerStaticAccessUnsafe.RegisterControlChangeHandler(this);
        }

        private void OnDestroy()
        {
            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);

            _battleFacade.Commands.OnQueueChanged -= RefreshEndTurnButton;
            _battleFacade.Commands.OnBeginBattle -= RefreshEndTurnButton;
            _battleFacade.Commands.OnTroopAbilityActivationCompleted -= HandleTroopAbilityActivated;
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            _commandWaiter.OnBeginWait -= HandleBeginWait;
            _commandWaiter.OnWaitQueueEmpty -= HandleWaitFinished;
            _endTurnButton.OnClicked -= HandleEndTurnButtonClicked;
            _inputManager.Unregister(this);
        }

        private void HandleWaitFinished()
        {
            RefreshEndTurnButton();
        }

        private void HandleBeginWait()
        {
            RefreshEndTurnButton();
        }

        private void HandleNewTurn(Common.Battle.Facade.OnNewTurnPayload obj)
        {
            RefreshEndTurnButton();
        }

        private void HandleLoadingFinished()
        {
            RefreshEndTurnButton();
        }

        private void HandleTroopAbilityActivated(int arg1, TroopAbilityType arg2)
        {
            RefreshEndTurnButton();
        }

        private IEnumerator DelayedRefresh()
        {
            // Because every refresh cancels the pending check, several events in a short span
            // collapse into one evaluation after 0.05 seconds.
            yield return new WaitForSeconds(.05f);
            // Interactable only when no command wait is active, the current team has AiMode None
            // and is local, and the facade allows ending the turn. For example, while IsWaiting is
            // true the button stays disabled until OnWaitQueueEmpty triggers another refresh.
            _endTurnButton.Interactable = !_commandWaiter.IsWaiting && _battleFacade.Teams.Current.AiMode == Common.Ai.AiMode.None && (_battleFacade.Teams.IsCurrentLocal) && _battleFacade.Commands.CanEndTurn();
        }

        private void RefreshEndTurnButton()
        {
            // Cancels any pending DelayedRefresh so that only the latest check sets the button.
            StopAllCoroutines();
            // Unity cannot start coroutines on an inactive object, so while hidden the button
            // keeps its last state.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DelayedRefresh());
            }
        }

        private void HandleEndTurnButtonClicked()
        {
            // CanEndTurn is checked again here, since state may have changed after the last
            // delayed refresh.
            if (_battleFacade.Commands.CanEndTurn())
            {
                _hudSignals.OnControllerCancelCast.SafeInvoke();
                _soundManager.PostEvent("Battle_EndTurnPressed");
                _battleFacade.Commands.EndTurn();
            }
        }

        private void RefreshTooltip()
        {
            // The localized end-turn text with the mapped button name appended serves as both the
            // tooltip and the gamepad label. The label is visible only in gamepad mode.
            string label = _inputManager.AppendMappedButtonName(_localizationHandler.GetText("Battle/Labels/EndTurn"), InputActions.Common.EndTurn);
            _endTurnButton.SetDetails(new Common.Details.PlainTextDetails { Text = label });
            _gamepadEndTurnLabel.Text = label;
            _gamepadEndTurnLabel.gameObject.SetActive(_inputManager.CurrentInputMode == InputMode.Gamepad);
        }

        public void OnControlsChanged(IInputManager inputManager)
        {
            RefreshTooltip();
        }
    }
}
