/*
 * Runs the player's side of a battle as a state machine whose states decide what the cursor,
 * highlight, grid, path and spell-targeting helpers show. The constructor binds each State to
 * enter, update and exit handlers. Initialize subscribes to battle commands, menu events and HUD
 * signals, and each of these handlers forces a state change; Dispose removes the same
 * subscriptions. Each frame, Tick calls the subclass hook OnTick and then updates the state
 * machine, but only while the battle is active. Shared fields carry the hover tile, the inspect
 * targets and the move or attack orders from the code that sets them to the state handlers that
 * read them, so they must be set before the matching state is entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Sound;
using Fennelia.Utilities;
using QFSW.QC;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.TroopAbilities;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;
using int2 = Unity.Mathematics.int2;
using Time = UnityEngine.Time;
using Object = System.Object;
using Quaternion = UnityEngine.Quaternion;

namespace SongsOfConquest.Client.Battle.Controller
{
    /// <summary>
    /// Derived classes must supply OnTick and may override the virtual handlers; the
    /// IInitializable, IDisposable and ITickable interfaces let Zenject call Initialize, Dispose
    /// and Tick.
    /// </summary>
    public abstract class AbstractHumanBattleController : IInitializable, IDisposable, ITickable
    {
        /// <summary>
        /// Values run from 0 to 4 for ShowCurrentTroop through TroopAttack, then jump to 6 at
        /// SpellBookOpen, so MenuSystemOpen is 7 and ChoosingAbilityTarget is 12.
        /// </summary>
        public enum State
        {
            ShowCurrentTroop,
            InspectTroop,
            InspectTile,
            TroopMoveToPoint,
            TroopAttack,
            SpellBookOpen = 6,
            MenuSystemOpen,
            CastingSpell,
            InspectEntity,
            AbilityActivating,
            ShowAllEnemyInfluence,
            ChoosingAbilityTarget
        }

        /// <summary>
        /// Read by HandleTroopMoveToPointUpdate when a move ends: Explore returns to
        /// ShowCurrentTroop, Attack enters TroopAttack, and Invalid throws. Invalid is set on each
        /// new turn, after each attack and when a spell cast ends.
        /// </summary>
        protected enum MovementReason
        {
            Invalid = 0,
            Explore = 1,
            Attack = 2
        }

        /// <summary>
        /// Every State is registered in the constructor with an enter handler, plus optional update
        /// and exit handlers; Tick drives its Update.
        /// </summary>
        protected StateMachine<State> _stateMachine = new StateMachine<AbstractHumanBattleController.State>("HumanBattleController: Main", true);
        
        [Inject] protected readonly IClientBattleFacade _battleFacade;
        protected IClientBattleFacade CommonBattleFacade => _battleFacade;
        [Inject] protected readonly ICartographyConverter _converter;
        [Inject] protected readonly IInputManager _inputManager;
        /// <summary>
        /// While IsWaiting is true, HandleShowCurrentTroopUpdate skips both hover handling and the
        /// more-attacks countdown.
        /// </summary>
        [Inject] private ICommandWaiter _commandWaiter;
        [Inject] protected readonly ICameraLookup _camera;
        [Inject] private readonly IBattleViewManager _viewManager;
        [Inject] private readonly IMenuSystem _menuSystem;
        [Inject] private IBattleHUDNotificationManager _notificationManager;
        [Inject] protected readonly ISoundManager _soundManager;
        [Inject] protected readonly IBattleCursorManager _battleCursorManager;
        [Inject] protected readonly IBattleHighlightManager _battleHighlightManager;
        [Inject] protected readonly IBattleGridManager _battleGridManager;
        [Inject] protected readonly IBattleHudSignals _battleHudSignals;
        [Inject] protected readonly IHumanBattleSpellController _battleSpellController;
        [Inject] protected readonly IHumanBattleControllerUtility _controllerUtility;
        [Inject] protected readonly IBattleTooltipUtility _tooltipUtility;
        [Inject] protected readonly ISpecialEffectsManager _effectsManager;
        [Inject] protected readonly IGroundSpecialEffectMappings _specialEffectGroundMappings;
        [Inject] protected readonly IBattlePathManager _battlePathManager;
        [Inject] protected readonly ITroopAbilityUtility _abilityUtility;
        
        protected IBattleTroopState _currentTroopAtPosition;
        /// <summary>
        /// The tile passed to Commands.Attack when TroopAttack is entered; it stays (0,0) unless
        /// something sets it.
        /// </summary>
        protected Vector2Int _positionToAttack = Vector2Int.zero;
        /// <summary>
        /// ShowInspectDetails computes a melee approach tile only for a hovered troop found in this
        /// list.
        /// </summary>
        protected List<IBattleTroopState> _enemiesWithinMeleeReach = new List<IBattleTroopState>();
        protected List<IMapEntity> _mapEntitiesWithinMeleeReach = new List<IMapEntity>();
        protected IBattleTroopState _troopToInspect;
        protected int2 _tileToInspect;
        protected IMapEntity _entityToInspect;
        protected MovementReason _movementReason;
        protected Vector2Int _movementDestination;
        protected Vector2Int _currentHoverTile;
        /// <summary>
        /// HandleInspectTileEnter refuses InspectTile and falls back to ShowCurrentTroop unless
        /// this path is valid and fully traversable.
        /// </summary>
        protected Fennelia.Pathfinding.PathNode[] _pathToCurrentTile;
        /// <summary>
        /// Makes the troop overload of ShowInspectDetails a toggle: when this is true, a call
        /// clears the tooltip instead of showing it again.
        /// </summary>
        protected bool _showingInspectDetails;
        /// <summary>
        /// Counts down from one second after each ShowCurrentTroop entry; the more-attacks check
        /// runs on the frame it reaches zero or below.
        /// </summary>
        private float _canAttackAgainNotificationDelay;
        
        /// <summary>
        /// True from the move command until the troop view first reports
        /// MarchingTowardsDestination, so an Idling state seen before the march starts is not taken
        /// as arrival.
        /// </summary>
        private bool _moveAnimationWaitingToStart;
        /// <summary>
        /// Refreshed on each ShowCurrentTroop entry; HandleAttack, the move update and the
        /// notification check all read it.
        /// </summary>
        private IBattleTroopView _currentTroopView;
        private Action OnHoverTileChanged;
        /// <summary>
        /// The last hover tile that ShowCurrentTroop processed. It is reset to null on entry, so
        /// the first update always re-checks the tile even if the cursor has not moved.
        /// </summary>
        private Vector2Int? _cachedPosition;
        private GameObject _groundClickSoundObject;


        /// <summary>
        /// Created on first access and then reused. Unity's overloaded null check also recreates it
        /// if it was destroyed. It is moved to each clicked world point so the ground sound plays
        /// there.
        /// </summary>
        public GameObject GroundClickSoundObject
        {
            get
            {
                if (_groundClickSoundObject == null)
                {
                    _groundClickSoundObject = new GameObject("GroundClickSoundObject");
                }

                return _groundClickSoundObject;
            }
        }

        #region Жизненный цикл
        
        /// <summary>
        /// Registers every state before Initialize or Tick can run. TroopAttack, SpellBookOpen,
        /// MenuSystemOpen, AbilityActivating, ShowAllEnemyInfluence and ChoosingAbilityTarget have
        /// only an enter handler, so they stay put until an event changes the state. InspectTroop
        /// is the only state with an exit handler, which closes its tooltip.
        /// </summary>
        protected AbstractHumanBattleController()
        {
            _stateMachine.RegisterState(State.ShowCurrentTroop, HandleShowCurrentTroopEnter, HandleShowCurrentTroopUpdate);
            _stateMachine.RegisterState(State.InspectTroop, HandleInspectTroopEnter, HandleInspectTroopUpdate, HandleInspectTroopExit);
            _stateMachine.RegisterState(State.InspectTile, HandleInspectTileEnter, HandleInspectTileUpdate);
            _stateMachine.RegisterState(State.TroopMoveToPoint, HandleTroopMoveToPointEnter, HandleTroopMoveToPointUpdate);
            _stateMachine.RegisterState(State.TroopAttack, HandleTroopAttackEnter);
            _stateMachine.RegisterState(State.SpellBookOpen, HandleSpellBookOpenEnter);
            _stateMachine.RegisterState(State.MenuSystemOpen, HandleMenuSystemOpenEnter);
            _stateMachine.RegisterState(State.CastingSpell, HandleCastingSpellEnter, HandleCastingSpellUpdate);
            _stateMachine.RegisterState(State.InspectEntity, HandleInspectEntityEnter, HandleInspectEntityUpdate);
            _stateMachine.RegisterState(State.AbilityActivating, HandleAbilityActivating);
            _stateMachine.RegisterState(State.ShowAllEnemyInfluence, HandleShowAllEnemyInfluenceEnter);
            _stateMachine.RegisterState(State.ChoosingAbilityTarget, HandleChoosingAbilityTargetEnter);
        }

        /// <summary>
        /// Registers for button polling at the BattleController input level and subscribes the
        /// handlers. Every subscription here has a matching removal in Dispose, so adding one here
        /// needs a removal there as well, or the facade and signals keep calling a disposed
        /// controller.
        /// </summary>
        public virtual void Initialize()
        {
            _inputManager.RegisterAsButtonPoller(this, InputLevel.BattleController);
            _battleFacade.Commands.OnNewTurn += HandleNewTurn;
            _battleFacade.Commands.OnBeginBattle += HandleBeginBattle;
            _battleFacade.Commands.OnAttack += HandleAttack;
            _battleFacade.Commands.OnTroopAbilityActivationBegun += HandleAbilityActivationBegun;
            _menuSystem.OnMenuOpen += RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed += RegisterMenuSystemClosed;
            _battleHudSignals.OnSpellbookOpen += HandleSpellbookOpened;
            _battleHudSignals.OnSpellbookClosed += HandleSpellbookClosed;
            _battleHudSignals.OnBeginCast += HandleSpellCastBegin;
            _battleHudSignals.OnSpellbookCancelCast += HandleSpellCastCancelled;
            _battleHudSignals.OnBeginAbilityTargeting += HandleBeginAbilityTargeting;
            _battleHudSignals.OnEndAbilityTargeting += HandleEndAbilityTargeting;
        }

        public virtual void Dispose()
        {
            _inputManager.Unregister(this);
            _battleFacade.Commands.OnNewTurn -= HandleNewTurn;
            _battleFacade.Commands.OnBeginBattle -= HandleBeginBattle;
            _battleFacade.Commands.OnAttack -= HandleAttack;
            _battleFacade.Commands.OnTroopAbilityActivationBegun -= HandleAbilityActivationBegun;
            _menuSystem.OnMenuOpen -= RegisterMenuSystemOpened;
            _menuSystem.OnMenuClosed -= RegisterMenuSystemClosed;
            _battleHudSignals.OnSpellbookOpen -= HandleSpellbookOpened;
            _battleHudSignals.OnSpellbookClosed -= HandleSpellbookClosed;
            _battleHudSignals.OnBeginCast -= HandleSpellCastBegin;
            _battleHudSignals.OnSpellbookCancelCast -= HandleSpellCastCancelled;
            _battleHudSignals.OnBeginAbilityTargeting -= HandleBeginAbilityTargeting;
            _battleHudSignals.OnEndAbilityTargeting -= HandleEndAbilityTargeting;
        }

        /// <summary>
        /// Nothing runs while no battle is active, OnTick included. OnTick runs before the state
        /// update, so any field it writes, such as the hover tile, is already current when the
        /// state's handler reads it in the same frame.
        /// </summary>
        public void Tick()
        {
            if (!_battleFacade.IsBattleActive)
            {
                return;
            }

            OnTick();
            _stateMachine.Update();
        }

        /// <summary>
        /// Per-frame hook for derived classes; it is called only during an active battle and always
        /// before the state machine update.
        /// </summary>
        protected abstract void OnTick();


        #endregion

        #region Другое

        /// <summary>
        /// Puts the cursor, highlight, grid and path helpers into their CurrentTroop modes and
        /// turns spell targeting off. It runs on entering ShowCurrentTroop and whenever the hovered
        /// tile holds neither a troop nor an attackable entity.
        /// </summary>
        protected void RefreshForCurrentTroop()
        {
            _battleCursorManager.SetState(BattleCursorManager.State.CurrentTroop);
            _battleHighlightManager.SetState(BattleHighlightManager.State.CurrentTroop);
            _battleGridManager.SetState(BattleGridManager.State.CurrentTroop);
            _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
            _battlePathManager.SetState(BattlePathManager.State.CurrentTroop);
        }

        /// <summary>
        /// A null troop does nothing, and an open tooltip is closed instead of reopened. Otherwise
        /// the attacking tile shown is the current troop's own tile if it can attack at range. If
        /// not, and the hovered troop is in the melee-reach list, it is the last node of the path
        /// to the first melee attack position; in any other case it is null. For example, a melee
        /// troop whose approach path ends at (5,4) shows (5,4).
        /// </summary>
        protected void ShowInspectDetails(IBattleTroopState troop)
        {
            if (troop == null)
            {
                return;
            }
            
            if (_showingInspectDetails)
            {
                ClearInspectTooltips();
                return;
            }
            
            var currentTroop = _battleFacade.Troops.Current;

            Vector2Int? positionToAttack = null;

            // Ranged ability is checked first, so a troop that can shoot never gets a melee
            // approach tile.
            if (currentTroop.GetCanAttackRanged())
            {
                positionToAttack = currentTroop.Position;
            }
            else if (_enemiesWithinMeleeReach != null && _enemiesWithinMeleeReach.Contains(troop))
            {
                var path = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(currentTroop, troop.Position).ToArray();

                // An empty path leaves the position null, because calling Last on an empty array
                // would throw.
                if (path.Length != 0)
                {
                    positionToAttack = path.Last().point.ToVector2Int();
                }
            }

            _tooltipUtility.ShowSpecific(_tooltipUtility.GetInspectTroopDetails(troop, positionToAttack), troop.Position);
            _showingInspectDetails = true;
        }

        /// <summary>
        /// Entity overload: it shows health only when the entity has a health component, but it
        /// sets the shown flag either way. Unlike the troop overload, it does not check the flag
        /// first, so a repeated call shows the tooltip again instead of closing it.
        /// </summary>
        protected void ShowInspectDetails()
        {
            var health = _entityToInspect.GetComponent<IHealthComponent>();
            if (health != null)
            {
                _tooltipUtility.ShowSpecific(new BattleEntityDetails
                {
                    HealthLeft = health.HealthLeft,
                    HealthMax = health.MaxHealth.GetValue()
                }, _entityToInspect.Position);
            }

            _showingInspectDetails = true;
        }

        /// <summary>
        /// Cancel does something only while choosing an ability target. It raises
        /// OnEndAbilityTargeting with false, which reaches HandleEndAbilityTargeting through the
        /// subscription in Initialize and returns to ShowCurrentTroop.
        /// </summary>
        protected void HandleCancelInputCallback()
        {
            if (_stateMachine.CurrentStateType == State.ChoosingAbilityTarget)
            {
                _battleHudSignals.OnEndAbilityTargeting.SafeInvoke(false);
            }
        }

        /// <summary>
        /// Keeps _showingInspectDetails in step with the tooltip so that the next troop inspect
        /// opens it rather than closing it.
        /// </summary>
        protected void ClearInspectTooltips()
        {
            _tooltipUtility.ClearSpecific();
            _showingInspectDetails = false;
        }

        /// <summary>
        /// Casts a ray from the brain camera through the screen point, and nothing plays if it
        /// misses. On a hit, the world point becomes a tile, and that tile's ground keys pick both
        /// the sound switch and the visual effect. The sound object is moved before the switch and
        /// event are posted, so the click sounds at the clicked spot.
        /// </summary>
        protected void PlayClickOnGroundSpecialEffect(Vector2 screenPos)
        {
            if (_converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f)),
                out var worldPos))
            {
                Vector2Int point = _converter.WorldToPoint(worldPos).ToVector2Int();
                string soundEffect = _battleFacade.Level.GetGroundSpecialEffectKey(point);
                GroundClickSoundObject.transform.position = worldPos;
                
                var soundKey = _battleFacade.Level.GetGroundSoundKey(point);
                _soundManager.SetSwitch("GroundType", soundKey, GroundClickSoundObject);
                _soundManager.PostEvent("Battle_ClickOnGround", GroundClickSoundObject);

                _effectsManager.Apply((ushort)_specialEffectGroundMappings.GetBattleEffect(soundEffect),
                    new WorldPositionSpecialEffectTarget(worldPos));
            }
        }

        #endregion
    
        #region События на уровне AbstractHumanBattleController

        /// <summary>
        /// Clears the current troop reference and sets the hover tile to (0,0); with
        /// _cachedPosition reset on entry, the next update re-checks that tile. It then enters
        /// ShowCurrentTroop and cancels any cast, which changes to ShowCurrentTroop again. For a
        /// non-local team that is not human-controlled, every overlay helper is then switched off,
        /// overriding the CurrentTroop modes.
        /// </summary>
        protected virtual void HandleNewTurn(OnNewTurnPayload payload)
        {
            _currentTroopAtPosition = null;
            _currentHoverTile = Vector2Int.zero;
  
            _stateMachine.ChangeState(State.ShowCurrentTroop);
            _movementReason = MovementReason.Invalid;
            HandleSpellCastCancelled();

            if (!_battleFacade.Teams.IsCurrentLocal && _battleFacade.Teams.Current.AiMode != AiMode.Human)
            {
                _battleCursorManager.SetState(BattleCursorManager.State.None);
                _battleHighlightManager.SetState(BattleHighlightManager.State.None);
                _battleGridManager.SetState(BattleGridManager.State.None);
                _battlePathManager.SetState(BattlePathManager.State.None);
                _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
            }
        }

        private void HandleBeginBattle()
        {
            _stateMachine.ChangeState(State.ShowCurrentTroop);
        }

        /// <summary>
        /// Reacts only to attacks by the troop whose view is cached. With no cached view the
        /// null-conditional gives null, which never equals an id.
        /// </summary>
        private void HandleAttack(OnAttackPayload payload)
        {
            if (payload.AttackerId == _currentTroopView?.TroopState.Id)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }
        
        /// <summary>
        /// Plays the ability's sound on the acting troop's view object, then enters
        /// AbilityActivating, which switches every overlay off.
        /// </summary>
        private void HandleAbilityActivationBegun(int troopId, TroopAbilityType type, Vector2Int? a)
        {
            ITroopAbilityDefinition def = _abilityUtility.GetAbilityDefinition(troopId);
            IBattleTroopView view = _viewManager.GetTroopView(troopId);

            _soundManager.PostEvent(def.SoundKey, view.WorldTransform.MonoTransform.gameObject);

            _stateMachine.ChangeState(State.AbilityActivating);
        }
        
        private void RegisterMenuSystemOpened()
        {
            _stateMachine.ChangeState(State.MenuSystemOpen);
        }

        /// <summary>
        /// Closing any menu returns to ShowCurrentTroop, whatever state was active before the menu
        /// opened.
        /// </summary>
        private void RegisterMenuSystemClosed()
        {
            _stateMachine.ChangeState(State.ShowCurrentTroop);
        }

        private void HandleSpellbookOpened()
        {
            _stateMachine.ChangeState(State.SpellBookOpen);
        }

        /// <summary>
        /// If the state has already moved on, for example to CastingSpell, closing the spellbook
        /// leaves it alone.
        /// </summary>
        private void HandleSpellbookClosed()
        {
            if (_stateMachine.CurrentStateType == State.SpellBookOpen)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// The spell controller is told before the state change. If its state were still None,
        /// HandleCastingSpellUpdate would send the machine back to ShowCurrentTroop on the next
        /// tick.
        /// </summary>
        protected virtual void HandleSpellCastBegin(ISpellDefinition definition)
        {
            _battleSpellController.HandleSpellCastBegin(definition);
            _stateMachine.ChangeState(State.CastingSpell);
        }

        private void HandleSpellCastCancelled()
        {
            _battleSpellController.HandleSpellCastCancelled();
            _stateMachine.ChangeState(State.ShowCurrentTroop);
        }

        private void HandleBeginAbilityTargeting(TroopAbilityTargeting targeting)
        {
            _stateMachine.ChangeState(State.ChoosingAbilityTarget);
        }
        
        /// <summary>
        /// Removes this controller's AbilityTargeting input registration. A used ability leaves the
        /// state unchanged; an unused one returns to ShowCurrentTroop.
        /// </summary>
        private void HandleEndAbilityTargeting(bool wasUsed)
        {
            _inputManager.Unregister(this, InputLevel.AbilityTargeting);

            if (!wasUsed)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        #endregion
        
        #region StateMachine События

        /// <summary>
        /// Caches the current troop's view, forces a hover re-check, restores the current-troop
        /// overlays, closes any tooltip and restarts the one-second notification delay.
        /// </summary>
        private void HandleShowCurrentTroopEnter()
        {
            _currentTroopView = _viewManager.GetTroopView(_battleFacade.Troops.Current.Id);
            _cachedPosition = null;

            RefreshForCurrentTroop();

            ClearInspectTooltips();
            _canAttackAgainNotificationDelay = 1f;
        }

        private void HandleShowCurrentTroopUpdate()
        {
            if (_commandWaiter.IsWaiting)
            {
                return;
            }

            // Each hovered tile is handled once. A troop on the tile takes priority over an
            // entity, and an entity qualifies only if it has both a health and an attackable
            // component. For example, hovering a troop enters InspectTroop, while moving to an
            // empty tile restores the current-troop overlays.
            if (_cachedPosition != _currentHoverTile)
            {
                _cachedPosition = _currentHoverTile;
                
                var troop = _controllerUtility.GetTroopAtTile(_currentHoverTile);

                if (troop != null)
                {
                    _troopToInspect = troop;
                    _stateMachine.ChangeState(State.InspectTroop);
                    return;
                }

                var entity = _controllerUtility.GetMapEntityAtTile(_currentHoverTile);

                if (entity != null && entity.HasComponent<IHealthComponent>() &&
                    entity.HasComponent<IBattleAttackableComponent>())
                {
                    _entityToInspect = entity;
                    _stateMachine.ChangeState(State.InspectEntity);
                    return;
                }

                RefreshForCurrentTroop();
            }

            // The check runs once, on the frame the delay runs out, and re-entering this state
            // restarts it. The notification shows only if the current troop has already attacked
            // and still has an attackable enemy or map entity from where it stands.
            if (_canAttackAgainNotificationDelay > 0)
            {
                _canAttackAgainNotificationDelay -= Time.deltaTime;

                if (_canAttackAgainNotificationDelay <= 0 && _currentTroopView != null &&
                    _currentTroopView.TroopState.AttacksMade > 0)
                {
                    if (_battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(_currentTroopView.TroopState)
                            .Count() > 0 || _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(
                            _currentTroopView.TroopState).Count() > 0)
                    {
                        _notificationManager.ShowAtTroop(_battleFacade.Troops.Current.Id,
                            AbstractSpecialEffectBehaviour.CharacterEffectNode.NotificationTopRight,
                            "Battle/Notifications/MoreAttacksAvailable");
                    }
                }
            }
        }

        /// <summary>
        /// Highlight and grid show the inspected troop for every team. Cursor, path and inspect
        /// sound are set only when the current team is local and human-controlled.
        /// </summary>
        private void HandleInspectTroopEnter()
        {
            _showingInspectDetails = false;

            _battleHighlightManager.SetState(BattleHighlightManager.State.InspectTroop);
            _battleGridManager.SetInspectedTroop(_troopToInspect);
            _battleGridManager.SetState(BattleGridManager.State.InspectTroop);

            if (!_battleFacade.Teams.IsCurrentLocal ||
                (_battleFacade.Teams.IsCurrentLocal && _battleFacade.Teams.Current.AiMode != AiMode.Human))
            {
                return;
            }

            _battleCursorManager.SetState(BattleCursorManager.State.InspectTroop);
            _battlePathManager.SetState(BattlePathManager.State.InspectTroop);
            _soundManager.PostEvent("Common_InspectTroop");
        }

        /// <summary>
        /// Leaves as soon as the troop that the current team's lookup finds at the hover tile is no
        /// longer the inspected one.
        /// </summary>
        private void HandleInspectTroopUpdate()
        {
            if (_battleFacade.Troops.GetAtPoint(_battleFacade.Teams.Current.Id, _currentHoverTile) !=
                _troopToInspect)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        private void HandleInspectTroopExit()
        {
            ClearInspectTooltips();
        }

        /// <summary>
        /// An invalid or partly blocked path never reaches InspectTile. The highlight is set for
        /// every team, while the cursor, grid and path change only for a local human team.
        /// </summary>
        private void HandleInspectTileEnter()
        {
            if (!_pathToCurrentTile.GetIsValid() || !_pathToCurrentTile.IsFullyTraversable())
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
                return;
            }

            _battleHighlightManager.SetState(BattleHighlightManager.State.InspectTile);

            if (!_battleFacade.Teams.IsCurrentLocal ||
                (_battleFacade.Teams.IsCurrentLocal && _battleFacade.Teams.Current.AiMode != AiMode.Human))
            {
                return;
            }

            _battleCursorManager.SetState(BattleCursorManager.State.InspectTile);
            _battleGridManager.SetState(BattleGridManager.State.InspectTile);
            _battlePathManager.SetState(BattlePathManager.State.InspectTile);
        }

        /// <summary>
        /// Compared as int2 because _tileToInspect is stored in that form.
        /// </summary>
        private void HandleInspectTileUpdate()
        {
            if (!_currentHoverTile.ToInt2().Equals(_tileToInspect))
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// Sends the move command and hides the overlays. _movementDestination and _movementReason
        /// must already be set, because the update throws if the move ends with Invalid.
        /// </summary>
        private void HandleTroopMoveToPointEnter()
        {
            _moveAnimationWaitingToStart = true;
            _battleFacade.Commands.Move(_battleFacade.Troops.Current.Id, _movementDestination);
            _battlePathManager.SetCurrentTroopIsMoving(_movementDestination);
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
        }

        /// <summary>
        /// The waiting flag is cleared on the first frame the view reports
        /// MarchingTowardsDestination and is never set again here. Trace: the command is sent,
        /// Idling (still waiting), Marching (flag cleared), then Idling or Influencing counts as
        /// arrival and picks the follow-up state.
        /// </summary>
        private void HandleTroopMoveToPointUpdate()
        {
            if (_currentTroopView == null)
            {
                return;
            }

            _moveAnimationWaitingToStart &=
                _currentTroopView.LatestViewState != BattleTroopViewStateType.MarchingTowardsDestination;

            if (!_moveAnimationWaitingToStart && (_currentTroopView.LatestViewState == BattleTroopViewStateType.Idling ||
                                                  _currentTroopView.LatestViewState ==
                                                  BattleTroopViewStateType.Influencing))
            {
                switch (_movementReason)
                {
                    case MovementReason.Explore:
                        _stateMachine.ChangeState(State.ShowCurrentTroop);
                        break;
                    case MovementReason.Attack:
                        _stateMachine.ChangeState(State.TroopAttack);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Sends the current troop's attack at _positionToAttack and clears the movement reason, so
        /// the next move must set it again. The overlays stay off until HandleAttack or a new turn
        /// returns to ShowCurrentTroop.
        /// </summary>
        private void HandleTroopAttackEnter()
        {
            _battleFacade.Commands.Attack(_battleFacade.Troops.Current.Id, _positionToAttack);
            _movementReason = MovementReason.Invalid;
            _battlePathManager.SetState(BattlePathManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
        }

        /// <summary>
        /// Only the highlight and spell targeting change; the cursor, grid and path keep their
        /// previous modes.
        /// </summary>
        private void HandleSpellBookOpenEnter()
        {
            _battleHighlightManager.SetState(BattleHighlightManager.State.SpellbookOpened);
            _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
        }

        private void HandleMenuSystemOpenEnter()
        {
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battlePathManager.SetState(BattlePathManager.State.None);
            _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
        }

        private void HandleCastingSpellEnter()
        {
            _battlePathManager.SetState(BattlePathManager.State.CastingSpell);
        }

        /// <summary>
        /// Leaves casting once the spell controller reports None, and clears the movement reason on
        /// the way out.
        /// </summary>
        private void HandleCastingSpellUpdate()
        {
            if (_battleSpellController.CurrentState == AbstractHumanBattleSpellController.State.None)
            {
                _movementReason = MovementReason.Invalid;
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// Falls back to ShowCurrentTroop when the current team's lookup finds no entity at the
        /// hover tile. Otherwise it uses the InspectTile cursor with entity-specific highlight,
        /// grid and path modes.
        /// </summary>
        private void HandleInspectEntityEnter()
        {
            _showingInspectDetails = false;

            if (!_battleFacade.MapEntities.ExistsAt(_battleFacade.Teams.Current.Id, _currentHoverTile))
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
                return;
            }

            _battleCursorManager.SetState(BattleCursorManager.State.InspectTile);
            _battleHighlightManager.SetState(BattleHighlightManager.State.InspectEntity);
            _battleGridManager.SetState(BattleGridManager.State.InspectEntity);
            _battlePathManager.SetState(BattlePathManager.State.InspectEntity);
            _soundManager.PostEvent("Common_InspectEntity");
        }

        /// <summary>
        /// Leaves when the entity at the hover tile differs from the inspected one.
        /// </summary>
        private void HandleInspectEntityUpdate()
        {
            if (_battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id,
                    _currentHoverTile) != _entityToInspect)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// Switches every overlay helper off, just as MenuSystemOpen does, while the ability plays
        /// out.
        /// </summary>
        private void HandleAbilityActivating()
        {
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battleSpellController.SetState(AbstractHumanBattleSpellController.State.None);
            _battlePathManager.SetState(BattlePathManager.State.None);
        }

        protected virtual void HandleShowAllEnemyInfluenceEnter()
        {
            _battleGridManager.SetState(BattleGridManager.State.ShowAllEnemyInfluence);
        }

        /// <summary>
        /// Only the grid, cursor and path change here; the highlight and spell controller keep
        /// their current modes.
        /// </summary>
        protected virtual void HandleChoosingAbilityTargetEnter()
        {
            _battleGridManager.SetState(BattleGridManager.State.ChoosingAbilityTarget);
            _battleCursorManager.SetState(BattleCursorManager.State.ChoosingAbilityTarget);
            _battlePathManager.SetState(BattlePathManager.State.None);
        }
        
        #endregion
    }
}
