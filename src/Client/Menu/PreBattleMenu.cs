/*
 * Runs the screen shown before an adventure battle. It lists each side's troops, shows scouting
 * text and threat labels, and drives a shared deployment grid where troops are placed. Awake
 * registers the state machine, the button handlers and a selection layer. Show fills the screen,
 * opens the deployment menu and picks a placement state from which teams are local and
 * human-controlled. Each state's enter handler decides which side may edit the grid, which buttons
 * appear and whether a countdown runs. The buttons, the countdown or facade events end the flow
 * through Hide, which undoes what Show set up.
 */
using System;
using System.Collections;
using System.Linq;

using _8_UILayer.ClientView;

using DG.Tweening;

using Fennelia.Sound;
using Fennelia.Utilities;

using SongsOfConquest.Bootstrap.Gamestate;
using SongsOfConquest.Client.Deployment;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;

using UnityEngine;
using UnityEngine.UI;

using Zenject;

using Random = UnityEngine.Random;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Ai;

namespace SongsOfConquest.Client.Menu
{
   /// <summary>
   /// Unity component that is activated by Show and deactivated by Hide rather than being created
   /// and destroyed for each battle. Its injected services must be present before Awake runs, since
   /// Awake subscribes to facade events straight away.
   /// </summary>
   public class PreBattleMenu : MonoBehaviour
   {
      [SerializeField]
      private GameObject _gridContainer;

      [SerializeField]
      private UIButton _cancelButton;
      [SerializeField]
      private UIButton _quickButton;
      [SerializeField]
      private UIButton _battleButton;
      [SerializeField]
      private UIButton _readyButton;

      [SerializeField]
      private UITextMesh _instructionsText;
      [SerializeField]
      private UITextMesh _dragHintText;

      [SerializeField]
      private AdventureBattleMenuTroopEntry _troopEntryPrefab;

      [SerializeField]
      private TooltipBehaviour _tooltip;

      [SerializeField]
      private GameObject _mainContainer;

      [SerializeField]
      private GameObject _multiplayerWaitContainer;

      [SerializeField]
      private RawImage _deploymentRawImage;

      [SerializeField]
      private FillTimerHUD _timerHUD;

      [Header( "Attacker" )]
      [SerializeField]
      private Transform _attackerTroopsContainer;
      [SerializeField]
      private UITransform _attackerTroopParent;
      [SerializeField]
      private Banner _attackerBanner;

      [Header( "Defender" )]
      [SerializeField]
      private Transform _defenderTroopsContainer;
      [SerializeField]
      private UITransform _defenderTroopParent;
      [SerializeField]
      private Banner _defenderBanner;

      [Header( "Manual battle transition" )]
      [SerializeField]
      private Transform _topContainer;

      [Header( "Scouting" )]
      [SerializeField]
      private UIImage _attackerScoutingArea;
      [SerializeField]
      private UITextMesh _attackerScoutingInformation;
      [SerializeField]
      private UIImage _attackerScoutingTooltipable;
      [SerializeField]
      private UITextMesh _attackerThreatLevel;

      [SerializeField]
      private UIImage _defenderScoutingArea;
      [SerializeField]
      private UITextMesh _defenderScoutingInformation;
      [SerializeField]
      private UIImage _defenderScoutingTooltipable;
      [SerializeField]
      private UITextMesh _defenderThreatLevel;

      /// <summary>
      /// Injected services follow. The facade is the source of all team, troop, commander and map
      /// data, and also receives the cancel and ready commands.
      /// </summary>
      [Inject]
      private ILocalizationHandler _localizationHandler;
      [Inject]
      private IClientAdventureFacade _adventureFacade;
      [Inject]
      private ISoundManager _soundManager;
      [Inject]
      private IFactionLookup _factionLookup;
      [Inject]
      private ITroopLookup _troopLookup;
      [Inject]
      private IThreatLevelUtility _threatLevelUtility;
      [Inject]
      private IUISelectionLayerStack _selectionLayerStack;
      [Inject]
      private IDeploymentMenu _deploymentMenu;
      [Inject]
      private IInputManager _inputManager;

      /// <summary>
      /// Team states for the two commanders. Show looks them up from each commander's TeamId, and
      /// every state handler reads them afterwards.
      /// </summary>
      private ITeamState _attackingTeam;
      private ITeamState _defendingTeam;

      private MapFormat _mapFormat;

      private StateMachine<PreBattleState> _stateMachine;
      /// <summary>
      /// Copied into the deployment menu every frame by Update. Each placement state sets it to
      /// true; HotSeatBothReady and None set it to false.
      /// </summary>
      private bool _gridInteractive;

      private ICommanderState _attackingCommander;
      private ICommanderState _defendingCommander;

      /// <summary>
      /// Raised with Cancel, QuickBattle or Manual when the local flow ends without waiting for the
      /// other client. It is a plain public delegate, so listeners assign or combine it directly.
      /// </summary>
      public Action<BattleType> OnPreBattleAction;

      /// <summary>
      /// Registered once in Awake, pushed in Show, popped in Hide and unregistered in OnDestroy.
      /// </summary>
      private VirtualSelectionLayer _selectionLayer;

      /// <summary>
      /// Scouting result for each commander as seen by the opposing team. isLocal is true only when
      /// the scouted commander's own team is local, and in that case the level is always Full.
      /// SetupScoutingInfo fills both values before Show passes them to the deployment menu.
      /// </summary>
      private ( ScoutingDetailLevel DetailLevel, string MainText, bool isLocal ) _scoutingDetailOnAttacker;
      private ( ScoutingDetailLevel DetailLevel, string MainText, bool isLocal ) _scoutingDetailOnDefender;

