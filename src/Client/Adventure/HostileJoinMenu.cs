/*
 * Runs a two-stage popup that opens when an enemy commander's army offers to join an attacking
 * commander. ShowMenu resets the UI to the choice stage and fills labels and cost by join type. It
 * also registers input, subscribes to facade events and returns an Async<bool> for the caller to
 * wait on. Accepting sends AcceptOfferToJoin and switches to the join stage, where troops move
 * from the joining commander to the attacker. Necromancy and Reward skip the choice and accept at
 * once. No completes the async with false, Done with true, and both go through HideMenu, which
 * undoes the per-show subscriptions.
 */
using System;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;
using ActionReference = SongsOfConquest.Client.InputManagement.ActionReference;

namespace SongsOfConquest.Client.Adventure
{
    public class HostileJoinMenu : IHostileJoinMenu, IInitializable, IDisposable
    {
        /// <summary>
        /// Scene references for every widget this menu drives; all visual changes go through it.
        /// </summary>
        private Settings _settings;
        private IClientAdventureFacade _adventureFacade;
        private ISoundManager _soundManager;
        private ILocalizationHandler _localizationHandler;
        private IInputManager _inputManager;
        private UI.GamepadTroopManagementMenu _gamepadTroopManagement;

        /// <summary>
        /// Set on each ShowMenu call: the attacker receives troops, and the joining commander is
        /// the source of every mass move.
        /// </summary>
        private ICommanderState _attackingCommander;
        private ICommanderState _joiningCommander;
        
        /// <summary>
        /// Decides which callbacks ReregisterInput adds; ShowMenu sets Choice and
        /// HandleYesButtonClicked sets Join.
        /// </summary>
        private Stage _stage;
        /// <summary>
        /// HandleYesButtonClicked returns early while this is false, so an unaffordable Honorable
        /// join can't be accepted by the Confirm input either.
        /// </summary>
        private bool _canAfford;
        /// <summary>
        /// Coin cost shown on the yes button; only the Honorable branch sets a nonzero value.
        /// </summary>
        private int _cost;

        /// <summary>
        /// Kept so ForceClose and the join-stage text can branch on the join type after ShowMenu
        /// returns.
        /// </summary>
        private HostileJoinType _type;

        private IMenuSystem _menuSystem;
        private IClientSettings _clientSettings;
        public UI.ShowGamepadTroopManagementCallback OnShowGamepadTroopManagement { get; set; }

        [Inject]
        public HostileJoinMenu(
            Settings settings,
            IClientAdventureFacade adventureFacade,
            ISoundManager soundManager,
            IInputManager inputManager,
            UI.GamepadTroopManagementMenu gamepadTroopManagement,
            IMenuSystem menuSystem,
            IClientSettings clientSettings,
            ILocalizationHandler localizationHandler)
        {
            _settings = settings;
            _adventureFacade = adventureFacade;
            _soundManager = soundManager;
            _inputManager = inputManager;
            _gamepadTroopManagement = gamepadTroopManagement;
            _menuSystem = menuSystem;
            _clientSettings = clientSettings;
            _localizationHandler = localizationHandler;
        }

        /// <summary>
        /// Replaced on every ShowMenu call and completed by the No or Done handlers; ForceClose
        /// reads IsCompleted to avoid closing twice.
        /// </summary>
        private Async<bool> _async;

