/*
 * Drives one entry in the HUD list of commanders. It shows the commander's portrait, level,
 * movement bar, a stored-in-building marker, a level-up button and a move-to-destination button,
 * or a revive counter once the commander is dead. SetCommander binds the entry to a commander
 * state and sets every widget from it. The injected Initialize subscribes to facade command events
 * and button events so the entry stays current, and OnDestroy removes the same handlers. Mouse and
 * gamepad interaction is passed to listeners through OnUIEvent, and hover or gamepad focus raises
 * the OnHoverWielder signal with the commander id.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.GameConfig;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Components;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class WielderListHUDEntry : MonoBehaviour
    {
        /// <summary>
        /// Main portrait button. Its click and hover events feed OnUIEvent and the tooltip, and it
        /// is interactable only while the commander is alive.
        /// </summary>
        [SerializeField] private UIButton    _button;
        /// <summary>
        /// Highlight image. CalculateMovement tints it green when the commander can move and
        /// translucent grey when it cannot, and SetDeadStatus disables it.
        /// </summary>
        [SerializeField] private Image       _selected;
        [SerializeField] private Image       _portrait;
        [SerializeField] private UITextMesh  _level;
        [SerializeField] private Image       _storedInBuildingImage;
        [SerializeField] private Transform   _levelTransform;
        [SerializeField] private Transform   _borderTransform;
        [SerializeField] private UIButton    _levelUpButton;
        /// <summary>
        /// Applied to the portrait when the commander is dead or when CalculateMovement finds fewer
        /// than two reachable points.
        /// </summary>
        [SerializeField] private Material    _greyscaleMaterial;
        /// <summary>
        /// Filled image whose fillAmount is the clamped fraction of revival rounds still remaining.
        /// </summary>
        [SerializeField] private Image       _reviveCounter;
        [SerializeField] private UIButton    _reviveCounterButton;
        [SerializeField] private UIButton    _destinationButton;
        [SerializeField] private MovementBar _movementBar;
        [SerializeField] private CanvasGroup _canvasGroup;
        /// <summary>
        /// Following is switched off and the follower snapped while a commander is rebound, then
        /// switched back on at the end of that frame.
        /// </summary>
        [SerializeField] private SmoothFollowParent _smoothFollower;
        [SerializeField] private StaticTooltipLocation _staticTooltip;
        
        [Inject] private IClientAdventureFacade        _adventureFacade;
        [Inject] private IWielderLookup                _wielderLookup;
        [Inject] private ISelectionHandler             _selectionHandler;
        [Inject] private IGameConfig                   _config;
        [Inject] private IHUDActionSignals             _actionSignals;
        [Inject] private IInputManager                 _inputManager;
        
        /// <summary>
        /// Created at runtime in Initialize on the main button's GameObject, and forwards gamepad
        /// select, deselect, submit and cancel.
        /// </summary>
        private UISelectionProxy _gamepadSelectionProxy;
        
        public StaticTooltipLocation StaticTooltip => _staticTooltip;
        public ICommanderState Commander { get; private set; }
        public Image CommanderPortrait => _portrait;
        
        /// <summary>
        /// Passes the sending entry with the event kind, so a listener subscribed to many entries
        /// can tell which one raised it.
        /// </summary>
        public delegate void EventHandler( WielderListHUDEntry entry, WielderListHUDEntryEvent @event, BaseEventData eventData );
        public event EventHandler OnUIEvent;

        /// <summary>
        /// Navigation target while the commander is alive. GetDeadSelectable returns the revive
        /// counter button, which SetCommander shows only for a dead commander.
        /// </summary>
        public Selectable GetAliveSelectable()
        {
            return _button.GetSelectable();
        }
    
        public Selectable GetDeadSelectable()
        {
            return _reviveCounterButton.GetSelectable();
        }
        
        /// <summary>
        /// Zenject calls this after field injection, so the facade and signals are usable here.
        /// OnDestroy must detach every handler attached here, or the facade keeps invoking a
        /// destroyed entry.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnCommanderStoredInBuilding += HandleStoredCommander;
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding += HandleCommanderEjected;
            _adventureFacade.Commands.OnCommanderGainedXP += HandleCommanderGainedXP;
            _adventureFacade.Commands.OnCommanderMoved += HandleCommanderMoved;
            _adventureFacade.Commands.OnCommanderSkillAdded += HandleSkillAdded;
            _adventureFacade.Commands.OnCommanderInternalStateChanged += HandleStateChanged;
            
            _button.OnClickedWithEvent += HandleClicked;
            _button.OnHoverEnter += HandleHoverEnter;
            _button.OnHoverExit += HandleHoverExit;

            _levelUpButton.OnClicked += HandleLevelUpClicked;
            _destinationButton.OnClicked += HandleDestinationClicked;
            
            // Each injection adds a new proxy component, which OnDestroy later unsubscribes from.
            _gamepadSelectionProxy = _button.gameObject.AddComponent< UISelectionProxy >();
            _gamepadSelectionProxy.OnSelect  += OnButtonSelected;
            _gamepadSelectionProxy.OnDeselect += OnButtonDeselected;
            _gamepadSelectionProxy.OnSubmit += OnButtonSubmit;
            _gamepadSelectionProxy.OnCancel += OnButtonCancel;
        }

        private void OnDestroy()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnCommanderStoredInBuilding -= HandleStoredCommander;
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding -= HandleCommanderEjected;
            _adventureFacade.Commands.OnCommanderGainedXP -= HandleCommanderGainedXP;
            _adventureFacade.Commands.OnCommanderMoved -= HandleCommanderMoved;
            _adventureFacade.Commands.OnCommanderSkillAdded -= HandleSkillAdded;
            _adventureFacade.Commands.OnCommanderInternalStateChanged -= HandleStateChanged;
            
            _button.OnClickedWithEvent -= HandleClicked;
            _button.OnHoverEnter -= HandleHoverEnter;
            _button.OnHoverExit -= HandleHoverExit;

            _levelUpButton.OnClicked -= HandleLevelUpClicked;
            _destinationButton.OnClicked -= HandleDestinationClicked;
            
            _gamepadSelectionProxy.OnSelect  -= OnButtonSelected;
            _gamepadSelectionProxy.OnDeselect -= OnButtonDeselected;
            _gamepadSelectionProxy.OnSubmit -= OnButtonSubmit;
            _gamepadSelectionProxy.OnCancel -= OnButtonCancel;
        }

        private void HandleHoverExit( IUIButton obj )
        {
            // Clears the hover highlight raised by HandleHoverEnter or by gamepad selection.
            _actionSignals.OnHoverWielder?.SafeInvoke( Commander.Id, false );
        }

        private void HandleStateChanged( ICommanderState state )
        {
            // Raised for every commander, so the id check limits it to this entry. Only the
            // alive-to-dead case is acted on here.
            if ( state.Id == Commander.Id && !Commander.IsAlive )
            {
                SetDeadStatus();
            }
        }

        private void HandleDestinationClicked()
        {
            // Selecting first makes the move-to-destination signal act on this entry's commander.
            _selectionHandler.Select( Commander, SelectionSource.HUD );
            _actionSignals.OnMoveToDestination.SafeInvoke();
        }

        private void HandleSkillAdded( ICommanderState commanderState, SkillReference arg2 )
        {
            if ( Commander != null && commanderState == Commander )
            {
                // The button is visible only while CanChoseSkillSkill reports success. It is
                // rechecked here because adding a skill can change that result.
                _levelUpButton.gameObject.SetActive( _adventureFacade.Commands.CanChoseSkillSkill( Commander.Id ).success );
            }
        }
        
        private void HandleLevelUpClicked()
        {
            _adventureFacade.Commands.InitiateSkillSelectionForCommander( Commander.Id );
        }

        private void HandleClicked( BaseEventData eventData )
        {
            OnUIEvent?.Invoke( this, WielderListHUDEntryEvent.Clicked, eventData );
        }
        
        private void HandleHoverEnter( IUIButton obj )
        {
            RefreshTooltip();
            _actionSignals.OnHoverWielder?.SafeInvoke( Commander.Id, true );
        }
        
        /// <summary>
        /// Rebinds the entry, which may be reused for a different commander. With animate, the
        /// portrait scales from zero to full size over 0.2 s after a 0.15 s delay.
        /// </summary>
        public void SetCommander( ICommanderState commander, bool animate = false )
        {
            Commander = commander;

            var definition = _wielderLookup.Get( commander.Reference );
            
            // Snapping with following off makes the entry jump to its new place instead of sliding
            // there. The coroutine restores following once layout has settled at frame end.
            _smoothFollower.DoFollow = false;
            _smoothFollower.Snap();
            StartCoroutine( WaitForEndOfFrame() );

            if ( animate )
            {
                _smoothFollower.transform.localScale = Vector3.zero;
                SetPortrait(definition);
                _smoothFollower.transform
                               .DOScale( 1, 0.2f )
                               .SetDelay( 0.15f );
            }
            else
            {
                SetPortrait(definition);
            }
            
            _button.Interactable = commander.IsAlive;
            
            _levelUpButton.gameObject.SetActive( _adventureFacade.Commands.CanChoseSkillSkill( Commander.Id ).success );
            
            // Level, stored marker and border belong to living commanders. The revive counter
            // button replaces them for dead ones.
            _levelTransform.        gameObject.SetActive( commander.IsAlive );
            _storedInBuildingImage. gameObject.SetActive( commander.IsAlive );
            _borderTransform.       gameObject.SetActive( commander.IsAlive );
            _reviveCounterButton.   gameObject.SetActive( !commander.IsAlive );
            
            _button.gameObject.name = $"WielderButton_{commander.Reference.Name}";
            
            // Initial material only. For a living commander, SetAlive then calls
            // CalculateMovement, which can switch it to greyscale when no move is possible.
            _portrait.material = commander.IsAlive ? null : _greyscaleMaterial;
            
            _storedInBuildingImage.gameObject.SetActive( commander.IsStoredInBuilding() );
            _canvasGroup.alpha = 1;
            _level.Text        = Commander.Level.ToString();
            _movementBar.gameObject.SetActive( commander.IsAlive );

            if ( commander.IsAlive )
            {
                UpdateMovementBar();
                SetAlive();
            }
            else
            {
                SetDeadStatus();
            }
            
            // Local coroutine started above. It snaps once more after the frame's layout and then
            // resumes smooth following.
            IEnumerator WaitForEndOfFrame()
            {
                yield return new WaitForEndOfFrame();
                _smoothFollower.Snap();
                _smoothFollower.DoFollow = true;
            }
        }

        private void SetPortrait(ICommanderDefinition definition)
        {
            // The sprite is assigned only when the asynchronous load completes, and it is then
            // laid out as a large portrait.
            definition.LoadPortrait( CommanderPortraitType.Full )
                      .Wait(
                          x =>
                          {
                              _portrait.sprite = x;
                              CommanderHUDPortrait.SetupLargePortrait( _portrait );
                          } );
        }

        private void SetAlive()
        {
            // Completing any running tween first leaves the marker at its final scale before a new
            // pop can start.
            _storedInBuildingImage.transform.DOKill( true );

            bool stored = Commander.IsStoredInBuilding();
            
            // Pop in effect.
            if ( !_storedInBuildingImage.gameObject.activeSelf && stored )
            {
                // The marker starts at 3x and shrinks to 1x over 0.2 s with an InCubic ease. This
                // happens only when the marker turns from hidden to shown.
                _storedInBuildingImage.transform.localScale = Vector3.one * 3;
                _storedInBuildingImage.transform.DOScale( 1, 0.2f ).SetEase( Ease.InCubic );
            }
            
            _storedInBuildingImage.gameObject.SetActive( stored );

            CalculateMovement();
        }
        
        private void SetDeadStatus()
        {
            // Feeds both the tooltip details and the fill fraction below.
            var remainingRoundsUntilRevival = _adventureFacade.Commanders.GetRoundsUntilRevival(Commander.Id);
            
            _reviveCounterButton.Interactable = true;
            
            var details = _wielderLookup.GetDetails( Commander.Reference, false, null );
            
            // Details for the revive counter button's tooltip. TooSoonToRevive is true while no
            // turn has yet ended with the commander dead.
            DeadCommanderHUDDetails hudDetails = new DeadCommanderHUDDetails()
            {
                CommanderDetails      = details,
                TooSoonToRevive       = Commander.TurnsEndedAsDead == 0,
                RoundsUntilFree       = remainingRoundsUntilRevival,
                Stats                 = Commander.Stats,
            };

            _reviveCounterButton.SetDetails( hudDetails );
            _selected.enabled = false;

            // Fill is remaining rounds divided by config "wielders.roundsUntilRevival" (default
            // 5), clamped to 0..1. For example, 3 remaining of 5 gives 0.6, and 7 remaining gives
            // 1.
            float fillPercentage = Mathf.Clamp01( (float) remainingRoundsUntilRevival / _config.GetValue<int>( "wielders.roundsUntilRevival", 5 ));
            _reviveCounter.fillAmount = fillPercentage;
            // A dead commander shows no movement bar, level-up button or destination button.
            _movementBar.gameObject.SetActive( false );
            _levelUpButton.gameObject.SetActive( false );
            _destinationButton.gameObject.SetActive( false );
        }
        
        private void CalculateMovement()
        {
            // Points reachable by the local team in control from the commander's position with its
            // remaining moves. Fewer than two counts as unable to move, the same threshold
            // UpdateMovementBar and RefreshTooltip use.
            int[] availablePoints = _adventureFacade.Level.PointsWithinReach(_adventureFacade.Teams.LocalTeamInControlId, Commander.Position, Commander.MovesLeft);
            
            if ( availablePoints.Length < 2 )
            {
                _portrait.material = _greyscaleMaterial;
                _selected.color    = new Color( 0.5f, 0.5f, 0.5f, .65f );
            }
            else
            {
                _portrait.material = null;
                _selected.color    = new Color(0.32f, 0.65f, 0.05f, 1.0f);
            }
        }
        
        /// <summary>
        /// Recomputes the marker from the commander state for this commander only. The second
        /// argument is ignored.
        /// </summary>
        private void HandleCommanderEjected( int storedCommanderId, int arg2 )
        {
            if ( Commander != null && storedCommanderId == Commander.Id )
            {
                _storedInBuildingImage.gameObject.SetActive( Commander.IsStoredInBuilding() );
            }
        }

        /// <summary>
        /// Same handling as ejection: the marker's visibility follows IsStoredInBuilding for this
        /// commander.
        /// </summary>
        private void HandleStoredCommander( int storedCommanderId, int arg2 )
        {
            if ( Commander != null && storedCommanderId == Commander.Id )
            {
                _storedInBuildingImage.gameObject.SetActive( Commander.IsStoredInBuilding() );
            }
        }

        private void HandleNewTurn( OnNewTurnPayload payload )
        {
            // Scans the new turn's teams for the local team in control. The movement bar is
            // refreshed only when that team is among them.
            bool isLocalPlayerTeam = false;
            int  localPlayerId     = _adventureFacade.Teams.LocalTeamInControlId;
            
            for (int i = 0; i < payload.NewTurn.Teams.Count; i++)
            {
                if ( payload.NewTurn.Teams[i].TeamId == localPlayerId )
                {
                    isLocalPlayerTeam = true;
                    break;
                }
                
            }
            
            if ( isLocalPlayerTeam )
            {
                UpdateMovementBar();
            }
            
            // A dead commander's revive counter and tooltip are refreshed on every new turn,
            // whichever team it is.
            if ( Commander != null && !Commander.IsAlive )
            {
                SetDeadStatus();
            }
        }

        private void UpdateMovementBar()
        {
            // Guards against turn events that arrive before SetCommander has bound a commander.
            if ( Commander == null ) return;

            _movementBar.gameObject.SetActive( Commander.IsAlive );
            
            // Same reachability test as CalculateMovement. The result sets the bar's teleport
            // flag, whether the destination button is interactable, and the destination tooltip.
            bool teleportAvailable = _adventureFacade.Level.PointsWithinReach(_adventureFacade.Teams.LocalTeamInControlId, Commander.Position, Commander.MovesLeft).Length > 1;
            bool hasDestination    = Commander.Destination.HasDestination;

            _movementBar.SetMovementBar( Commander.MovesLeft, Commander.Stats.Movement.GetValue(), teleportAvailable, hasDestination );
            // Shown only for a living commander with a destination, but disabled when no point is
            // reachable.
            _destinationButton.gameObject.SetActive( Commander.Destination.HasDestination && Commander.IsAlive );
            _destinationButton.Interactable = teleportAvailable;

            // Details are built only with a destination. Otherwise the button is hidden by the
            // line above.
            if ( hasDestination )
            {
                var details = new WielderEntryDestinationDetails()
                              {
                                  WielderName = _adventureFacade.Commanders.GetName( Commander.Id ),
                                  CanMove     = teleportAvailable,
                              };
                _destinationButton.SetDetails( details );
            }
        }
        
        /// <summary>
        /// Matches this commander by reference. It refreshes the level text and rechecks whether a
        /// skill choice is now available.
        /// </summary>
        private void HandleCommanderGainedXP( CommanderGainedXpPayload payload )
        {
            if ( Commander != null && payload.Commander == Commander )
            {
                _level.Text = Commander.Level.ToString();
                _levelUpButton.gameObject.SetActive( _adventureFacade.Commands.CanChoseSkillSkill( Commander.Id ).success );
            }
        }

        private void HandleCommanderMoved( OnCommanderMovedPayload payload )
        {
            // Not filtered by commander, so every entry re-evaluates its highlight and portrait
            // material whenever any commander moves.
            CalculateMovement();
        }
        
        private void OnButtonSelected( UISelectionProxy proxy, BaseEventData eventData )
        {
            // Don't raise it from here since it's also visible in touch, and breaks input flow on character until interaction with other UI elements. 
            if ( _inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                RefreshTooltip();
                _actionSignals.OnHoverWielder?.SafeInvoke( Commander.Id, true );
            }
            
            // Listeners receive Selected in every input mode. Only the hover signal and tooltip
            // depend on gamepad mode.
            OnUIEvent?.Invoke(this, WielderListHUDEntryEvent.Selected, eventData );
        }

        private void OnButtonDeselected( UISelectionProxy proxy, BaseEventData eventData ) 
        {
            // Don't raise it from here since it's also visible in touch, and breaks input flow on character until interaction with other UI elements.
            if ( _inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _actionSignals.OnHoverWielder?.SafeInvoke( Commander.Id, false );
            }
            
            OnUIEvent?.Invoke(this, WielderListHUDEntryEvent.Deselected, eventData );
        }

        private void OnButtonSubmit( UISelectionProxy proxy, BaseEventData eventData )
        {
            // Gamepad submit and cancel are only forwarded, and listeners decide what they do.
            OnUIEvent?.Invoke(this, WielderListHUDEntryEvent.Submit, eventData );
        }

        private void OnButtonCancel( UISelectionProxy proxy, BaseEventData eventData )
        {
            OnUIEvent?.Invoke(this, WielderListHUDEntryEvent.Cancel, eventData );
        }
        
        /// <summary>
        /// Built on each hover enter and gamepad selection, so the tooltip reflects the commander's
        /// current state.
        /// </summary>
        private void RefreshTooltip()
        {
            var details = _adventureFacade.Commanders.GetDetails(Commander.Id, true);
            
            if ( details is AdventureCommanderDetails commanderDetails )
            {
                // Only the adventure details type carries this flag. Moving requires a destination
                // and at least two reachable points.
                commanderDetails.CanMoveToDestination = Commander.Destination.HasDestination && _adventureFacade.Level.PointsWithinReach(_adventureFacade.Teams.LocalTeamInControlId, Commander.Position, Commander.MovesLeft).Length > 1;
            }
            
            _button.SetDetails( details );
        }
    }
}