      private void Awake()
      {
         // Each registered callback runs when the machine enters that state. ChangeState is the
         // only way the screen moves between placement phases.
         _stateMachine = new StateMachine<PreBattleState>( "UnknownGraph" );
         _stateMachine.RegisterState( PreBattleState.HostilePlacement, HandleHostilePlacementEnter );
         _stateMachine.RegisterState( PreBattleState.HotSeatAttackerPlacement, HandleHotSeatAttackerPlacementEnter );
         _stateMachine.RegisterState( PreBattleState.HotSeatDefenderPlacement, HandleHotSeatDefenderPlacementEnter );
         _stateMachine.RegisterState( PreBattleState.HotSeatBothReady, HandleHotSeatBothReadyEnter );
         _stateMachine.RegisterState( PreBattleState.None, HandleNoneEnter );
         _stateMachine.RegisterState( PreBattleState.MultiplayerAttackerPlacement, HandleMultiplayerAttackerPlacementEnter );
         _stateMachine.RegisterState( PreBattleState.MultiplayerDefenderPlacement, HandleMultiplayerDefenderPlacementEnter );

         // Every subscription made here is removed in OnDestroy, so the handlers do not outlive
         // the component.
         _cancelButton.OnClicked += HandleCancelButton;
         _quickButton.OnClicked += HandleQuickButton;
         _battleButton.OnClicked += HandleBattleButton;
         _readyButton.OnClicked += HandleReadyButton;
         _adventureFacade.Commands.OnAttackCancelled += HandleAttackCancelled;
         _adventureFacade.Commands.OnBattleInitiated += HandleBattleInitiated;

         // Makes the cancel button show the icon for the UI Cancel input action. The matching
         // gamepad callback is bound separately in SetupGamepadBindings.
         _cancelButton.SetInputIcon( InputActions.UI.Cancel );

         _selectionLayer = new VirtualSelectionLayer();
         _selectionLayerStack.Register( _selectionLayer );
      }

      private void OnDestroy()
      {
         _cancelButton.OnClicked -= HandleCancelButton;
         _quickButton.OnClicked -= HandleQuickButton;
         _battleButton.OnClicked -= HandleBattleButton;
         _readyButton.OnClicked -= HandleReadyButton;
         _adventureFacade.Commands.OnAttackCancelled -= HandleAttackCancelled;
         _adventureFacade.Commands.OnBattleInitiated -= HandleBattleInitiated;

         _selectionLayerStack.Unregister( _selectionLayer );

         // Also removes the deployment menu event handlers, in case the object is destroyed while
         // the screen is still open.
         HideDeploymentUIController();
      }

      /// <summary>
      /// Any attack cancellation reported by the facade closes the screen, whichever side cancelled
      /// it.
      /// </summary>
      private void HandleAttackCancelled( OnAttackCancelledPayload payload )
      {
         Hide();
      }

      private void HandleBattleInitiated()
      {
         _soundManager.PostEvent( "Common_PreBattle_ManualBattle" );
         // Tweens the top container to twice the screen height in 0.01 seconds, which moves it off
         // screen almost at once before the screen is hidden.
         _topContainer.DOMoveY( Screen.height * 2, 0.01f, false );
         Hide();
      }