        public Async<bool> ShowMenu(
            ICommanderState attackingCommander,
            ICommanderState joiningCommander,
            HostileJoinType type)
        {
            _type = type;

            _soundManager.PostEvent("Adventure_JoinPopupOpen");

            _settings.WielderInteractHeader.Setup(attackingCommander);
            _attackingCommander = attackingCommander;
            _joiningCommander = joiningCommander;

            // Re-enabled here because HandleTroopsupdated may have disabled them during an earlier
            // showing.
            _settings.MassMoveButton.Interactable = true;
            _settings.MassMoveButton2.Interactable = true;

            // Setup
            _settings.Background.AnimateEntry(true, true);
            // Starts in the choice stage with the mass-move controls invisible and not
            // interactable until the offer is accepted.
            _settings.ChoiceStageContainer.SetActive(true);
            _settings.JoinStageContainer.SetActive(false);
            _stage = Stage.Choice;
            _settings.MassMoveCanvas.alpha = 0f;
            _settings.MassMoveCanvas.interactable = false;

            // Troops
            _settings.TroopHUDOverlay.SetActive(true);
            // Undoes the fade to 0 and scale to 3 that HandleYesButtonClicked applied when a
            // previous offer was accepted.
            _settings.LockContainerCanvasGroup.transform.localScale = Vector3.one;
            _settings.LockContainerCanvasGroup.alpha = 1f;

            // Buttons
            _settings.DoneButton.Text = _localizationHandler.GetText("Common/Discard");
            _settings.NoButton.Text = _localizationHandler.GetText("Adventure/FightOrFlight/Join/NoButton");
            // _stage was just set to Choice, so this registers the accept and decline callbacks.
            ReregisterInput();

            // Labels & Type
            switch (type)
            {
                case HostileJoinType.Honorable:
                    _settings.TitleText.Text = _localizationHandler.GetText("Adventure/FightOrFlight/Join/Title");

                    _settings.TroopHUD.SetOwner(_joiningCommander.Id);

                    _settings.InformationText.Text = _localizationHandler.GetText("Adventure/FightOrFlight/Join/JoinForGoldText");

                    // Cost is 80% of the joining army's value, truncated by the cast: a value of
                    // 123 gives 98.4, so 98 coins.
                    _cost = (int) (0.8f * _adventureFacade.Commanders.GetArmyValue(_joiningCommander.Id));
                    _canAfford = _adventureFacade.Teams.LocalTeamInControl.Resources.CanAffordResource(ResourceType.Coin, _cost);

                    _settings.YesButton.Interactable = _canAfford;
                    _settings.YesButtonText.Active = false;
                    _settings.YesButtonGoldAmount.Active = true;
                    _settings.YesButtonGoldAmount.Text = _cost.ToString();
                    // The amount turns red when the local team in control can't pay it.
                    _settings.YesButtonGoldAmount.FontColor = _canAfford ? FontColor.Neutral : FontColor.Negative;
                    _settings.YesButtonGoldIcon.Active = true;
                    break;

                case HostileJoinType.Dishonorable:
                    _settings.TitleText.Text = _localizationHandler.GetText("Adventure/FightOrFlight/Join/Title");

                    _settings.TroopHUD.SetOwner(_joiningCommander.Id);
                    _settings.YesButton.Interactable = true;
                    _settings.YesButtonText.Text = _localizationHandler.GetText("Adventure/FightOrFlight/Join/YesButton");
                    _settings.YesButtonText.Active = true;
                    _settings.YesButtonGoldAmount.Active = false;
                    _settings.YesButtonGoldIcon.Active = false;
                    _settings.InformationText.Text = _localizationHandler.GetText("Adventure/FightOrFlight/Join/JoinForFreeText");

                    _canAfford = true;
                    _cost = 0;
                    break;

                case HostileJoinType.Necromancy:
                case HostileJoinType.Reward:
                    _settings.TitleText.Text = _localizationHandler.GetText(type == HostileJoinType.Reward ? "Adventure/FightOrFlight/Reward/Title" : "Adventure/FightOrFlight/Necromancy/Title");

                    _settings.TroopHUD.SetOwner(_joiningCommander.Id);

                    _canAfford = true;
                    _cost = 0;
                    // Accepts immediately, so the menu is already in the join stage before the
                    // async below is created.
                    HandleYesButtonClicked();
                    break;

                default:
                    // Any new join type must get a branch here, or ShowMenu throws before
                    // subscribing or creating the async.
                    throw new NotImplementedException($"Missing implementation of {type}");
            }

            // HideMenu removes both subscriptions, so a second ShowMenu without closing in between
            // would subscribe twice.
            _adventureFacade.Commands.OnCommanderStatisticsChanged += HandleCommanderStatisticsChanged;
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsupdated;

            _async = new Async<bool>();
            return _async;
        }

