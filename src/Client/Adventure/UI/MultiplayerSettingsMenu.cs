/*
 * Host-only panel for changing multiplayer map settings during an adventure. The controls edit a
 * private MapSettings copy, and HandleNewRound sends that copy as a SetMapSettings command only
 * when it differs from the live settings. Initialize decides once whether the panel exists: it is
 * destroyed unless the mode is one of the two human PvE modes, at least two teams are
 * human-controlled and the local game is hosting. Show loads the copy into the controls, attaches
 * the change handlers and input callbacks, then plays the entry tween, and Hide detaches them
 * again. The panel also closes itself on a new turn or when the local team is attacked.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    using InputManagement;
    using Fennelia.Networking;
    using SongsOfConquest.Client.Adventure.Menu.Lobby;
    using SongsOfConquest.Client.Gamestate;
    using SongsOfConquest.Client.UI;
    using SongsOfConquest.Common.Details;
    using SongsOfConquest.Common.Gamestate;
    using SongsOfConquest.Common.Gamestate.Facade;
    using SongsOfConquest.Common.Localization;
    using SongsOfConquest.Common.Lobby;
    using SongsOfConquest.Common.Map;

    public class MultiplayerSettingsMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _closeButton;
        [SerializeField] private UIButton _uiBlockerButton;
        [SerializeField] private CanvasGroup _topCanvasGroup;
        [SerializeField] private RectTransform _tweeningTransform;

        [SerializeField] private UIToggle _humanHostileToggle;
        [SerializeField] private CanvasGroup _humanHostileToggleCanvasGroup;
        [SerializeField] private UIToggle _simTurnToggle;
        [SerializeField] private UITextMeshDropdown _quickbattleDropdown;
        [SerializeField] private UIToggle _turnTimesToggle;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [Header("Timer settings")]
        [SerializeField] private GameObject _timerSettingsContainer;
        [SerializeField] private UITimeInputField _advTurnTimeBase;
        [SerializeField] private UITimeInputField _advTurnTimePerCommander;
        [SerializeField] private UITimeInputField _advTurnTimePerTown;
        [SerializeField] private UITimeInputField _advTurnTimeMax;
        [SerializeField] private UITimeInputField _advTurnTimeIfPreviouslyTimedOut;
        [SerializeField] private UITimeInputField _battleTurnTimeTimeStandard;
        [SerializeField] private UITimeInputField _battleTurnTimeIfPreviouslyTimedOut;

        [Inject] private IClientAdventureFacade _facade;
        [Inject] private IGame _game;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IInputManager _inputManager;
        [Inject] private IUISelectionLayerStack _selectionLayerStack;

        /// <summary>
        /// Holds pending edits apart from the facade's live settings. Initialize fills it with
        /// CopyFrom, the handlers write to it, and HandleNewRound reads it back.
        /// </summary>
        private MapSettings _settingsCopy = new MapSettings();

        /// <summary>
        /// Zenject calls this after injection. If any of the three conditions fails, the object is
        /// destroyed and nothing after that check runs.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            var mode = _facade.Level.StartInfo.Mode;

            var isValidMode = mode == AdventureGameMode.PvE_Simultaneous_Human || mode == AdventureGameMode.PvE_Turnbased_Human;
            var enoughHumanTeams = _facade.Teams.HumanControlledTeamsCount >= 2;
            var isHost = _game.isHosting;

            bool enabled = isValidMode && enoughHumanTeams && isHost;

            if (!enabled)
            {
                Destroy(gameObject);
                return;
            }

            _uiBlockerButton.OnClicked += Hide;
            _closeButton.OnClicked += Hide;

            var options = new List<UITextMeshDropdown.Option>();

            // Adds one option per enum value, in Enum.GetValues order. The selected index is later
            // cast straight to ForceQuickBattleSetting, so positions match enum values only while
            // those run 0, 1, 2 with no gaps.
            foreach (ForceQuickBattleSetting enumValue in Enum.GetValues(typeof(ForceQuickBattleSetting)))
            {
                var locId = $"Lobby/MapSettings/ForceQuickBattleSetting/{enumValue}";

                string text = _localizationHandler.GetText(locId);
                // The tooltip key is optional, and a missing entry gives an empty tooltip.
                string tooltip = _localizationHandler.TryGetText(locId + "/Tooltip", string.Empty);

                options.Add(new UITextMeshDropdown.Option(text, tooltip, null, null));
            }

            _quickbattleDropdown.SetDropdownOptions(options);
            _settingsCopy.CopyFrom(_facade.MapSettings);

            // Starts hidden, and AnimateEntry reactivates it.
            gameObject.SetActive(false);
        }

        void Awake()
        {
            var commands = _facade.Commands;
            // Unlike the other event subscriptions, this one lasts for the component's whole life.
            // Edits left in the copy are therefore still pushed at the next round after the panel
            // is closed.
            commands.OnNewRound += HandleNewRound;
        }

        private void OnDestroy()
        {
            var commands = _facade.Commands;
            commands.OnNewRound -= HandleNewRound;
            _uiBlockerButton.OnClicked -= Hide;
            _closeButton.OnClicked -= Hide;
        }

        /// <summary>
        /// Closes the panel only when the local controlling team is the defender. The other
        /// arguments are ignored.
        /// </summary>
        private void HandleCommanderAttackInitiated(ICommanderState attacker, ICommanderState defender, MapFormat arg3, int[] arg4, int[] arg5)
        {
            if (_facade.Teams.LocalTeamInControlId == defender.TeamId)
            {
                Hide();
            }
        }

        public void Show()
        {
            // Only turn-based human mode counts here. In that mode the simultaneous-turn and
            // hostile toggles are made inactive further down.
            var isHumanVsHuman = _facade.Level.StartInfo.Mode == AdventureGameMode.PvE_Turnbased_Human;

            // Controls are filled from the copy before any change handler is attached, so loading
            // these values does not pass through the handlers.
            _simTurnToggle.ToggleValue = _settingsCopy.SimultaneousTurns;
            _humanHostileToggle.ToggleValue = _settingsCopy.HumansFightForHostiles;
            _quickbattleDropdown.DropdownValue = (int)_settingsCopy.ForceQuickbattles;
            _turnTimesToggle.ToggleValue = _settingsCopy.TurnTimesEnabled;

            // Each += here has a matching -= in Hide. Calling Show twice without Hide would run
            // every handler twice per change.
            _quickbattleDropdown.OnDropdownValueChanged += HandleQuickBattleDropdown;
            _simTurnToggle.OnToggleValueChanged += HandleSimTurnToggle;
            _humanHostileToggle.OnToggleValueChanged += HandleHumanHostileToggle;
            _turnTimesToggle.OnToggleValueChanged += HandleTurnTimesToggle;

            _advTurnTimeBase.OnInputFieldChanged += HandleAdvTurnTimeBase;
            _advTurnTimePerCommander.OnInputFieldChanged += HandleAdvTurnTimePerCommander;
            _advTurnTimePerTown.OnInputFieldChanged += HandleAdvTurnTimePerTown;
            _advTurnTimeMax.OnInputFieldChanged += HandleAdvTurnTimeMax;
            _advTurnTimeIfPreviouslyTimedOut.OnInputFieldChanged += HandleAdvTurnTimeIfPreviouslyTimedOut;
            _battleTurnTimeTimeStandard.OnInputFieldChanged += HandleBattleTurnTimeTimeStandard;
            _battleTurnTimeIfPreviouslyTimedOut.OnInputFieldChanged += HandleBattleTurnTimeIfPreviouslyTimedOut;

            // Timer fields are visible only when turn times are enabled. HandleTurnTimesToggle
            // keeps this in step afterwards.
            _timerSettingsContainer.SetActive(_turnTimesToggle.ToggleValue);

            _advTurnTimeBase.SetTotalSeconds(_settingsCopy.TurnTimeBase);
            _advTurnTimeBase.SetTotalSeconds(_settingsCopy.TurnTimeBase);
            _advTurnTimePerCommander.SetTotalSeconds(_settingsCopy.TurnTimePerCommander);
            _advTurnTimePerTown.SetTotalSeconds(_settingsCopy.TurnTimePerTown);
            _advTurnTimeMax.SetTotalSeconds(_settingsCopy.TurnTimeMax);
            _advTurnTimeIfPreviouslyTimedOut.SetTotalSeconds(_settingsCopy.TurnTimeIfPreviouslyTimedOut);
            _battleTurnTimeTimeStandard.SetTotalSeconds(_settingsCopy.TurnTimeBattleNoStrike);
            _battleTurnTimeIfPreviouslyTimedOut.SetTotalSeconds(_settingsCopy.TurnTimeBattleWithStrike);

            _simTurnToggle.Active = !isHumanVsHuman;
            _humanHostileToggle.Active = !isHumanVsHuman;

            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnCommanderAttackInitiated += HandleCommanderAttackInitiated;

            // Cancel always closes the panel. Confirm closes it too, but only if the input mode is
            // gamepad at the moment Show runs.
            _inputManager.AddInputCallback(InputLevel.Low, InputActions.UI.Cancel, Hide);
            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                _inputManager.AddInputCallback(InputLevel.Low, InputActions.UI.Confirm, Hide);
            }

            AnimateEntry();
            // Pushed last, after the panel is active. Hide removes it with TryPop.
            _selectionLayerStack.Push(_selectionLayer);
        }

        private void Hide()
        {
            _quickbattleDropdown.OnDropdownValueChanged -= HandleQuickBattleDropdown;
            _simTurnToggle.OnToggleValueChanged -= HandleSimTurnToggle;
            _humanHostileToggle.OnToggleValueChanged -= HandleHumanHostileToggle;
            _turnTimesToggle.OnToggleValueChanged -= HandleTurnTimesToggle;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnCommanderAttackInitiated -= HandleCommanderAttackInitiated;

            _advTurnTimeBase.OnInputFieldChanged -= HandleAdvTurnTimeBase;
            _advTurnTimePerCommander.OnInputFieldChanged -= HandleAdvTurnTimePerCommander;
            _advTurnTimePerTown.OnInputFieldChanged -= HandleAdvTurnTimePerTown;
            _advTurnTimeMax.OnInputFieldChanged -= HandleAdvTurnTimeMax;
            _advTurnTimeIfPreviouslyTimedOut.OnInputFieldChanged -= HandleAdvTurnTimeIfPreviouslyTimedOut;
            _battleTurnTimeTimeStandard.OnInputFieldChanged -= HandleBattleTurnTimeTimeStandard;
            _battleTurnTimeIfPreviouslyTimedOut.OnInputFieldChanged -= HandleBattleTurnTimeIfPreviouslyTimedOut;

            _selectionLayerStack.TryPop(_selectionLayer);
            _inputManager.Unregister(this);

            // Only hides the panel: the edited copy is kept and still waits for the next round.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Each timer handler turns the field's minutes and seconds into total seconds with the
        /// lobby helper and stores the result in the copy, with the minimum-limit option set to
        /// Disabled. This field maps to TurnTimeBattleWithStrike.
        /// </summary>
        private void HandleBattleTurnTimeIfPreviouslyTimedOut(IUITimeInputField field)
        {
            _settingsCopy.TurnTimeBattleWithStrike = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        /// <summary>
        /// The standard battle field maps to TurnTimeBattleNoStrike.
        /// </summary>
        private void HandleBattleTurnTimeTimeStandard(IUITimeInputField field)
        {
            _settingsCopy.TurnTimeBattleNoStrike = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        private void HandleAdvTurnTimeIfPreviouslyTimedOut(IUITimeInputField field)
        {
            _settingsCopy.TurnTimeIfPreviouslyTimedOut = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        private void HandleAdvTurnTimeMax(IUITimeInputField field)
        {
            _settingsCopy.TurnTimeMax = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        private void HandleAdvTurnTimePerTown(IUITimeInputField field)
        {
            _settingsCopy.TurnTimePerTown = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        private void HandleAdvTurnTimePerCommander(IUITimeInputField field)
        {
            _settingsCopy.TurnTimePerCommander = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        private void HandleAdvTurnTimeBase(IUITimeInputField field)
        {
            _settingsCopy.TurnTimeBase = LobbyMapSettingsMenu.TimeInputToTotalSeconds(field.MinutesValue, field.SecondsValue, LobbyMapSettingsMenu.ApplyTurnTimeMinLimit.Disabled);
        }

        /// <summary>
        /// The hostile toggle stays interactable only with ForceNone. Value 0 keeps its text white
        /// at full opacity; for example, picking index 2 switches it to the dark colour at 0.3
        /// alpha.
        /// </summary>
        private void HandleQuickBattleDropdown()
        {
            var selection = (ForceQuickBattleSetting)_quickbattleDropdown.DropdownValue;
            _settingsCopy.ForceQuickbattles = (ForceQuickBattleSetting)_quickbattleDropdown.DropdownValue;
            _humanHostileToggle.Interactable = (selection == ForceQuickBattleSetting.ForceNone);
            _humanHostileToggle.TextColor = (int)selection == 0 ? FontManifest.Load().GetColor(FontColor.White) : FontManifest.Load().GetColor(FontColor.White_Dark);
            _humanHostileToggleCanvasGroup.alpha = (int)selection == 0 ? 1.0f : 0.3f;
        }

        private void HandleHumanHostileToggle()
        {
            _settingsCopy.HumansFightForHostiles = _humanHostileToggle.ToggleValue;
        }

        private void HandleSimTurnToggle()
        {
            _settingsCopy.SimultaneousTurns = _simTurnToggle.ToggleValue;
        }

        /// <summary>
        /// Stores the flag and shows or hides the timer fields to match.
        /// </summary>
        private void HandleTurnTimesToggle()
        {
            _settingsCopy.TurnTimesEnabled = _turnTimesToggle.ToggleValue;
            _timerSettingsContainer.SetActive(_settingsCopy.TurnTimesEnabled);
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            Hide();
        }

        /// <summary>
        /// Runs every new round, whether the panel is open or not. It compares the copy with
        /// MapSettings.Equals and sends the whole copy only when something differs, so unchanged
        /// rounds issue no command.
        /// </summary>
        private void HandleNewRound(OnNewRoundPayload a)
        {
            if (!_settingsCopy.Equals(_facade.MapSettings))
            {
                _facade.Commands.SetMapSettings(_settingsCopy);
            }
        }

        /// <summary>
        /// DOKill(false) stops running tweens without completing them. Reopening mid-animation
        /// therefore restarts from the values set below.
        /// </summary>
        private void AnimateEntry()
        {
            _topCanvasGroup.DOKill(false);
            _tweeningTransform.DOKill(false);

            gameObject.SetActive(true);

            _topCanvasGroup.alpha = 0f;
            _topCanvasGroup.DOFade(1f, 0.2f);

            // Shifts the panel down by 15% of screen height, e.g. 162 on a 1080-pixel-high screen,
            // then tweens it back to anchored Y 0 over 0.2 s with OutCubic. The offset therefore
            // does not build up across openings.
            _tweeningTransform.localPosition += (Vector3.down * (Screen.height * 0.15f));

            _tweeningTransform.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);
        }
    }
}