      /// <summary>
      /// Arguments are two commanders, the troop ids shown in each list, and the battle map format.
      /// The order of steps matters here. The scouting coroutine starts before the deployment menu
      /// is built, the menu is built before a state is entered, and the troop lists are filled
      /// after that.
      /// </summary>
      public void Show( ICommanderState attackingCommander, int[] attackingTroopIds, ICommanderState defendingCommander, int[] defenderTroopIds, MapFormat mapFormat )
      {
         gameObject.SetActive( true );

         _mainContainer.SetActive( true );
         _multiplayerWaitContainer.SetActive( false );

         // The banners are hidden and then shown again each time the screen opens.
         _attackerBanner.Hide( true );
         _defenderBanner.Hide( true );

         _attackerBanner.Show( false );
         _defenderBanner.Show( false );

         _cancelButton.Interactable = true;

         _gridContainer.SetActive( true );

         _attackingCommander = attackingCommander;
         _defendingCommander = defendingCommander;

         _attackingTeam = _adventureFacade.Teams.Get( attackingCommander.TeamId );
         _defendingTeam = _adventureFacade.Teams.Get( defendingCommander.TeamId );

         _mapFormat = mapFormat;

         // Clears any tooltip left over from a previous battle. Hovering a troop on the grid later
         // sets override details.
         _tooltip.SetTooltip( new TooltipDescription( string.Empty, string.Empty ) );

         _dragHintText.Text = $"{InputType.LeftMouseClickOrConfirm.GetTagForCurrentInputMode()} {_localizationHandler.GetText( "Adventure/PreBattleMenu/Buttons/DragHint" )}";

         // Unity runs a coroutine up to its first yield within StartCoroutine. So both scouting
         // tuples are already set when they are read into the DeploymentTeam objects a few lines
         // below. The overflow tooltips are only set 0.1 seconds later.
         StartCoroutine( SetupScoutingInfo( attackingTroopIds, defenderTroopIds ) );

         // True only when both teams are local and have no AI mode, so one machine controls both
         // sides in turn.
         bool noValidState = _adventureFacade.Teams.GetIsLocal( _attackingTeam.Id ) && _attackingTeam.AiMode == AiMode.None && _adventureFacade.Teams.GetIsLocal( _defendingTeam.Id ) && _defendingTeam.AiMode == AiMode.None; // Meaning both attacker and defender can switch ready state
         // Kept hidden until a placement state turns it on with the alignment for its side.
         _dragHintText.gameObject.SetActive( false );

         // Unsubscribes from the menu first, so calling Show twice does not attach
         // HandleDeploymentChange and HandleDeploymentTroopHovered twice.
         HideDeploymentUIController();

         // TeamValidator is handed over so that the menu can ask, at any time, whether a side may
         // currently be edited. Its answer depends on the state entered below.
         _deploymentMenu.Show(
            _deploymentRawImage,
            new DeploymentTeam()
            {
               Id = _attackingTeam.Id,
               ScoutingDetail = _scoutingDetailOnAttacker.DetailLevel,
               Color = _attackingTeam.Colors.Primary,
               ColorIndex = _attackingTeam.Color,
               FactionIndex = _attackingTeam.FactionIndex,
               Troops = _adventureFacade.GetAllBattlingTroopsForCommander( attackingCommander.Id ).Cast<ICommonTroopState>().ToArray()
            },
            new DeploymentTeam()
            {
               Id = _defendingTeam.Id,
               ScoutingDetail = _scoutingDetailOnDefender.DetailLevel,
               Color = _defendingTeam.Colors.Primary,
               ColorIndex = _defendingTeam.Color,
               FactionIndex = _defendingTeam.FactionIndex,
               Troops = _adventureFacade.GetAllBattlingTroopsForCommander( defendingCommander.Id ).Cast<ICommonTroopState>().ToArray()
            },
            _mapFormat,
            TeamValidator );

         _deploymentMenu.OnChanged += HandleDeploymentChange;
         _deploymentMenu.OnTroopHovered += HandleDeploymentTroopHovered;

         // The checks run in order and the first match wins. For example, an empty AI defender
         // facing a local human on the attacking side gives HostilePlacement, because that check
         // comes before the multiplayer ones. If no branch matches, the state is left as it was,
         // which is None after an earlier Hide.
         if ( noValidState ) // If both players exists on this client and are human
         {
            _stateMachine.ChangeState( PreBattleState.HotSeatAttackerPlacement );
         }
         else if ( defendingCommander.GetIsEmpty() && _defendingTeam.AiMode != AiMode.None ) // If the defender is an empty AI commander
         {
            _stateMachine.ChangeState( PreBattleState.HostilePlacement );
         }
         else if ( _adventureFacade.Teams.GetIsLocal( _attackingTeam.Id ) && _attackingTeam.AiMode == AiMode.None ) // If attacking player is local and human
         {
            _stateMachine.ChangeState( PreBattleState.MultiplayerAttackerPlacement );
         }
         else if ( _adventureFacade.Teams.GetIsLocal( _defendingTeam.Id ) && _defendingTeam.AiMode == AiMode.None ) // If defending player is local and human
         {
            _stateMachine.ChangeState( PreBattleState.MultiplayerDefenderPlacement );
         }

         // Fills the troop lists after the state change. The state handlers only set whether each
         // list container is visible.
         ClearTroops();
         SetupTroops( attackingTroopIds, _attackerTroopParent, false );
         SetupTroops( defenderTroopIds, _defenderTroopParent, true );
         _soundManager.PostEvent( "Common_PreBattle_Open" );

         // Pushing the layer at the end makes this screen take the selection focus. Hide pops it
         // again.
         _selectionLayerStack.Push( _selectionLayer );
      }

      /// <summary>
      /// Read by other code after placement. Each returns null when no deployment menu is injected.
      /// </summary>
      public BattleTroopPlacementDefinition[] AttackerPlacements => _deploymentMenu?.AttackerPlacements;
      public BattleTroopPlacementDefinition[] DefenderPlacements => _deploymentMenu?.DefenderPlacements;

      /// <summary>
      /// Countdown length used by InitiateDelayedFinalize and shown by the timer HUD.
      /// </summary>
      const float DelayInSecondsBeforeAutoFinalizing = 40;

      /// <summary>
      /// Handle of the running countdown, or null when none is running. StopActiveTimer relies on
      /// the null check to skip stopping.
      /// </summary>
      Coroutine _activeTimer;

      /// <summary>
      /// After the countdown it acts for the player. HotSeatDefenderPlacement presses Ready.
      /// Otherwise an interactable cancel button cancels the attack, and if cancel is not
      /// interactable, as in HotSeatBothReady or MultiplayerDefenderPlacement, a quick battle is
      /// chosen.
      /// </summary>
      IEnumerator InitiateDelayedFinalize()
      {
         _timerHUD.StartCountdown( DelayInSecondsBeforeAutoFinalizing );

         yield return new WaitForSeconds( DelayInSecondsBeforeAutoFinalizing );

         if ( _stateMachine.CurrentStateType == PreBattleState.HotSeatDefenderPlacement )
         {
            HandleReadyButton();
         }
         else if ( _cancelButton.Interactable )
         {
            HandleCancelButton();
         }
         else
         {
            HandleQuickButton();
         }
      }

      /// <summary>
      /// Every button handler calls this first, so a countdown never fires after the player has
      /// already acted.
      /// </summary>
      void StopActiveTimer()
      {
         if ( _activeTimer is null )
            return;

         StopCoroutine( _activeTimer );
         _activeTimer = null;

         _timerHUD.Stop();
      }

      /// <summary>
      /// Restarts the countdown on each state entry. It runs only when turn times or simultaneous
      /// turns are enabled in the map settings; otherwise the HUD is hidden and nothing ends the
      /// phase automatically.
      /// </summary>
      void StartTimer()
      {
         StopActiveTimer();

         if ( _adventureFacade.MapSettings.TurnTimesEnabled || _adventureFacade.MapSettings.SimultaneousTurns )
         {
            _timerHUD.gameObject.SetActive( true );
            _activeTimer = StartCoroutine( InitiateDelayedFinalize() );
         }
         else
         {
            _timerHUD.gameObject.SetActive( false );
         }
      }

