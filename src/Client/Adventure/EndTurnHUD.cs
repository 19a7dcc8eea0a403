/*
 * Drives the adventure-map end-turn button. It listens to turn, round, turn-queue and commander
 * events from the facade, plus HUD action signals and button clicks. Each request goes through
 * CanPerformEndTurn before the end-turn provider is asked to end the turn or set readiness. In any
 * turn style other than SOCStyleA, the button toggles a ready flag and shows a cancel-ready sprite
 * while ready; otherwise a press ends the turn. The cached flags _simTurns, _playerIsReady and
 * _isCurrentLocal are refreshed on initialization, new turns and round or queue updates, and they
 * feed the sprite, the tooltip and the interactable state. Dispose removes every subscription that
 * Initialize adds.
 */
using System;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class EndTurnHUD : IInitializable, IDisposable, ITickable, IControlChangeHandler
    {
        /// <summary>
        /// Inspector-assigned references; the three sprite and SpriteState pairs are the normal,
        /// variant and cancel-ready looks that UpdateButtonSprite chooses between.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UIButton         EndTurnButton;
            public Image            EndTurnButtonImage;

            [Header("Normal state")]
            public Sprite           NormalSprite;
            public SpriteState      NormalSpriteState;
            
            [Header("Variant state")]
            public Sprite           VariantSprite;
            public SpriteState      VariantSpriteState;
            
            [Header("Cancel state")]
            public Sprite           CancelReadySprite;
            public SpriteState      CancelReadySpriteState;

            [Header("Wait state")] 
            public GameObject       WaitState;

            /// <summary>
            /// Every button in this array opens the multiplayer settings menu, and
            /// UpdateMultiplayerSettings shows or hides them all together.
            /// </summary>
            [Header("Multiplayer settings")]
            public UIButton[]       MultiplayerOptionsButtons;
            public MultiplayerSettingsMenu MultiplayerSettingsMenu;
            
            /// <summary>
            /// This label receives the same title as the button tooltip, so gamepad users see the
            /// current end-turn state without hovering.
            /// </summary>
            [Header("Gamepad")]
            public UITextMesh GamepadEndTurnLabel;
        }

        private Settings                     _settings;
        private IClientAdventureFacade       _adventureFacade;
        private IInputManager                _inputManager;
        private IHumanAdventureController    _humanAdventureController;
        private ILocalizationHandler         _localizationHandler;
        private IAdventureNotification       _adventureNotification;
        private ISelectionHandler            _selectionHandler;

        /// <summary>
        /// _isCurrentLocal caches whether the current team is local and gates the button in Tick.
        /// _simTurns is true for any turn style other than SOCStyleA. _playerIsReady tracks the
        /// local ready flag, and it only matters when _simTurns is true.
        /// </summary>
        private bool _isCurrentLocal;
        private bool _simTurns;
        private bool _playerIsReady;

        /// <summary>
        /// These fields are filled by Zenject field injection after the constructor runs, so they
        /// are usable from Initialize onward but not inside the constructor.
        /// </summary>
        [Inject]
        private IGame                        _game;
        [Inject]
        private IClientAdventureFacade       _facade;
        [Inject]
        private IHUDActionSignals            _actionSignals;
        [Inject]
        private IEndTurnProvider             _endTurnProvider;
        [Inject]
        private IHumanAdventureController    _adventureController;
        [Inject]
        private ITutorialManager             _tutorialManager;

        /// <summary>
        /// While this is non-null, TryPerformEndTurn ignores new requests; a not-ready request
        /// clears it.
        /// </summary>
        private Async<bool>                  _confirmAsync;

        /// <summary>
        /// The constructor only stores references; all event wiring waits for Initialize.
        /// </summary>
        [Inject]
        public EndTurnHUD(Settings settings, 
                          IClientAdventureFacade adventureFacade, 
                          IInputManager inputManager, 
                          IHumanAdventureController humanAdventureController,
                          ILocalizationHandler localizationHandler, 
                          IAdventureNotification adventureNotification,
                          ISelectionHandler selectionHandler)
        {
            _settings               = settings;
            _adventureFacade        = adventureFacade;
            _inputManager           = inputManager;
            _humanAdventureController = humanAdventureController;
            _localizationHandler    = localizationHandler;
            _adventureNotification  = adventureNotification;
            _selectionHandler       = selectionHandler;
        }

        public void Initialize()
        {
            // Each subscription here has a matching removal in Dispose; adding one without the
            // other leaves a handler that still references this object.
            _adventureFacade.Commands.OnNewTurn                     += HandleNewTurn;
            _adventureFacade.Commands.OnCommanderMovementDecreased  += HandleMovementDecreased;
            _adventureFacade.Commands.OnCommanderStoredInBuilding   += HandleCommanderStoredInBuilding;
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding+= HandleCommanderEjected;
            _adventureFacade.Commands.OnCommanderAdded              += HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderRevived            += HandleCommanderRevived;
            _adventureFacade.Commands.OnCommanderInternalStateChanged += HandleCommanderStateChanged;
            // Round data and turn queue changes both go to the same refresh, through overloads
            // that discard their payloads.
            _adventureFacade.Commands.OnRoundDataUpdated            += HandleTurnStyleUpdatedAndRoundDataChanged;
            _adventureFacade.Commands.OnTurnQueueUpdated            += HandleTurnStyleUpdatedAndRoundDataChanged;
            _actionSignals.TryToggleEndTurn                         += TryPerformEndTurn;
            _actionSignals.TrySetEndTurnReady                       += TrySetEndTurnReady;
            
            _settings.EndTurnButton.OnClicked                       += HandleEndTurnClicked;
            _settings.EndTurnButton.OnHoverEnter                    += HandleMouseOver;

            foreach(var multiplayerOptionButton in _settings.MultiplayerOptionsButtons)
            {
                multiplayerOptionButton.OnClicked += HandleMultiplayerOptionsClicked;
            }
            
            // In simultaneous turns readiness starts false. Outside them it starts true, which has
            // no visual effect because every ready check also requires _simTurns.
            _simTurns = _adventureFacade.Teams.CurrentTurnStyle != TurnStyle.SOCStyleA;
            _playerIsReady  = !_simTurns;
            
            // This sets the initial interactable state and caches locality before the sprite is
            // chosen; the tooltip is built later, on hover, control changes or turn events.
            UpdateEndTurnButton();
            UpdateTeamLocalState();
            UpdateButtonSprite();
            
            // Registering routes control-scheme changes to OnControlsChanged, which refreshes
            // multiplayer button visibility and the tooltip.
            InputManagerStaticAccessUnsafe.RegisterControlChangeHandler(this, true);
        }


        /// <summary>
        /// Entry point for the HUD signal that sets readiness to an explicit value instead of
        /// toggling it.
        /// </summary>
        private void TrySetEndTurnReady(bool ready)
        {
            TryPerformEndTurn(ready);
        }

        /// <summary>
        /// Returns CantEndTurn unless the local team in control is the current team, is not remote
        /// or AI, and the adventure controller allows ending the turn. Otherwise the provider picks
        /// the type and supplies the message; on the early returns the message stays empty.
        /// </summary>
        private EndTurnType CanPerformEndTurn(out string message, bool isReady)
        {
            message = string.Empty;

            var localTeam = _facade.Teams.LocalTeamInControl;
            if (!_facade.Teams.IsCurrentLocal || _facade.Teams.GetIsRemoteOrAI(localTeam.Id))
            {
                return EndTurnType.CantEndTurn;
            }

            if (!_adventureController.CanEndTurn)
            {
                return EndTurnType.CantEndTurn;
            }

            return _endTurnProvider.CanEndTurn(out message, isReady);
        }

        /// <summary>
        /// Toggle form: reads the local team's ready flag from turn data and requests the opposite,
        /// so a ready team becomes not ready and an unready team becomes ready.
        /// </summary>
        private void TryPerformEndTurn()
        {
            var teamTurnData = _facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId);
            TryPerformEndTurn(!teamTurnData.IsReadyToEndTurn);
        }
        
        /// <summary>
        /// A CantEndTurn result stops here without touching the tutorial or the provider. Any
        /// notification text the provider returns is shown to the player.
        /// </summary>
        private void TryPerformEndTurn(bool isReady)
        {
            if (null != _confirmAsync)
            {
                if (!isReady)
                {
                    _confirmAsync = null;
                }
                
                return;
            }   
            
            var canEndTurn = CanPerformEndTurn(out var message, isReady);
            if (canEndTurn == EndTurnType.CantEndTurn)
            {
                return;
            }

            // The next-turn tutorial is marked as seen once the eligibility checks pass, before
            // the provider call.
            _tutorialManager.MarkAsShown(TutorialType.NextTurn);

            _endTurnProvider.TryEndTurn(out var notificationMessage, isReady);
            
            SendNotification(notificationMessage);
        }
        
        /// <summary>
        /// Empty text shows nothing. With a selected commander the notification appears on that
        /// commander; otherwise it goes to the cursor only if a map entity is selected, and with no
        /// selection it is dropped.
        /// </summary>
        private void SendNotification(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            
            var commander = _selectionHandler.SelectedCommander;
            if (null != commander)
            {
                _adventureNotification.ShowCommanderNotification(text, commander.Id);
            }
            else if (null != _selectionHandler.SelectedMapEntity)
            {
                _adventureNotification.ShowCursorNotification(text);
            }
        }

        /// <summary>
        /// Unregisters the control-change handler first, then removes the subscriptions added in
        /// Initialize.
        /// </summary>
        public void Dispose()
        {
            InputManagerStaticAccessUnsafe.TryUnregisterControlChangeHandler(this);

            _adventureFacade.Commands.OnNewTurn                    -= HandleNewTurn;
            _adventureFacade.Commands.OnCommanderMovementDecreased -= HandleMovementDecreased;
            _adventureFacade.Commands.OnCommanderStoredInBuilding  -= HandleCommanderStoredInBuilding;
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding -= HandleCommanderEjected;
            _adventureFacade.Commands.OnCommanderAdded             -= HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderRevived           -= HandleCommanderRevived;
            _adventureFacade.Commands.OnCommanderInternalStateChanged -= HandleCommanderStateChanged;
            _adventureFacade.Commands.OnRoundDataUpdated            -= HandleTurnStyleUpdatedAndRoundDataChanged;
            _adventureFacade.Commands.OnTurnQueueUpdated            -= HandleTurnStyleUpdatedAndRoundDataChanged;
            _actionSignals.TryToggleEndTurn                        -= TryPerformEndTurn;
            _actionSignals.TrySetEndTurnReady                      -= TrySetEndTurnReady;
            
            _settings.EndTurnButton.OnClicked                      -= HandleEndTurnClicked;
            _settings.EndTurnButton.OnHoverEnter                   -= HandleMouseOver;

            foreach(var multiplayerOptionButton in _settings.MultiplayerOptionsButtons)
            {
                multiplayerOptionButton.OnClicked -= HandleMultiplayerOptionsClicked;
            }
        }
        
        private void HandleMultiplayerOptionsClicked()
        {
            _settings.MultiplayerSettingsMenu.Show();
        }

        /// <summary>
        /// Both overloads discard their payloads so that turn queue and round data events share one
        /// refresh.
        /// </summary>
        private void HandleTurnStyleUpdatedAndRoundDataChanged(OnTurnQueueUpdatedPayload _)
        {
            HandleTurnStyleUpdatedAndRoundDataChanged();
        }

        private void HandleTurnStyleUpdatedAndRoundDataChanged(OnRoundDataUpdated _)
        {
            HandleTurnStyleUpdatedAndRoundDataChanged();
        }

        /// <summary>
        /// Unlike HandleNewTurn, which resets readiness to false, this reads the local team's
        /// actual ready flag from turn data before refreshing locality, sprite, tooltip and
        /// interactable state.
        /// </summary>
        private void HandleTurnStyleUpdatedAndRoundDataChanged()
        {
            _simTurns = _adventureFacade.Teams.CurrentTurnStyle != TurnStyle.SOCStyleA;
            _playerIsReady = _adventureFacade.Teams.GetTurnData(_adventureFacade.Teams.LocalTeamInControlId).IsReadyToEndTurn;
            
            UpdateTeamLocalState();
            UpdateButtonSprite();
            UpdateTooltip();
            UpdateEndTurnButton();
        }
        
        /// <summary>
        /// Checks eligibility as if ready were true. In simultaneous turns with the player ready,
        /// the cancel-ready look wins. Otherwise the normal look is used when the result is
        /// UnitsWithMovesAreActive, and the variant look for any other result, including
        /// CantEndTurn.
        /// </summary>
        private void UpdateButtonSprite()
        {
            var endTurnType = CanPerformEndTurn(out var message, true);
            var atLeastOneUnitHasMoves = endTurnType == EndTurnType.UnitsWithMovesAreActive;

            if (_simTurns && _playerIsReady)
            {
                _settings.EndTurnButton.SpriteState = _settings.CancelReadySpriteState;
                _settings.EndTurnButtonImage.sprite = _settings.CancelReadySprite;
            }
            else
            {
                _settings.EndTurnButton.SpriteState = atLeastOneUnitHasMoves ? _settings.NormalSpriteState : _settings.VariantSpriteState;
                _settings.EndTurnButtonImage.sprite = atLeastOneUnitHasMoves ? _settings.NormalSprite : _settings.VariantSprite;
            }
        }

        /// <summary>
        /// The buttons show only in multiplayer or multiplayer campaign modes with more than one
        /// human-controlled team while this game is hosting; e.g. a hosted multiplayer game with
        /// one human team and AI opponents hides them.
        /// </summary>
        private void UpdateMultiplayerSettings()
        {
            var mode = _facade.Level.StartInfo.Mode;
            var shouldShow = (mode == AdventureGameMode.Multiplayer || mode == AdventureGameMode.MultiplayerCampaign) &&
                             _facade.Teams.HumanControlledTeamsCount > 1 &&
                             _game.isHosting;
            
            foreach(var multiplayerOptionsButton in _settings.MultiplayerOptionsButtons)
            {
                multiplayerOptionsButton.gameObject.SetActive(shouldShow);
            }
        }

        /// <summary>
        /// Details are built once, so the button tooltip and the gamepad label always show the same
        /// title.
        /// </summary>
        private void UpdateTooltip()
        {
            var currentDetails = GetCurrentDetails();
            
            _settings.EndTurnButton.SetDetails(currentDetails);
            _settings.GamepadEndTurnLabel.Text = currentDetails.Title;
        }

        /// <summary>
        /// A non-interactable button shows the wait title with no text. A ready player in
        /// simultaneous turns sees the ready and waiting title with a cancel hint. Otherwise the
        /// title invites setting ready or ending the turn, and the text carries the provider's
        /// message. withHotkey appends the mapped end-turn button name.
        /// </summary>
        private PlainTextDetails GetCurrentDetails(bool withHotkey = true)
        {
            string title;
            string text;
            
            // Interactable reflects whichever of Tick or UpdateEndTurnButton wrote it last.
            if (!_settings.EndTurnButton.Interactable)
            {
                title = _localizationHandler.GetText("Adventure/EndTurn/Wait");
                text  = string.Empty;
            }
            else if (_simTurns && _playerIsReady)
            {
                title = $"{_localizationHandler.GetText("Adventure/EndTurn/Ready").ColorPositive()} – {_localizationHandler.GetText("Adventure/EndTurn/WaitingForAllPlayers")}";
                text  = _localizationHandler.GetText("Adventure/EndTurn/CancelReady").WarmStone();
            }
            else
            {
                if (_simTurns)
                {
                    title = _localizationHandler.GetText("Adventure/EndTurn/SetAsReady");
                    if(withHotkey)
                    {
                        title += _inputManager.GetMappedButtonName(InputActions.Common.EndTurn);
                    }
                    title = title.Color(FontManifest.Load().GetColor(FontColor.WarmStone));
                }
                else
                {
                    // The null fallback keeps the concatenation with the hotkey name from starting
                    // on a null title.
                    title = (_localizationHandler.GetText("Adventure/EndTurn/Tooltip") ?? "");
                    if(withHotkey)
                    {
                        title +=  " ";
                        title +=  _inputManager.GetMappedButtonName(InputActions.Common.EndTurn);
                    }
                    title = title.Color(FontManifest.Load().GetColor(FontColor.WarmStone));
                }

                // When units with moves are active, the message is suppressed and the text is
                // empty. Any other result shows the message, which is empty when CanPerformEndTurn
                // returned early with CantEndTurn.
                var endTurnType = CanPerformEndTurn(out var message, true);
                text  = endTurnType == EndTurnType.UnitsWithMovesAreActive ? string.Empty : message;
            }
            
            return new PlainTextDetails
            {
                Title = title,
                Text  = text
            };
        }

        /// <summary>
        /// A new turn always clears readiness before refreshing, whatever the team's turn data
        /// holds.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload _)
        {
            _simTurns = _adventureFacade.Teams.CurrentTurnStyle != TurnStyle.SOCStyleA;
            _playerIsReady = false;
            UpdateTeamLocalState();
            UpdateButtonSprite();
            UpdateEndTurnButton();
            UpdateTooltip();
        }

        private void UpdateTeamLocalState()
        {
            _isCurrentLocal = _adventureFacade.Teams.IsCurrentLocal;
        }

        /// <summary>
        /// Asks the commands facade whether the local team in control may set ready; Tick
        /// overwrites this value on the next frame.
        /// </summary>
        private void UpdateEndTurnButton()
        {
            _settings.EndTurnButton.Interactable = _adventureFacade.Commands.CanSetReadyToEndTurn(_adventureFacade.Teams.LocalTeamInControlId, true);
        }

        /// <summary>
        /// In simultaneous turns a click flips the local ready flag and sends the new value;
        /// otherwise it always requests ending the turn. The sprite and tooltip are refreshed
        /// immediately from the updated flag.
        /// </summary>
        private void HandleEndTurnClicked()
        {
            if (_simTurns)
            {
                _playerIsReady = !_playerIsReady;
                TryPerformEndTurn(_playerIsReady);
            }
            else
            {
                TryPerformEndTurn(true);
            }

            UpdateButtonSprite();
            UpdateTooltip();
        }

        /// <summary>
        /// Runs every frame, combining the controller's CanInteract with _isCurrentLocal as cached
        /// by the last UpdateTeamLocalState call.
        /// </summary>
        public void Tick()
        {
            _settings.EndTurnButton.Interactable = _isCurrentLocal && _humanAdventureController.CanInteract;
        }

        /// <summary>
        /// Commander state changes can change whether units with moves remain, so this handler and
        /// the revive, add, eject, store and movement handlers below refresh only the sprite.
        /// </summary>
        private void HandleCommanderStateChanged(ICommanderState obj)
        {
            UpdateButtonSprite();
        }

        private void HandleMouseOver(IUIButton obj)
        {
            UpdateTooltip();
        }

        private void HandleCommanderRevived(int obj)
        {
            UpdateButtonSprite();
        }

        private void HandleCommanderAdded(ICommanderState obj)
        {
            UpdateButtonSprite();
        }

        private void HandleCommanderEjected(int arg1, int arg2)
        {
            UpdateButtonSprite();
        }

        private void HandleCommanderStoredInBuilding(int arg1, int arg2)
        {
            UpdateButtonSprite();
        }

        private void HandleMovementDecreased(ICommanderState commanderState)
        {
            UpdateButtonSprite();
        }

        /// <summary>
        /// A control-scheme change changes the mapped hotkey name shown in the tooltip, so the
        /// tooltip and the multiplayer button visibility are both rebuilt.
        /// </summary>
        public void OnControlsChanged(IInputManager inputManager)
        {
            UpdateMultiplayerSettings();
            UpdateTooltip();
        }
    }
}