        /// <summary>
        /// Re-reads the joining commander's troops after any troop update. With none left, both
        /// mass-move buttons disable and Done reads Close, since nothing remains to discard.
        /// </summary>
        private void HandleTroopsupdated(OnTroopsUpdatedPayload a)
        {
            var troopstates = _adventureFacade.Troops.GetForCommander(_joiningCommander.Id);
            _settings.MassMoveButton.Interactable = troopstates.Any();
            _settings.MassMoveButton2.Interactable = troopstates.Any();
            _settings.DoneButton.Text = troopstates.Any() ? _localizationHandler.GetText("Common/Discard") : _localizationHandler.GetText("Common/Close");
        }

        /// <summary>
        /// Refreshes the header only when the changed commander is the attacker, comparing the
        /// state object returned by Get with the stored one by reference.
        /// </summary>
        private void HandleCommanderStatisticsChanged(int updatedCommanderId)
        {
            var updatedCommander = _adventureFacade.Commanders.Get(updatedCommanderId);
            if (updatedCommander == _attackingCommander)
            {
                _settings.WielderInteractHeader.Setup(updatedCommander);
            }
        }

        /// <summary>
        /// Does nothing if the menu was never shown or is already closed.
        /// </summary>
        public void ForceClose()
        {
            if (_async == null || _async.IsCompleted)
            {
                return;
            }

            if (_type == HostileJoinType.Necromancy || _type == HostileJoinType.Reward)
            {
                // For Necromancy and Reward, all troops move to the attacker first so the gained
                // troops aren't discarded by the close.
                HandleMassMoveButtonClicked();
            }
            HandleDoneButtonClicked();
        }

        /// <summary>
        /// Button hooks stay for the object's lifetime, unlike input callbacks, which are
        /// registered per stage.
        /// </summary>
        public void Initialize()
        {
            _settings.YesButton.OnClicked += HandleYesButtonClicked;
            _settings.NoButton.OnClicked += HandleNoButtonClicked;
            _settings.DoneButton.OnClicked += HandleDoneButtonClicked;
            _settings.MassMoveButton.OnClicked += HandleMassMoveButtonClicked;
            _settings.MassMoveButton2.OnClicked += HandleMassMoveButtonClicked;
        }

        public void Dispose()
        {
            _settings.YesButton.OnClicked -= HandleYesButtonClicked;
            _settings.NoButton.OnClicked -= HandleNoButtonClicked;
            _settings.DoneButton.OnClicked -= HandleDoneButtonClicked;
            _settings.MassMoveButton.OnClicked -= HandleMassMoveButtonClicked;
            _settings.MassMoveButton2.OnClicked -= HandleMassMoveButtonClicked;
        }

        /// <summary>
        /// Reverses the per-show subscriptions and input registration; completing the async is left
        /// to the caller.
        /// </summary>
        private void HideMenu()
        {
            _adventureFacade.Commands.OnCommanderStatisticsChanged -= HandleCommanderStatisticsChanged;
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsupdated;
            _inputManager.Unregister(this);

            _settings.Background.Close(false, true);
        }