      /// <summary>
      /// Each commander is scouted by the opposing team: the commander on the attacking side is
      /// scouted by the defending team, and the reverse. The two halves below are mirror images.
      /// </summary>
      private IEnumerator SetupScoutingInfo( int[] attackingTroopIds, int[] defenderTroopIds )
      {
         _scoutingDetailOnAttacker = GetScoutingForCommander( _attackingCommander, _defendingTeam );
         _scoutingDetailOnDefender = GetScoutingForCommander( _defendingCommander, _attackingTeam );

         bool isSiegeBattle = _mapFormat.Metadata.Type.IsSiege();

         // We never show scouting on local state since everything is already public-
         _attackerScoutingArea.Active = !_scoutingDetailOnAttacker.isLocal;
         _attackerScoutingArea.SetTooltip( _localizationHandler.GetText( "Adventure/Scouting/ProvidingSource", _localizationHandler.GetText( _scoutingDetailOnAttacker.MainText ).Sand() ) );

         // Visible only when scouting is below Full. At Full, the actual troop list container is
         // shown instead.
         _attackerScoutingInformation.Active = _scoutingDetailOnAttacker.DetailLevel != ScoutingDetailLevel.Full;
         var attackerScoutingInfo = GetScoutingText( attackingTroopIds, _scoutingDetailOnAttacker.DetailLevel );
         if ( _attackerScoutingInformation.Active )
         {
            _attackerScoutingInformation.Text = MakeNumbersWhite( attackerScoutingInfo );
         }

         // A siege always shows a real threat level. Otherwise one is shown only for a non-local
         // commander scouted at Full or Reduced; every other case gets the Unknown label.
         if ( isSiegeBattle || ( !_scoutingDetailOnAttacker.isLocal && ( _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Full || _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Reduced ) ) )
         {
            _attackerThreatLevel.Active = true;

            // The defending commander's id is passed as the first argument and the other
            // commander's id as the second. The enum value is cast to int to form the localization
            // key, so a level of 2 reads "Adventure/ThreatLevel/2".
            var threatOnDefender = GetThreatFromAll( _threatLevelUtility, _adventureFacade, _defendingCommander.Id, _attackingCommander.Id );
            var threatOnDefenderString = "Adventure/ThreatLevel/" + ( int ) threatOnDefender;
            
            var threatOnDefenderLocalized = threatOnDefenderString.Localize( _localizationHandler ).Color( threatOnDefender.GetColor() );
            _attackerThreatLevel.Text = $"{"Commanders/Tooltip/ThreatLevelLabel".Localize( _localizationHandler )} – {threatOnDefenderLocalized}";
         }
         else
         {
            var unknownString = "Adventure/ThreatLevel/Unknown";
            var unknownThreatLocalized = unknownString.Localize( _localizationHandler ).Color( ColorUtilities.ThreatLevelColors.Unknown );
            _attackerThreatLevel.Text = $"{"Commanders/Tooltip/ThreatLevelLabel".Localize( _localizationHandler )} – {unknownThreatLocalized}";
         }

         _defenderScoutingArea.Active = !_scoutingDetailOnDefender.isLocal;
         _defenderScoutingArea.SetTooltip( _localizationHandler.GetText( "Adventure/Scouting/ProvidingSource", _localizationHandler.GetText( _scoutingDetailOnDefender.MainText ).Sand() ) );

         _defenderScoutingInformation.Active = _scoutingDetailOnDefender.DetailLevel != ScoutingDetailLevel.Full;
         var defenderScoutingInfo = GetScoutingText( defenderTroopIds, _scoutingDetailOnDefender.DetailLevel );
         if ( _defenderScoutingInformation.Active )
         {
            _defenderScoutingInformation.Text = MakeNumbersWhite( defenderScoutingInfo );
         }

         // Same rule as the other panel: siege, or non-local with Full or Reduced scouting.
         if ( isSiegeBattle || ( !_scoutingDetailOnDefender.isLocal && ( _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Full || _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Reduced ) ) )
         {
            _defenderThreatLevel.Active = true;

            // Arguments are in the reverse order to the other panel, so this label rates the
            // matchup from the other side.
            var threatOnAttacker = GetThreatFromAll( _threatLevelUtility, _adventureFacade, _attackingCommander.Id, _defendingCommander.Id );
            var threatOnAttackerString = "Adventure/ThreatLevel/" + ( int ) threatOnAttacker;
            var threatLevelLocalized = threatOnAttackerString.Localize( _localizationHandler ).Color( threatOnAttacker.GetColor() );
            _defenderThreatLevel.Text = $"{"Commanders/Tooltip/ThreatLevelLabel".Localize( _localizationHandler )} – {threatLevelLocalized}";
         }
         else
         {
            var unknownString = "Adventure/ThreatLevel/Unknown";
            var unknownThreatLocalized = unknownString.Localize( _localizationHandler ).Color( ColorUtilities.ThreatLevelColors.Unknown );
            _defenderThreatLevel.Text = $"{"Commanders/Tooltip/ThreatLevelLabel".Localize( _localizationHandler )} – {unknownThreatLocalized}";
         }

         // Waits so that the text layout can update before isTextOverflowing is read. Text that
         // overflows is offered in full as a tooltip; otherwise the tooltip details are cleared.
         yield return new WaitForSeconds( 0.1f );

         if ( _attackerScoutingInformation.isTextOverflowing )
         {
            _attackerScoutingTooltipable.SetDetails( new PlainTextDetails { Text = attackerScoutingInfo } );
         }
         else
         {
            _attackerScoutingTooltipable.SetDetails( null );
         }

         if ( _defenderScoutingInformation.isTextOverflowing )
         {
            _defenderScoutingTooltipable.SetDetails( new PlainTextDetails { Text = defenderScoutingInfo } );
         }
         else
         {
            _defenderScoutingTooltipable.SetDetails( null );
         }
      }

