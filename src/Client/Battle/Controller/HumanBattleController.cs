/*
 * Runs the human player's side of a battle as a state machine driven each frame by Tick. Battle
 * commands, menu, spellbook and ability-targeting events switch its state. The active input module
 * writes the hovered tile and pending move or attack through the facade properties. The update
 * handlers react to that hover tile by switching between showing the current troop and inspecting
 * troops, tiles or entities. Entering each state sets the cursor, highlight, grid, path and
 * spell-overlay managers to match it. Move and attack states issue commands and wait for the troop
 * view or attack event before returning to ShowCurrentTroop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using Fennelia.Cartography;
using Fennelia.GameConfig;
using Fennelia.GridNS;
using Fennelia.Pathfinding;
using Fennelia.Sound;
using Fennelia.TilemapRendererNS._2dRenderer;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.Actions.Providers;
using SongsOfConquest.Client.Battle.Command;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.Battle.View.AI;
using SongsOfConquest.Client.Battle.View.Entity;
using SongsOfConquest.Client.Battle.View.Tile;
using SongsOfConquest.Client.Battle.View.Troop.Abilities;
using SongsOfConquest.Client.Character;

using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Sound;
using SongsOfConquest.Client.Ui;
using SongsOfConquest.Client.Ui.StringFormatter;
using SongsOfConquest.Client.View;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Ability;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Level;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Common.Troop;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Battle.Controller
{
    public class HumanBattleController : IInitializable, IDisposable, ITickable, IHumanBattleControllerFacade
    {
        /// <summary>
        /// The states of the main state machine; each one is registered in the constructor with its
        /// enter handler and, for some, update and exit handlers.
        /// </summary>
        public enum State
        {
            ShowCurrentTroop = 0,
            InspectTroop = 1,
            InspectTile = 2,
            TroopMoveToPoint = 3,
            TroopAttack = 4,
            SpellBookOpen = 6,
            MenuSystemOpen = 7,
            CastingSpell = 8,
            InspectEntity = 9,
            AbilityActivating = 10,
            ShowAllEnemyInfluence = 11,
            ChoosingAbilityTarget = 12
        }

        /// <summary>
        /// Services injected by Zenject; the input modules below receive most of the same services
        /// through their own injected fields.
        /// </summary>
        [Inject] protected readonly IClientBattleFacade _battleFacade;
        [Inject] protected readonly ICartographyConverter _converter;
        [Inject] protected readonly IInputManager _inputManager;
        [Inject] protected readonly ICameraLookup _camera;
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
        [Inject] private ICommandWaiter _commandWaiter;
        [Inject] private readonly IBattleViewManager _viewManager;
        [Inject] private readonly IMenuSystem _menuSystem;
        [Inject] private IBattleHUDNotificationManager _notificationManager;
        [Inject] private readonly GamepadHumanBattleControllerModule _gamepadInputModule;
        [Inject] private readonly MouseKeyboardHumanBattleControllerModule _mouseKeyboardInputModule;
        [Inject] private readonly IBattleAttackPreviewHandler _battleAttackPreviewHandler;

        /// <summary>
        /// These explicit facade properties let the input modules read and write the controller's
        /// private fields, which the state handlers then act on during Tick.
        /// </summary>
        StateMachine<State> IHumanBattleControllerFacade.StateMachine
        {
            get => _stateMachine;
            set => _stateMachine = value;
        }
        Vector2Int IHumanBattleControllerFacade.CurrentHoverTile
        {
            get => _currentHoverTile;
            set => _currentHoverTile = value;
        }
        IBattleTroopState IHumanBattleControllerFacade.CurrentTroopAtPosition
        {
            get => _currentTroopAtPosition;
            set => _currentTroopAtPosition = value;
        }
        IBattleTroopState IHumanBattleControllerFacade.TroopToInspect
        {
            get => _troopToInspect;
            set => _troopToInspect = value;
        }
        int2 IHumanBattleControllerFacade.TileToInspect
        {
            get => _tileToInspect;
            set => _tileToInspect = value;
        }
        IMapEntity IHumanBattleControllerFacade.EntityToInspect
        {
            get => _entityToInspect;
            set => _entityToInspect = value;
        }
        MovementReason IHumanBattleControllerFacade.MovementReason
        {
            get => _movementReason;
            set => _movementReason = value;
        }
        Vector2Int IHumanBattleControllerFacade.MovementDestination
        {
            get => _movementDestination;
            set => _movementDestination = value;
        }
        Vector2Int IHumanBattleControllerFacade.PositionToAttack
        {
            get => _positionToAttack;
            set => _positionToAttack = value;
        }
        List<IBattleTroopState> IHumanBattleControllerFacade.EnemiesWithinMeleeReach { 
            get => _enemiesWithinMeleeReach;
            set => _enemiesWithinMeleeReach = value;
        }
        List<IMapEntity> IHumanBattleControllerFacade.MapEntitiesWithinMeleeReach { 
            get => _mapEntitiesWithinMeleeReach;
            set => _mapEntitiesWithinMeleeReach = value;
        }
        PathNode[] IHumanBattleControllerFacade.PathToCurrentTile { 
            get => _pathToCurrentTile;
            set => _pathToCurrentTile = value;
        }
        bool IHumanBattleControllerFacade.ShowingInspectDetails { 
            get => _showingInspectDetails;
            set => _showingInspectDetails = value;
        }

        /// <summary>
        /// Starts in no registered state until an event such as begin battle or new turn calls
        /// ChangeState.
        /// </summary>
        private StateMachine<State> _stateMachine = new("HumanBattleController: Main", true);

        /// <summary>
        /// Target tile for TroopAttack; MoveOrAttack writes it for every click, including plain
        /// moves, and HandleTroopAttackEnter reads it.
        /// </summary>
        private Vector2Int _positionToAttack = Vector2Int.zero;
        private List<IBattleTroopState> _enemiesWithinMeleeReach = new();
        private List<IMapEntity> _mapEntitiesWithinMeleeReach = new();

        /// <summary>
        /// States without an update handler, such as TroopAttack or AbilityActivating, stay put
        /// until an event handler changes state. InspectTroop is the only state with an exit
        /// handler.
        /// </summary>
        protected HumanBattleController()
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
        /// Subscribes to battle, menu and HUD events and hands both input modules this controller
        /// before their Initialize runs, so Controller is set when they initialise.
        /// </summary>
        public virtual void Initialize()
        {
            _inputManager.OnControlsChanged += RefreshInputModule;
            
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

            _gamepadInputModule.Controller = this;
            _mouseKeyboardInputModule.Controller = this;
            _gamepadInputModule.Initialize();
            _mouseKeyboardInputModule.Initialize();
            
            // Chooses the module for the current input mode but keeps it inactive;
            // HandleBeginBattle activates it once the battle starts.
            RefreshInputModule(false);
        }

        private AbstractInputModule _currentInputModule;

        /// <summary>
        /// Deactivates the current module before disposing both modules, then removes every
        /// subscription made in Initialize.
        /// </summary>
        public virtual void Dispose()
        {
            _currentInputModule?.SetActive(false);
            _currentInputModule = null;
            
            _mouseKeyboardInputModule.Dispose();
            _gamepadInputModule.Dispose();

            _inputManager.Unregister(this);
            _inputManager.OnControlsChanged -= RefreshInputModule;
            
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
        /// Bound to OnControlsChanged, so a control switch during battle makes the newly chosen
        /// module active at once.
        /// </summary>
        private void RefreshInputModule()
        {
            RefreshInputModule(true);
        }

        /// <summary>
        /// Any mode other than Gamepad selects mouse and keyboard. When the chosen module is
        /// already current, this returns early and leaves its active flag unchanged.
        /// </summary>
        private void RefreshInputModule(bool setNewAsActive)
        {
            AbstractInputModule newInputModule = _inputManager.CurrentInputMode != InputMode.Gamepad
                ? _mouseKeyboardInputModule
                : _gamepadInputModule;
            
            if (_currentInputModule == newInputModule) return;
            
            _currentInputModule?.SetActive(false);
            _currentInputModule = newInputModule;
            _currentInputModule.SetActive(setNewAsActive);
        }

        /// <summary>
        /// Nothing runs while no battle is active. The input module ticks before the state machine,
        /// so a hover tile set this frame is seen by the same frame's state update.
        /// _currentInputModule is assigned in Initialize, which must run first.
        /// </summary>
        public void Tick()
        {
            if (!_battleFacade.IsBattleActive) return;
            
            _currentInputModule.OnTick();
            
            _stateMachine.Update();
        }


        /// <summary>
        /// Puts all five overlay managers into their current-troop view; used on entering
        /// ShowCurrentTroop and when the hovered tile holds nothing to inspect.
        /// </summary>
        protected void RefreshForCurrentTroop()
        {
            _battleCursorManager.SetState(BattleCursorManager.State.CurrentTroop);
            _battleHighlightManager.SetState(BattleHighlightManager.State.CurrentTroop);
            _battleGridManager.SetState(BattleGridManager.State.CurrentTroop);
            _battleSpellController.SetState(HumanBattleSpellController.State.None);
            _battlePathManager.SetState(BattlePathManager.State.CurrentTroop);
        }

        /// <summary>
        /// Works as a toggle: when details are already shown, a second call only clears them. A
        /// null troop is ignored.
        /// </summary>
        void IHumanBattleControllerFacade.ShowInspectDetails(IBattleTroopState troop)
        {
            if (troop is null) return;
            if (_showingInspectDetails)
            {
                ClearInspectTooltips();
                return;
            }

            // The tooltip is given the tile the current troop would attack from. A ranged attacker
            // uses its own position. A melee attacker with the troop in reach uses the last node
            // of the path to the first melee attack position. Otherwise the position stays null.
            IBattleTroopState currentTroop = _battleFacade.Troops.Current;
            Vector2Int? attackPosition = null;
            if (currentTroop.GetCanAttackRanged())
            {
                attackPosition = currentTroop.Position;
            }
            else if (_enemiesWithinMeleeReach != null && _enemiesWithinMeleeReach.Contains(troop))
            {
                PathNode[] meleePath = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(currentTroop, troop.Position).ToArray();
                if (meleePath.Length > 0)
                {
                    attackPosition = meleePath.Last().point.ToVector2Int();
                }
            }

            _tooltipUtility.ShowSpecific(
                _tooltipUtility.GetInspectTroopDetails(troop, attackPosition), 
                troop.Position
            );
            _showingInspectDetails = true;
            // The attack preview is hidden so it does not overlap the details tooltip.
            _battleAttackPreviewHandler.Hide();
        }
        
        /// <summary>
        /// Inspects _entityToInspect, which must already be set, as HandleShowCurrentTroopUpdate
        /// does. A tooltip is shown only when the entity has a health component, yet the flag is
        /// set either way, so the next toggle check treats details as shown.
        /// </summary>
        void IHumanBattleControllerFacade.ShowInspectDetails()
        {
            if (_entityToInspect.GetComponent<IHealthComponent>() is { } health)
            {
                _tooltipUtility.ShowSpecific(
                    new BattleEntityDetails() { HealthLeft = health.HealthLeft, HealthMax = health.MaxHealth.GetValue() }, 
                    _entityToInspect.Position
                );
            }
            _showingInspectDetails = true;
        }

        /// <summary>
        /// Note: Some input sequences might have cleared the hover specific entry 
        /// before clearing the inspect entry. It's because of that we should clear individually instead of a complete Clear.
        /// </summary>
        public void ClearInspectTooltips()
        {
            // Called on entering ShowCurrentTroop and on leaving InspectTroop, so inspect details
            // never outlive the inspection.
            _tooltipUtility.ClearSpecific();
            _showingInspectDetails = false;
        }

        /// <summary>
        /// Created on first use and reused as the position from which ground-click sounds play.
        /// </summary>
        private GameObject _groundClickSoundObject;

        public GameObject GroundClickSoundObject
        {
            get
            {
                // Unity's overloaded == also treats a destroyed GameObject as null, so a destroyed
                // object is recreated here.
                if (_groundClickSoundObject == null)
                {
                    _groundClickSoundObject = new GameObject("GroundClickSoundObject");
                }

                return _groundClickSoundObject;
            }
        }
        
        /// <summary>
        /// Casts a ray from the screen position through the brain camera. When it hits the map, the
        /// ground type of the tile under the hit picks both the sound and the visual effect. A miss
        /// does nothing.
        /// </summary>
        public void PlayClickOnGroundSpecialEffect(Vector2 screenPos)
        {
            var ray = _camera.GetBrainCamera().ScreenPointToRay(new Vector3(screenPos.x, screenPos.y));

            if (_converter.Raycast(ray, out float3 worldPosition))
            {
                var pos = _converter.WorldToPoint(worldPosition).ToVector2Int();
                var effectKey = _battleFacade.Level.GetGroundSpecialEffectKey(pos);
                // The sound object is moved to the hit point, and the GroundType switch is set
                // before the event is posted, so the click sound plays at that spot with the
                // variant for that ground.
                GroundClickSoundObject.transform.position = worldPosition;
                var soundKey = _battleFacade.Level.GetGroundSoundKey(pos);
                _soundManager.SetSwitch("GroundType", soundKey, GroundClickSoundObject);
                _soundManager.PostEvent("Battle_ClickOnGround", GroundClickSoundObject);

                _effectsManager.Apply((ushort)_specialEffectGroundMappings.GetBattleEffect(effectKey),
                    new WorldPositionSpecialEffectTarget(worldPosition));
            }
        }

        #region Event Handlers

        /// <summary>
        /// Clears the hover tile and troop, returns to ShowCurrentTroop and cancels any spell cast
        /// in progress. HandleSpellCastCancelled also changes to ShowCurrentTroop, which here is
        /// the state just entered.
        /// </summary>
        protected void HandleNewTurn(OnNewTurnPayload payload)
        {
            _currentTroopAtPosition = null;
            _currentHoverTile = Vector2Int.zero;
            
            _stateMachine.ChangeState(State.ShowCurrentTroop);
            _movementReason = MovementReason.Invalid;
            HandleSpellCastCancelled();
            
            // When the turn belongs to a non-local team run by AI, all overlays are hidden,
            // overriding what entering ShowCurrentTroop just set.
            if (!_battleFacade.Teams.IsCurrentLocal && _battleFacade.Teams.Current.AiMode != AiMode.Disable)
            {
                _battleCursorManager.SetState(BattleCursorManager.State.None);
                _battleHighlightManager.SetState(BattleHighlightManager.State.None);
                _battleGridManager.SetState(BattleGridManager.State.None);
                _battlePathManager.SetState(BattlePathManager.State.None);
                _battleSpellController.SetState(HumanBattleSpellController.State.None);
            }
            
            _currentInputModule.HandleNewTurn(payload);
        }

        private void HandleBeginBattle()
        {
            _currentInputModule.SetActive(true);
            _stateMachine.ChangeState(State.ShowCurrentTroop);
        }

        /// <summary>
        /// Ends TroopAttack once the attack event for the current troop arrives. With no current
        /// troop view the null-conditional yields null, which never equals the attacker id.
        /// </summary>
        private void HandleAttack(OnAttackPayload payload)
        {
            if (payload.AttackerId == _currentTroopView?.TroopState.Id)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }   
        }

        /// <summary>
        /// Plays the ability's sound from the acting troop's game object, then enters
        /// AbilityActivating, which hides every overlay.
        /// </summary>
        private void HandleAbilityActivationBegun(int troopId, TroopAbilityType _, Vector2Int? __)
        {
            var def = _abilityUtility.GetAbilityDefinition(troopId);
            var troopView = _viewManager.GetTroopView(troopId);
            _soundManager.PostEvent(def.SoundKey, troopView.WorldTransform.MonoTransform.gameObject);
            _stateMachine.ChangeState(State.AbilityActivating);
        }

        private void RegisterMenuSystemOpened()
        {
            _stateMachine.ChangeState(State.MenuSystemOpen);
        }

        private void RegisterMenuSystemClosed()
        {
            _stateMachine.ChangeState(State.ShowCurrentTroop);
        }

        private void HandleSpellbookOpened()
        {
            _stateMachine.ChangeState(State.SpellBookOpen);
        }

        /// <summary>
        /// Only leaves SpellBookOpen. If a cast has already moved the machine to CastingSpell,
        /// closing the book leaves spell targeting in place.
        /// </summary>
        private void HandleSpellbookClosed()
        {
            if (_stateMachine.CurrentStateType == State.SpellBookOpen)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// The spell controller is told first so that its state has left None before
        /// HandleCastingSpellUpdate checks it; otherwise the cast would be dropped at once.
        /// </summary>
        protected virtual void HandleSpellCastBegin(ISpellDefinition definition)
        {
            _battleSpellController.HandleSpellCastBegin(definition);
            _stateMachine.ChangeState(State.CastingSpell);
            _currentInputModule.HandleSpellCastBegin(definition);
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
        /// When the ability was used the state is left as it is, and the activation event is
        /// expected to move it on. When targeting was cancelled the controller returns to the
        /// current troop.
        /// </summary>
        private void HandleEndAbilityTargeting(bool wasUsed)
        {
            _currentInputModule.HandleEndAbilityTargeting();
            if (!wasUsed)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }
        #endregion

        #region State / Update Handling
        
        /// <summary>
        /// Resetting _cachedPosition to null makes the next update re-check the hovered tile even
        /// if the cursor has not moved, so hovering back over a troop re-enters inspection. The
        /// one-second notification countdown restarts with each entry.
        /// </summary>
        void HandleShowCurrentTroopEnter()
        {
            _currentTroopView = _viewManager.GetTroopView(_battleFacade.Troops.Current.Id);
            _cachedPosition = null;
            RefreshForCurrentTroop();
            ClearInspectTooltips();
            _canAttackAgainNotificationDelay = 1;
        }

        void HandleShowCurrentTroopUpdate()
        {
            // Nothing is re-evaluated while a command is still being processed.
            if (_commandWaiter.IsWaiting) return;
            
            Vector2Int? position = _cachedPosition;
            // Hover checks run only when the tile differs from the one last checked. A troop takes
            // priority, then a map entity with both health and attackable components, and
            // otherwise the current-troop overlays are refreshed.
            if (position is null || position != _currentHoverTile)
            {
                _cachedPosition = _currentHoverTile;

                IBattleTroopState troop = _controllerUtility.GetTroopAtTile(_currentHoverTile);
                if (troop is not null)
                {
                    _troopToInspect = troop;
                    _stateMachine.ChangeState(State.InspectTroop);
                    return;
                }
                
                IMapEntity entity = _controllerUtility.GetMapEntityAtTile(_currentHoverTile);
                
                if (entity is not null
                    && entity.HasComponent<IHealthComponent>() 
                    && entity.HasComponent<IBattleAttackableComponent>())
                {
                    _entityToInspect = entity;
                    _stateMachine.ChangeState(State.InspectEntity);
                    return;
                }
                
                RefreshForCurrentTroop();
            }

            // Counts down by frame time. On the first frame it reaches zero, for example about 63
            // frames at 0.016 s each, the notification shows if the troop has attacked at least
            // once and still has an enemy or entity in reach. The outer check then stops it from
            // repeating until the state is entered again.
            if (_canAttackAgainNotificationDelay > 0)
            {
                _canAttackAgainNotificationDelay -= Time.deltaTime;
                if (_canAttackAgainNotificationDelay <= 0 && _currentTroopView is not null && _currentTroopView.TroopState.AttacksMade > 0)
                {
                    if (_battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(_currentTroopView.TroopState).Any() ||
                        _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(_currentTroopView.TroopState).Any())
                    {
                        _notificationManager.ShowAtTroop(_battleFacade.Troops.Current.Id, AbstractSpecialEffectBehaviour.CharacterEffectNode.FeetCenter, "Battle/Notifications/MoreAttacksAvailable");
                    }
                }
            }
        }

        /// <summary>
        /// Highlight and grid always show the inspected troop. Cursor, path and sound change only
        /// when the team in turn is local and has AI disabled.
        /// </summary>
        private void HandleInspectTroopEnter()
        {
            _showingInspectDetails = false;
            _battleHighlightManager.SetState(BattleHighlightManager.State.InspectTroop);
            _battleGridManager.SetInspectedTroop(_troopToInspect);
            _battleGridManager.SetState(BattleGridManager.State.InspectTroop);

            if (!_battleFacade.Teams.IsCurrentLocal || _battleFacade.Teams.Current.AiMode != AiMode.Disable) return;

            _battleCursorManager.SetState(BattleCursorManager.State.InspectTroop);
            _battlePathManager.SetState(BattlePathManager.State.InspectTroop);
            _soundManager.PostEvent("Common_InspectTroop");
        }

        /// <summary>
        /// Leaves inspection as soon as the troop at the hovered tile, looked up for the current
        /// team, is no longer the one being inspected.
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
        /// Drops straight back to ShowCurrentTroop unless the cached path to the hovered tile is
        /// valid and fully traversable.
        /// </summary>
        private void HandleInspectTileEnter()
        {
            if (!_pathToCurrentTile.GetIsValid() || !_pathToCurrentTile.IsFullyTraversable())
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
                return;
            }

            _battleHighlightManager.SetState(BattleHighlightManager.State.InspectTile);

            // Like troop inspection, cursor, grid and path change only for a local team with AI
            // disabled.
            if (!_battleFacade.Teams.IsCurrentLocal || _battleFacade.Teams.Current.AiMode != AiMode.Disable) return;

            _battleCursorManager.SetState(BattleCursorManager.State.InspectTile);
            _battleGridManager.SetState(BattleGridManager.State.InspectTile);
            _battlePathManager.SetState(BattlePathManager.State.InspectTile);
        }

        /// <summary>
        /// Stays while the hovered tile, converted to int2, equals _tileToInspect.
        /// </summary>
        private void HandleInspectTileUpdate()
        {
            if (_currentHoverTile.ToInt2().Equals(_tileToInspect)) return;
            _stateMachine.ChangeState(State.ShowCurrentTroop);
        }

        /// <summary>
        /// True from issuing the move until the troop view first reports Moving; it stops an idle
        /// view seen before the animation starts from being taken as arrival.
        /// </summary>
        private bool _moveAnimationWaitingToStart;

        /// <summary>
        /// Issues the move for the current troop to _movementDestination and hides the other
        /// overlays while the troop walks.
        /// </summary>
        private void HandleTroopMoveToPointEnter()
        {
            _moveAnimationWaitingToStart = true;
            _battleFacade.Commands.Move(_battleFacade.Troops.Current.Id, _movementDestination);
            _battlePathManager.SetCurrentTroopIsMoving(_movementDestination);
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battleSpellController.SetState(HumanBattleSpellController.State.None);
        }

        void HandleTroopMoveToPointUpdate()
        {
            if (_currentTroopView is null) return;

            //The animation may not have started in the same frame that the troop changed state, so we wait for the animation to see when to check for complete.
            _moveAnimationWaitingToStart &= (_currentTroopView.LatestViewState != BattleTroopViewStateType.Moving);

            // Once moving has been seen and the view is idle again, the reason decides what
            // follows. An attack proceeds only if the troop stands on the destination, otherwise
            // control returns to the current troop. _movementReason must be Explore or Attack
            // before this state is entered.
            if (!_moveAnimationWaitingToStart && _currentTroopView.LatestViewState == BattleTroopViewStateType.Idle)
            {
                switch (_movementReason)
                {
                    case MovementReason.Explore:
                        _stateMachine.ChangeState(State.ShowCurrentTroop);
                        break;
                    case MovementReason.Attack:
                        _stateMachine.ChangeState(_currentTroopView.TroopState.Position == _movementDestination
                            ? State.TroopAttack
                            : State.ShowCurrentTroop);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Attacks _positionToAttack with the current troop and clears every overlay. HandleAttack
        /// ends the state when the attack event for this troop arrives.
        /// </summary>
        private void HandleTroopAttackEnter()
        {
            _battleFacade.Commands.Attack(_battleFacade.Troops.Current.Id, _positionToAttack);
            _movementReason = MovementReason.Invalid;
            _battlePathManager.SetState(BattlePathManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleSpellController.SetState(HumanBattleSpellController.State.None);
        }
        
        private void HandleSpellBookOpenEnter()
        {
            _battleAttackPreviewHandler.Hide();
            _battleHighlightManager.SetState(BattleHighlightManager.State.SpellbookOpened);
            _battleSpellController.SetState(HumanBattleSpellController.State.None);
        }

        /// <summary>
        /// The menu hides all battle overlays. RegisterMenuSystemClosed restores them by
        /// re-entering ShowCurrentTroop.
        /// </summary>
        private void HandleMenuSystemOpenEnter()
        {
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battlePathManager.SetState(BattlePathManager.State.None);
            _battleSpellController.SetState(HumanBattleSpellController.State.None);
        }
        
        /// <summary>
        /// Only the path view changes; the spell controller, already set by HandleSpellCastBegin,
        /// drives targeting.
        /// </summary>
        private void HandleCastingSpellEnter()
        {
            _battlePathManager.SetState(BattlePathManager.State.CastingSpell);
        }

        private void HandleCastingSpellUpdate()
        {
            // This might happen if the spell doesn't apply for any target
            if (_battleSpellController.CurrentState == HumanBattleSpellController.State.None)
            {
                _movementReason = MovementReason.Invalid;
                _stateMachine.ChangeState(HumanBattleController.State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// Re-checks that an entity still exists at the hovered tile for the current team before
        /// showing inspection; the cursor reuses its InspectTile look.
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
        /// Leaves when the entity at the hovered tile is no longer the one being inspected.
        /// </summary>
        private void HandleInspectEntityUpdate()
        {
            if (_battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, _currentHoverTile) !=
                _entityToInspect)
            {
                _stateMachine.ChangeState(State.ShowCurrentTroop);
            }
        }

        /// <summary>
        /// Hides every overlay while the ability plays; this state has no update, so only a later
        /// event leaves it.
        /// </summary>
        private void HandleAbilityActivating()
        {
            _battleCursorManager.SetState(BattleCursorManager.State.None);
            _battleHighlightManager.SetState(BattleHighlightManager.State.None);
            _battleGridManager.SetState(BattleGridManager.State.None);
            _battleSpellController.SetState(HumanBattleSpellController.State.None);
            _battlePathManager.SetState(BattlePathManager.State.None);
        }

        /// <summary>
        /// Only the grid changes to show enemy influence; the other overlays keep their previous
        /// state.
        /// </summary>
        protected virtual void HandleShowAllEnemyInfluenceEnter()
        {
            _battleGridManager.SetState(BattleGridManager.State.ShowAllEnemyInfluence);
            _currentInputModule.HandleShowAllEnemyInfluenceEnter();
        }

        private void HandleChoosingAbilityTargetEnter()
        {
            _battleGridManager.SetState(BattleGridManager.State.ChoosingAbilityTarget);
            _battleCursorManager.SetState(BattleCursorManager.State.ChoosingAbilityTarget);
            _battlePathManager.SetState(BattlePathManager.State.None);
            _currentInputModule.HandleChoosingAbilityTargetEnter();
        }

        #endregion
        /// <summary>
        /// Explore ends a move in ShowCurrentTroop and Attack continues into TroopAttack. Invalid
        /// is the reset value and makes HandleTroopMoveToPointUpdate throw.
        /// </summary>
        public enum MovementReason { Invalid, Explore, Attack }

        /// <summary>
        /// Set on each entry to ShowCurrentTroop; used to match attack events and to watch movement
        /// animation state.
        /// </summary>
        private IBattleTroopView _currentTroopView;
        
        #region cache
        
        private Action OnHoverTileChanged;
        /// <summary>
        /// Last hover tile checked in ShowCurrentTroop; null forces a fresh check on the next
        /// update.
        /// </summary>
        private Vector2Int? _cachedPosition;

        private IBattleTroopState _currentTroopAtPosition;
        private IBattleTroopState _troopToInspect;
        private int2 _tileToInspect;
        private IMapEntity _entityToInspect;
        private MovementReason _movementReason;
        private Vector2Int _movementDestination;
        
        private Vector2Int _currentHoverTile;

        /// <summary>
        /// Path from the current troop to the hovered tile, written by SetHoverTile; null when the
        /// tile is not walkable or there is no current troop.
        /// </summary>
        private PathNode[] _pathToCurrentTile;

        private bool _showingInspectDetails;
        /// <summary>
        /// Seconds left before the more-attacks notification check; set to 1 on entering
        /// ShowCurrentTroop.
        /// </summary>
        private float _canAttackAgainNotificationDelay;
        #endregion

        /// <summary>
        /// Base for the gamepad and mouse/keyboard modules. The controller ticks only the active
        /// one and forwards state events to it through the virtual hooks. Shared move, attack,
        /// end-turn and hover logic lives here and works through Controller.
        /// </summary>
        public abstract class AbstractInputModule: IDisposable
        {
            [Inject] protected readonly IClientBattleFacade _battleFacade;
            [Inject] protected readonly ICartographyConverter _converter;
            [Inject] protected readonly IInputManager _inputManager;
            [Inject] protected readonly ICameraLookup _camera;
            [Inject] protected readonly ISoundManager _soundManager;
            [Inject] protected readonly IBattleCursorManager _battleCursorManager;
            [Inject] protected readonly IBattleHighlightManager _battleHighlightManager;
            [Inject] protected readonly IBattleGridManager _battleGridManager;
            [Inject] protected readonly IBattleHudSignals _battleHudSignals;
            [Inject] protected readonly IHumanBattleSpellController _battleSpellController;
            [Inject] protected readonly IHumanBattleControllerUtility _controllerUtility;
            [Inject] protected readonly IBattlePathManager _battlePathManager;
            [Inject] protected readonly ITroopAbilityUtility _abilityUtility;
            [Inject] protected readonly IBattleAttackPreviewHandler _battleAttackPreviewHandler;

            public IHumanBattleControllerFacade Controller { get; set; }
            
            /// <summary>
            /// MoveOrAttack and HandleEndTurnHotkey do nothing while this is false.
            /// </summary>
            protected bool _isActive;
            
            [Inject]
            protected AbstractInputModule()
            {
            }

            public virtual void Initialize()
            {
            }
            
            public virtual void Dispose()
            {
            }
            
            public abstract void SetActive(bool active);
            
            public virtual void HandleChoosingAbilityTargetEnter()
            {
                // Allows for subclasses to override behavior
            }
            
            public virtual void HandleEndAbilityTargeting()
            {
                // Allows for subclasses to override behavior
            }
            
            public virtual void HandleNewTurn(OnNewTurnPayload payload)
            {
                // Allows for subclasses to override behavior
            }
            
            public virtual void HandleSpellCastBegin(ISpellDefinition definition)
            {
                // Allows for subclasses to override behavior
            }
            
            public abstract void OnTick();
            
            public virtual void HandleShowAllEnemyInfluenceEnter()
            {
                // Allows for subclasses to override behavior
            }

            // The current troop acts on the tile: an enemy in reach is attacked, an enemy further away
            // is walked up to and then attacked, and a free tile within the troop's moves is walked to.
            protected void MoveOrAttack(Vector2Int tile)
            {
                // Ignored when there is no controller, the battle is inactive, the turn is not
                // local, or a book, menu, spell cast, move or attack is in progress.
                if (!_isActive || Controller == null || !_battleFacade.IsBattleActive || !_battleFacade.Teams.IsCurrentLocal
                    || Controller.StateMachine.CurrentStateType is State.SpellBookOpen or State.MenuSystemOpen or State.CastingSpell or State.TroopMoveToPoint or State.TroopAttack)
                {
                    return;
                }

                IBattleTroopState current = _battleFacade.Troops.Current;
                IBattleTroopState target = _controllerUtility.GetTroopAtTile(tile);
                // Set for every accepted click, so TroopAttack knows its target even after a
                // walk-up move.
                Controller.PositionToAttack = tile;
                State next = State.TroopMoveToPoint;
                if (target != null && target.TeamId != current.TeamId)
                {
                    Controller.MovementReason = MovementReason.Attack;
                    PathNode[] path = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(current, tile).ToArray();
                    // An enemy already in reach is attacked where the troop stands. Otherwise the
                    // troop walks to the end of the melee path if that path's node count minus one
                    // fits in MovesLeft; a four-node path passes with MovesLeft 3.
                    if (_battleFacade.Level.AllAttackableEnemiesFromCurrentPosition(current).Contains(target))
                    {
                        next = State.TroopAttack;
                    }
                    else if (path.Length - 1 <= current.MovesLeft)
                    {
                        Controller.MovementDestination = path[path.Length - 1].point.ToVector2Int();
                    }
                    else
                    {
                        return;
                    }
                }
                else if (target == null && _battleFacade.Level.AllAttackableMapEntitiesFromCurrentPosition(current).Any(x => x.Position == tile))
                {
                    Controller.MovementReason = MovementReason.Attack;
                    next = State.TroopAttack;
                }
                else if (target == null && _battleFacade.Level.IsWalkable(current.TeamId, tile)
                    && Mathf.Max(Mathf.Abs(tile.x - current.Position.x), Mathf.Abs(tile.y - current.Position.y)) <= current.MovesLeft)
                {
                    Controller.MovementReason = MovementReason.Explore;
                    Controller.MovementDestination = tile;
                }
                else
                {
                    return;
                }

                // The sound is chosen from the reason just set. A friendly troop, an enemy out of
                // reach, or an unwalkable or distant tile returned earlier without any sound.
                _soundManager.PostEvent(Controller.MovementReason == MovementReason.Attack ? "Battle_ClickAttack" : "Common_SelectTile");
                Controller.StateMachine.ChangeState(next);
            }

            // The end-turn hotkey ends a local turn.
            protected void HandleEndTurnHotkey()
            {
                // Blocked while the spellbook or menu is open, or when the battle says the turn
                // cannot end.
                if (!_isActive || Controller == null || Controller.StateMachine.CurrentStateType is State.SpellBookOpen or State.MenuSystemOpen
                    || !_battleFacade.Commands.CanEndTurn())
                {
                    return;
                }

                // Any cast in progress is cancelled through the HUD signal before the turn ends;
                // the null-conditional skips it when nothing listens.
                _battleHudSignals.OnControllerCancelCast?.Invoke();
                _battleFacade.Commands.EndTurn();
            }

            protected void SetHoverTile(Vector2Int tile)
            {
                // An unchanged tile returns early, so the path is computed once per tile change
                // rather than every frame.
                if (tile == Controller.CurrentHoverTile)
                {
                    return;
                }

                // The hover tile is stored before the managers are told, so the state update in
                // the same Tick sees it. The grid and path managers receive the same path that is
                // kept in PathToCurrentTile.
                Controller.CurrentHoverTile = tile;
                // The path goes only to a walkable tile; the grid and path show it.
                IBattleTroopState current = _battleFacade.Troops.Current;
                Controller.PathToCurrentTile = current != null && _battleFacade.Level.IsWalkable(current.TeamId, tile) ? _battleFacade.Level.PointsInPath(current, current.Position, tile) : null;
                _battleCursorManager.SetCurrentTile(tile);
                _battleHighlightManager.SetCurrentTile(tile);
                _battleGridManager.SetCurrentTile(tile, Controller.PathToCurrentTile);
                _battleSpellController.SetCurrentTile(tile);
                _battlePathManager.SetCurrentTile(tile, Controller.PathToCurrentTile);
            }
        }
    }
}