        private void HandleYesButtonClicked()
        {
            if (!_canAfford)
            {
                return;
            }
            
            // The join command is sent before any animation, so the game state changes even if the
            // UI steps below are interrupted.
            _adventureFacade.Commands.AcceptOfferToJoin(_attackingCommander.Id, _joiningCommander.Id);

            // Hide _settings.LockContainerCanvasGroup
            _settings.LockContainerCanvasGroup.DOFade(0f, 0.15f);
            // The overlay is deactivated only when the 0.15 s scale tween completes, so it fades
            // while it grows.
            _settings.LockContainerCanvasGroup.transform.DOScale(3, .15f).OnComplete(() => _settings.TroopHUDOverlay.SetActive(false));
            
            _settings.ChoiceStageContainer.SetActive(false);
            _settings.JoinStageContainer.SetActive(true);
            _stage = Stage.Join;
            _settings.MassMoveButton.SetDetails(new Common.Details.PlainTextDetails {Text =  _localizationHandler.GetText("Common/MoveTroops/MoveMax")});
            _settings.MassMoveButton2.SetDetails(new Common.Details.PlainTextDetails {Text =  _localizationHandler.GetText("Common/MoveTroops/MoveMax")});
            _settings.MassMoveCanvas.interactable = true;
            _settings.MassMoveCanvas.alpha = 1f;
            
            
            // Unregistering first drops the choice-stage callbacks (Confirm to Yes, ExitMenu to
            // No) before the join-stage ones are added.
            _inputManager.Unregister(this); 
            ReregisterInput();
            
            switch (_type)
            {
                case HostileJoinType.Necromancy:
                    _settings.JoinText.WriteText(_localizationHandler.GetText("Adventure/FightOrFlight/Necromancy/Text"), 100f);
                    break;
                
                case HostileJoinType.Reward:
                    _settings.JoinText.WriteText(_localizationHandler.GetText("Adventure/FightOrFlight/Reward/Text"), 100f);
                    break;
                
                default:
                    _settings.JoinText.WriteText( _localizationHandler.GetText("Adventure/FightOrFlight/Join/JoinInformationText"), 100f);
                    // The lock-removal sound plays only for Honorable and Dishonorable joins,
                    // which had a visible choice stage.
                    _soundManager.PostEvent("Adventure_JoinPopupRemoveLock");
                    break;
            }
        }