      /// <summary>
      /// Static helper for both panels and for outside callers. It gathers each commander and its
      /// battling troops from the facade and returns only the threat level element of the utility's
      /// result.
      /// </summary>
      public static ThreatLevel GetThreatFromAll( IThreatLevelUtility threatLevelUtility, IClientAdventureFacade adventureFacade, int attackingCommanderId, int defendingCommanderId )
      {
         var attackerCommander = adventureFacade.Commanders.Get( attackingCommanderId );
         var attackerTroops = adventureFacade.GetAllBattlingTroopsForCommander( attackingCommanderId );

         var defenderCommander = adventureFacade.Commanders.Get( defendingCommanderId );
         var defenderTroops = adventureFacade.GetAllBattlingTroopsForCommander( defendingCommanderId );

         return threatLevelUtility.GetThreatLevel( attackerCommander, attackerTroops, defenderCommander, defenderTroops ).threatLevel;
      }

      /// <summary>
      /// Wraps each listed character with White(), one replacement pass per character, so the
      /// digits and the dash stand out in the scouting text.
      /// </summary>
      private string MakeNumbersWhite( string text )
      {
         var numbers = "01234567890–";

         for ( int i = 0; i < numbers.Length; i++ )
         {
            var character = numbers[i];
            text = text.Replace( $"{character}", $"{character}".White() );
         }

         return text;
      }

      /// <summary>
      /// Combines the troop states into refs first, so the text describes merged groups rather than
      /// single troop ids. An empty list returns an empty string. The faction name comes from the
      /// first ref only.
      /// </summary>
      private string GetScoutingText( int[] troopIds, ScoutingDetailLevel detailLevel )
      {
         var mergedRefs = troopIds.Select( x => _adventureFacade.Troops.Get( x ) ).ToList().MergeTroopsIntoRefs();

         if ( mergedRefs.Count == 0 )
            return string.Empty;

         var troopsText = AdventureDetailUtilities.GetTroopTexts( mergedRefs.Select( x => _factionLookup.GetTroopDetails( x, -1 ) ), detailLevel, _factionLookup.GetBaseFactionNameKey( mergedRefs[0].FactionIndex ), _localizationHandler );

         // Joins the lines with a newline between them and none at the end. For example, lines
         // "a", "b" and "c" become "a\nb\nc".
         var allText = string.Empty;
         for ( int i = 0; i < troopsText.Count; i++ )
         {
            var text = troopsText[i];
            allText += text;

            if ( i < troopsText.Count - 1 )
            {
               allText += "\n";
            }
         }

         return allText;
      }

      /// <summary>
      /// Builds one entry per troop id for a side's list. The bool is true for the defending list,
      /// and its inverse is passed to SetTroop.
      /// </summary>
      private void SetupTroops( int[] troopIds, UITransform container, bool isDefender )
      {
         // The comparison compares y with x, so troops are ordered by ParentType from highest to
         // lowest.
         troopIds.Sort( ( x, y ) => _adventureFacade.Troops.Get( y ).ParentType.CompareTo( _adventureFacade.Troops.Get( x ).ParentType ) );

         for ( int i = 0; i < troopIds.Length; i++ )
         {
            var troopId = troopIds[i];
            var troopState = _adventureFacade.Troops.Get( troopId );
            // Created under this component and then moved into the side's container.
            var troopEntry = Instantiate( _troopEntryPrefab, transform );
            troopEntry.transform.SetParent( container.MonoTransform );

            // Uses the owning team's colour index, taken from each troop's own TeamId rather than
            // from the side the list belongs to.
            var teamIndex = _adventureFacade.Teams.Get( troopState.TeamId ).Color;

            bool isMergedRef = troopState.ParentType == TroopParentType.MergedRef;

            troopEntry.SetTroop( troopState.Reference, _troopLookup, teamIndex, troopState.Stats.Size, _adventureFacade.Troops.GetDetails( troopId ), !isDefender, isMergedRef );
         }
      }

      private void ClearTroops()
      {
         _attackerTroopParent.DestroyAllChildren();
         _defenderTroopParent.DestroyAllChildren();
      }

      /// <summary>
      /// Public and also called from events. It may run more than once, for example after
      /// CancelAttack, and the guard on the layer pop keeps a repeat call from popping a layer that
      /// is not on the stack.
      /// </summary>
      public void Hide()
      {
         // Removes the cancel callback added by SetupGamepadBindings.
         _inputManager.Unregister( this );

         _attackerBanner.Hide( false );
         _defenderBanner.Hide( false );

         ClearTroops();

         HideDeploymentUIController();

         // Null-conditional so that Hide can run even before Awake has created the machine.
         // Entering None turns grid interaction off.
         _stateMachine?.ChangeState( PreBattleState.None );

         gameObject.SetActive( false );

         if ( _selectionLayer != null && _selectionLayerStack.IsLayerOnStack( _selectionLayer ) )
         {
            _selectionLayerStack.Pop( _selectionLayer );
         }
      }

      private void Update()
      {
         _deploymentMenu?.Update( _gridInteractive );
      }