        /// <summary>
        /// Adds the callbacks for the current stage; callers unregister first to avoid stacking
        /// them. Gamepad-only bindings depend on the input mode at registration time, so a later
        /// mode switch doesn't add them.
        /// </summary>
        private void ReregisterInput()
        {
            switch (_stage)
            {
                case Stage.Choice:
                    _inputManager.AddInputCallback(InputLevel.Mod, InputActions.UI.ExitMenu, HandleNoButtonClicked);
                    _inputManager.AddInputCallback(InputLevel.Mod, InputActions.UI.Confirm, HandleYesButtonClicked);
                    
                    if (_inputManager.CurrentInputMode == InputMode.Gamepad)
                    {
                        _inputManager.AddInputCallback(InputLevel.Mod, InputActions.UI.Cancel, HandleNoButtonClicked);
                        _settings.YesButton.SetInputIcon(InputActions.UI.Confirm);
                        _settings.NoButton.SetInputIcon(InputActions.UI.Cancel);
                    }

                    break;

                case Stage.Join:
                    _inputManager.AddInputCallback(InputLevel.Mod, InputActions.UI.ExitMenu, HandleDoneButtonClicked);
                    
                    if (_inputManager.CurrentInputMode == InputMode.Gamepad)
                    {
                        _inputManager.AddInputCallback(InputLevel.Mod, InputActions.Gamepad.UIExtraButton1, HandleShowGamepadTroops);
                        // On gamepad, Cancel goes through HandleConfirm, which asks before
                        // discarding leftover troops, while ExitMenu closes at once.
                        _inputManager.AddInputCallback(InputLevel.Mod, InputActions.UI.Cancel, HandleConfirm);
                        _settings.DoneButton.SetInputIcon(InputActions.UI.Cancel);
                        
                        _inputManager.AddInputCallback(InputLevel.Mod, InputActions.Gamepad.UIExtraButton2, HandleMassMoveButtonClicked);
                        _settings.MassMoveButton.SetInputIcon(InputActions.Gamepad.UIExtraButton2);
                    }
                    
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Closes as declined: the caller's async receives false.
        /// </summary>
        private void HandleNoButtonClicked()
        {
            HideMenu();
            _async.Complete(false);
        }

        /// <summary>
        /// Closes as finished: the caller's async receives true, whether or not troops were left
        /// behind.
        /// </summary>
        private void HandleDoneButtonClicked()
        {
            HideMenu();
            _async.Complete(true);
        }
        
        /// <summary>
        /// Hides this menu and its input while the gamepad troop manager runs with the attacker as
        /// source and the joining commander as target. Both are restored when it finishes.
        /// </summary>
        private void HandleShowGamepadTroops()
        {
            var sourceTroopParent = new TroopParentData(TroopParentType.Commander, _attackingCommander.Id);

            var targetTroopParent = new TroopParentData(TroopParentType.Commander, _joiningCommander.Id);
            
            // Hide stuff
            _settings.CanvasGroup.alpha = 0f;
            _inputManager.Unregister(this);

            _gamepadTroopManagement.Show(sourceTroopParent, targetTroopParent, null).Wait(() =>
            {
                // Show stuff
                _settings.CanvasGroup.alpha = 1f;
                // Reregisters using the current stage, which is Join, since this handler is only
                // bound in that stage.
                ReregisterInput();
            });
        }

        /// <summary>
        /// Asks for confirmation only while troops remain with the joining commander; otherwise
        /// closes straight away.
        /// </summary>
        private void HandleConfirm()
        {
            if (HasNonJoinedTroops())
            {
                ShowCloseConfirmation(_settings.DoneButton.Position, close =>
                {
                    if (close)
                    {
                        HandleDoneButtonClicked();
                    }
                });
            }
            else
            {
                HandleDoneButtonClicked();
            }
        }

        /// <summary>
        /// Returns true on the first troop found, without counting the rest.
        /// </summary>
        private bool HasNonJoinedTroops()
        {
            foreach (var _ in _adventureFacade.Troops.GetForCommander(_joiningCommander.Id))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Shows a confirm popup at the given position on the Popup input level, above this menu's
        /// Mod level; onDone receives the player's answer.
        /// </summary>
        private Async<bool> ShowCloseConfirmation(Vector3 position, Action<bool> onDone)
        {
            var async = _menuSystem.ShowConfirmPopup("Common/AreYouSure", "Adventure/FightOrFlight/CloseWarningDescription.Gamepad", position, true, level: InputLevel.Popup);

            if (onDone != null)
            {
                async.Wait(onDone);
            }

            return async;
        }

        /// <summary>
        /// Moves all troops from the joining commander to the attacker; the resulting troop update
        /// refreshes the buttons through HandleTroopsupdated.
        /// </summary>
        private void HandleMassMoveButtonClicked()
        {
            _soundManager.PostEvent("Adventure_HUDMoveTroopToSlot");
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.Commander, _joiningCommander.Id, TroopParentType.Commander, _attackingCommander.Id);
        }

        /// <summary>
        /// Choice offers accept or decline; Join follows acceptance and allows moving troops.
        /// </summary>
        private enum Stage
        {
            Choice,
            Join,
        }

        /// <summary>
        /// Serializable so the scene references can be assigned in the Unity inspector.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public AdventureMenuBackground Background;
            public CanvasGroup CanvasGroup;
            public WielderInteractHeader WielderInteractHeader;
            public GameObject ChoiceStageContainer;
            public GameObject JoinStageContainer;

            [Header("Troops")]
            public UI.TroopHUD TroopHUD;
            public GameObject TroopHUDOverlay;
            /// <summary>
            /// Lock overlay over the troop display, faded and scaled away on acceptance.
            /// </summary>
            public CanvasGroup LockContainerCanvasGroup;

            [Header("Title")]
            public UITextMesh TitleText;
            public UITextMesh InformationText;
            public UITextMesh JoinText;

            [Header("Buttons")]
            public UIButton YesButton;
            public UIButton NoButton;
            public UIButton DoneButton;
            public UIButton MassMoveButton;
            public UIButton MassMoveButton2;
            /// <summary>
            /// Kept at alpha 0 and not interactable during the choice stage.
            /// </summary>
            public CanvasGroup MassMoveCanvas;

            [Header("Cost")]
            public UIImage YesButtonGoldIcon;
            public UITextMesh YesButtonGoldAmount;
            public UITextMesh YesButtonText;
        }
    }
}