      /// <summary>
      /// Called by the deployment menu to ask whether a side may be edited. The attacking side is
      /// editable in HostilePlacement and in both attacking placement states, and the defending
      /// side in both defending placement states. HotSeatBothReady and None return false for both
      /// sides.
      /// </summary>
      private bool TeamValidator( BattleSide side )
      {
         if ( _stateMachine.CurrentStateType == PreBattleState.HostilePlacement || _stateMachine.CurrentStateType == PreBattleState.HotSeatAttackerPlacement || _stateMachine.CurrentStateType == PreBattleState.MultiplayerAttackerPlacement )
         {
            if ( side == BattleSide.Attacker )
            {
               return true;
            }
         }

         if ( _stateMachine.CurrentStateType == PreBattleState.HotSeatDefenderPlacement || _stateMachine.CurrentStateType == PreBattleState.MultiplayerDefenderPlacement )
         {
            if ( side == BattleSide.Defender )
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Safe to call when nothing is subscribed. Removing a handler that was never added has no
      /// effect on a C# event.
      /// </summary>
      private void HideDeploymentUIController()
      {
         if ( _deploymentMenu != null )
         {
            _deploymentMenu.OnChanged -= HandleDeploymentChange;
            _deploymentMenu.OnTroopHovered -= HandleDeploymentTroopHovered;
            _deploymentMenu.Hide();
         }
      }

      /// <summary>
      /// First hot seat phase. The attacking side's list is hidden because its troops are on the
      /// grid. The opposing list is shown only when scouting on it is Full. Ready moves on to the
      /// defending phase, and Battle and Quick stay hidden until both sides are ready.
      /// </summary>
      void HandleHotSeatAttackerPlacementEnter()
      {
         _gridInteractive = true;

         _attackerTroopsContainer.gameObject.SetActive( false );
         _defenderTroopsContainer.gameObject.SetActive( _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Full );

         _dragHintText.gameObject.SetActive( true );
         _dragHintText.HorizontalAlignment = Client.HorizontalAlignment.Left;

         _instructionsText.Text = _localizationHandler.GetText( "Adventure/PreBattleMenu/StateAttackerPlaceTroops" );

         _battleButton.Active = false;
         _quickButton.Active = false;
         _cancelButton.Active = true;
         _readyButton.Active = true;

         // The grid is cleared and refilled with only this side, so the defending troops are not
         // shown while the attacking side places.
         _deploymentMenu.ClearTroops();
         PlaceTroops( BattleSide.Attacker, false );
         _deploymentMenu.SetupNavigation( BattleSide.Attacker );

         SetupGamepadBindings();

         StartTimer();
      }

      /// <summary>
      /// Second hot seat phase. Cancel is hidden, so no gamepad cancel is bound and the countdown
      /// ends with Ready instead of cancelling.
      /// </summary>
      void HandleHotSeatDefenderPlacementEnter()
      {
         _gridInteractive = true;

         _attackerTroopsContainer.gameObject.SetActive( _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Full );
         _defenderTroopsContainer.gameObject.SetActive( false );

         _dragHintText.gameObject.SetActive( true );
         _dragHintText.HorizontalAlignment = Client.HorizontalAlignment.Right;

         _instructionsText.Text = _localizationHandler.GetText( "Adventure/PreBattleMenu/StateDefenderPlaceTroops" );

         _battleButton.Active = false;
         _quickButton.Active = false;
         _readyButton.Active = true;
         _cancelButton.Active = false;

         _deploymentMenu.ClearTroops();
         PlaceTroops( BattleSide.Defender, false );
         _deploymentMenu.SetupNavigation( BattleSide.Defender );

         SetupGamepadBindings();

         StartTimer();
      }

      /// <summary>
      /// This client controls the attacking side in a game where the defender is elsewhere. Note
      /// that isDefenderHuman is true when the defending team's AiMode is anything other than None.
      /// </summary>
      void HandleMultiplayerAttackerPlacementEnter()
      {
         bool isDefenderHuman = _defendingTeam.AiMode != AiMode.None;

         _gridInteractive = true;

         _attackerTroopsContainer.gameObject.SetActive( false );
         // The defending list is shown only when that flag is false and scouting on the defending
         // side is Full.
         _defenderTroopsContainer.gameObject.SetActive( !isDefenderHuman && _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Full );

         _dragHintText.gameObject.SetActive( true );
         _dragHintText.HorizontalAlignment = Client.HorizontalAlignment.Left;

         _instructionsText.Text = _localizationHandler.GetText( "Adventure/PreBattleMenu/StateAttackerPlaceTroops" );

         _battleButton.Active = true;
         _battleButton.Interactable = !IsForcedQuickBattle();
         _quickButton.Active = true;
         _readyButton.Active = false;
         _cancelButton.Active = true;

         _deploymentMenu.ClearTroops();
         PlaceTroops( BattleSide.Attacker, false );

         // In C#, && binds tighter than ||, so this reads as (isDefenderHuman and Reduced) or
         // Full. Reduced scouting places the defending troops with their details hidden.
         if ( isDefenderHuman && _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Reduced || _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Full )
         {
            PlaceTroops( BattleSide.Defender, _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Reduced );
         }

         SetupGamepadBindings();
         _deploymentMenu.SetupNavigation( BattleSide.Attacker );

         StartTimer();
      }

      /// <summary>
      /// Mirror of the attacking multiplayer state, with one difference: cancel is shown but not
      /// interactable, so the countdown falls through to a quick battle. isAttackerHuman is true
      /// when the attacking team's AiMode is anything other than None.
      /// </summary>
      void HandleMultiplayerDefenderPlacementEnter()
      {
         bool isAttackerHuman = _attackingTeam.AiMode != AiMode.None;

         _gridInteractive = true;

         _attackerTroopsContainer.gameObject.SetActive( !isAttackerHuman && _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Full );
         _defenderTroopsContainer.gameObject.SetActive( false );

         _dragHintText.gameObject.SetActive( true );
         _dragHintText.HorizontalAlignment = Client.HorizontalAlignment.Right;

         _instructionsText.Text = _localizationHandler.GetText( "Adventure/PreBattleMenu/StateDefenderPlaceTroops" );

         _battleButton.Active = true;
         _battleButton.Interactable = !IsForcedQuickBattle();
         _quickButton.Active = true;
         _cancelButton.Active = true;
         _cancelButton.Interactable = false;
         _readyButton.Active = false;

         _deploymentMenu.ClearTroops();

         // Same precedence as in the attacking state: (isAttackerHuman and Reduced) or Full.
         if ( isAttackerHuman && _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Reduced || _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Full )
         {
            PlaceTroops( BattleSide.Attacker, _scoutingDetailOnAttacker.DetailLevel == ScoutingDetailLevel.Reduced );
         }

         PlaceTroops( BattleSide.Defender, false );

         _deploymentMenu.SetupNavigation( BattleSide.Defender );

         SetupGamepadBindings();

         StartTimer();
      }

      /// <summary>
      /// Both hot seat players have pressed Ready. The grid is locked, both sides are placed with
      /// full details, and only Battle or Quick can be chosen because cancel is no longer
      /// interactable.
      /// </summary>
      void HandleHotSeatBothReadyEnter()
      {
         _gridInteractive = false;

         _attackerTroopsContainer.gameObject.SetActive( false );
         _defenderTroopsContainer.gameObject.SetActive( false );

         _dragHintText.gameObject.SetActive( false );

         _instructionsText.Text = _localizationHandler.GetText( "Adventure/PreBattleMenu/StateReadyToBattle" );

         _battleButton.Active = true;
         _battleButton.Interactable = !IsForcedQuickBattle();
         _quickButton.Active = true;
         _cancelButton.Active = true;
         _cancelButton.Interactable = false;
         _readyButton.Active = false;

         _deploymentMenu.ClearTroops();
         PlaceTroops( BattleSide.Attacker, false );
         PlaceTroops( BattleSide.Defender, false );

         SetupGamepadBindings();

         StartTimer();
      }

      /// <summary>
      /// Fight against an empty AI commander. Only the attacking side can place. Withdrawal is
      /// blocked when the defending commander disables it, which also stops the countdown from
      /// cancelling the attack.
      /// </summary>
      void HandleHostilePlacementEnter()
      {
         _gridInteractive = true;

         _attackerTroopsContainer.gameObject.SetActive( false );
         _defenderTroopsContainer.gameObject.SetActive( false );

         _dragHintText.gameObject.SetActive( true );
         _dragHintText.HorizontalAlignment = Client.HorizontalAlignment.Left;

         _instructionsText.Text = _localizationHandler.GetText( "Adventure/PreBattleMenu/StateAttackerPlaceTroops" );

         _battleButton.Active = true;
         _battleButton.Interactable = !IsForcedQuickBattle();
         _quickButton.Active = true;
         _readyButton.Active = false;
         _cancelButton.Active = true;
         _cancelButton.Interactable = !_defendingCommander.DisablesWithdraw;

         _deploymentMenu.ClearTroops();

         PlaceTroops( BattleSide.Attacker, false );

         // Defending troops appear on the grid only with Reduced or Full scouting, with their
         // details hidden at Reduced.
         if ( _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Reduced || _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Full )
         {
            PlaceTroops( BattleSide.Defender, _scoutingDetailOnDefender.DetailLevel == ScoutingDetailLevel.Reduced );
         }

         _deploymentMenu.SetupNavigation( BattleSide.Attacker );

         SetupGamepadBindings();

         StartTimer();
      }

      void HandleNoneEnter()
      {
         _gridInteractive = false;
      }

      /// <summary>
      /// Unregisters first so that repeated state changes do not stack callbacks. Cancel is bound
      /// to the gamepad only while the button is both active and interactable.
      /// </summary>
      private void SetupGamepadBindings()
      {
         _inputManager.Unregister( this );

         if ( _cancelButton.Active && _cancelButton.Interactable )
         {
            _inputManager.AddInputCallback( InputLevel.Menu, InputActions.UI.Cancel, HandleCancelButton );
         }
      }

      /// <summary>
      /// CreateTroopsFor takes the opposite flag, so passing true here places the troops without
      /// their details.
      /// </summary>
      private void PlaceTroops( BattleSide side, bool hideDetails )
      {
         _deploymentMenu.CreateTroopsFor( side, !hideDetails );
      }

      /// <summary>
      /// Only advances the hot seat flow, from the attacking phase to the defending phase and then
      /// to both ready. In any other state it just stops the countdown.
      /// </summary>
      private void HandleReadyButton()
      {
         StopActiveTimer();

         if ( _stateMachine.CurrentStateType == PreBattleState.HotSeatAttackerPlacement )
         {
            _stateMachine.ChangeState( PreBattleState.HotSeatDefenderPlacement );
         }
         else if ( _stateMachine.CurrentStateType == PreBattleState.HotSeatDefenderPlacement )
         {
            _stateMachine.ChangeState( PreBattleState.HotSeatBothReady );
         }
      }

      /// <summary>
      /// Public so that other code can cancel. The order is: stop the countdown, tell listeners,
      /// play the sound, send CancelAttack for the commander pair, then close the screen.
      /// </summary>
      public void HandleCancelButton()
      {
         StopActiveTimer();

         OnPreBattleAction?.SafeInvoke( BattleType.Cancel );
         _soundManager.PostEvent( "Common_PreBattle_Cancel" );
         _adventureFacade.Commands.CancelAttack( _attackingCommander.Id, _defendingCommander.Id );
         Hide();
      }

      /// <summary>
      /// Quick battle sends no placements; it only informs listeners and closes the screen.
      /// </summary>
      private void HandleQuickButton()
      {
         StopActiveTimer();

         _soundManager.PostEvent( "Common_PreBattle_QuickBattle" );
         OnPreBattleAction?.SafeInvoke( BattleType.QuickBattle );
         Hide();
      }

      private void HandleBattleButton()
      {
         StopActiveTimer();

         // In multiplayer the placements are sent and the screen switches to a waiting view
         // without closing. HandleBattleInitiated or HandleAttackCancelled later closes it, and
         // OnPreBattleAction is not raised from here.
         if ( _stateMachine.CurrentStateType == PreBattleState.MultiplayerAttackerPlacement || _stateMachine.CurrentStateType == PreBattleState.MultiplayerDefenderPlacement )
         {
            StorePlacements();

            _mainContainer.SetActive( false );
            _multiplayerWaitContainer.SetActive( true );
         }
         else
         {
            // Hot seat and hostile flows send placements for every local human side, then raise
            // Manual and close.
            StorePlacements();
            OnPreBattleAction?.SafeInvoke( BattleType.Manual );
            Hide();
         }
      }

      /// <summary>
      /// The deployment menu reports whether the current layout is valid. An invalid layout
      /// disables Quick, Battle and Ready, and Battle also stays disabled while quick battles are
      /// forced.
      /// </summary>
      private void HandleDeploymentChange( OnChangedPayload payload )
      {
         _quickButton.Interactable = payload.IsValid;
         _battleButton.Interactable = payload.IsValid && !IsForcedQuickBattle();
         _readyButton.Interactable = payload.IsValid;
      }

      private void HandleDeploymentTroopHovered( OnTroopHoveredPayload payload )
      {
         // No troop, or a troop placed with hidden details, clears the tooltip details, so Reduced
         // scouting does not reveal stats on hover.
         var troopDetails = payload.Troop != null && !payload.DetailsAreHidden ? _adventureFacade.Troops.GetDetails( payload.Troop.Id ) : null;

         _tooltip.SetOverrideDetails( troopDetails );
      }

      /// <summary>
      /// Returns the detail level, the text key shown as the scouting source, and whether the
      /// commander's team is local. A local team always gets Full with an empty key.
      /// </summary>
      private ( ScoutingDetailLevel DetailLevel, string MainText, bool isLocal ) GetScoutingForCommander( ICommanderState commanderToScout, ITeamState teamThatIsScouting )
      {
         if ( _adventureFacade.Teams.GetIsLocal( commanderToScout.TeamId ) )
         {
            return (ScoutingDetailLevel.Full, string.Empty, true);
         }

         // A commander stored in a building is scouted at the building's centre point when its
         // location component can give one, and otherwise at the building's position.
         if ( commanderToScout.IsStoredInBuilding() )
         {
            var buildingId = commanderToScout.StoredBuildingId;
            var building = _adventureFacade.MapEntities.Get( buildingId );

            if ( building.TryGetComponent<ILocationComponent>( out var locationComponent ) && locationComponent.TryCalculateCenterPoint( out var center ) )
            {
               var detailState = _adventureFacade.CalculateScoutingDetailLevel( center, teamThatIsScouting );
               return (detailState.DetailLevel, detailState.TextKey, false);
            }

            var simplescoutingDetail = _adventureFacade.CalculateScoutingDetailLevel( building.Position, teamThatIsScouting );
            return (simplescoutingDetail.DetailLevel, simplescoutingDetail.TextKey, false);
         }

         var detailLevel = _adventureFacade.CalculateScoutingDetailLevel( commanderToScout.Position, teamThatIsScouting );
         return (detailLevel.DetailLevel, detailLevel.TextKey, false);
      }

      /// <summary>
      /// Sends a ready command with the grid placements for each side that is local and has no AI
      /// mode. In hot seat both sides are sent; in multiplayer only this client's side is.
      /// </summary>
      private void StorePlacements()
      {
         if ( _attackingTeam.AiMode == AiMode.None && _adventureFacade.Teams.GetIsLocal( _attackingTeam.Id ) )
         {
            _adventureFacade.Commands.SetAsReadyForBattle( _attackingCommander.Id, _deploymentMenu.AttackerPlacements );
         }

         if ( _defendingTeam.AiMode == AiMode.None && _adventureFacade.Teams.GetIsLocal( _defendingTeam.Id ) )
         {
            _adventureFacade.Commands.SetAsReadyForBattle( _defendingCommander.Id, _deploymentMenu.DefenderPlacements );
         }
      }

      /// <summary>
      /// NeutralArmies forces a quick battle when either team is neutral. Any other setting value
      /// throws ArgumentOutOfRangeException, which would break the state handlers and
      /// HandleDeploymentChange that call this.
      /// </summary>
      private bool IsForcedQuickBattle()
      {
         return _adventureFacade.MapSettings.ForceQuickbattles switch
         {
            ForceQuickBattleSetting.None => false,
            ForceQuickBattleSetting.NeutralArmies => _defendingTeam.GetIsNeutral() || _attackingTeam.GetIsNeutral(),
            ForceQuickBattleSetting.All => true,
            _ => throw new ArgumentOutOfRangeException( $"Force quick battle setting {_adventureFacade.MapSettings.ForceQuickbattles} not supported" )
         };
      }

      /// <summary>
      /// Placement phases of the screen. None is the idle state entered by Hide, in which grid
      /// interaction is off and TeamValidator refuses both sides.
      /// </summary>
      private enum PreBattleState
      {
         HostilePlacement = 0,
         HotSeatAttackerPlacement = 1,
         HotSeatDefenderPlacement = 2,
         HotSeatBothReady = 3,
         MultiplayerAttackerPlacement = 4,
         MultiplayerDefenderPlacement = 5,
         None = 6,
      }
   }
}
