/*
 * Turns PC mouse input during a battle into hover feedback, inspection and troop orders. Each
 * tick, OnTick switches between the all-enemy-influence view and the current-troop view while a
 * key is held. UpdateCurrentTile then works out which tile and troop the pointer is over and shows
 * or hides the damage preview. When the hovered tile changes, it also recomputes melee reach and
 * the path and pushes the tile to the cursor, highlight, grid, spell and path managers. The
 * primary click inspects tiles and entities or fires an ability, and the secondary click attacks
 * or moves the current troop. Both clicks read the hover tile and reach lists that
 * UpdateCurrentTile last cached.
 */
using System;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Teams;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Utilities;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.Controller
{
    public class PCHumanBattleController : AbstractHumanBattleController {
        /// <summary>
        /// Shows or hides the attack preview for the hovered troop, or the reason no attack can be
        /// made.
        /// </summary>
        [Inject] private readonly View.IBattleDamagePreview _battleDamagePreview;
        
        [Inject]
        public PCHumanBattleController() { }
        
        /// <summary>
        /// Gates the default primary-click path and the whole secondary click. Input passes only
        /// while the battle runs, the pointer is off the UI, and no spell book, menu, spell cast or
        /// move-to-point state is active.
        /// </summary>
        private bool       CanUseInput => CommonBattleFacade.IsBattleActive
                                          && !_inputManager.Screen.Primary.IsOverUI
                                          && _stateMachine.CurrentStateType != State.SpellBookOpen
                                          && _stateMachine.CurrentStateType != State.MenuSystemOpen
                                          && _stateMachine.CurrentStateType != State.CastingSpell
                                          && _stateMachine.CurrentStateType != State.TroopMoveToPoint;
        
        public override void Initialize() {
            base.Initialize();

            // Click handlers are added here and removed in Dispose before base.Dispose, so a
            // disposed controller stops reacting to clicks.
            _inputManager.Screen.Primary.OnClick += HandlePrimaryClick;
            
            _inputManager.Screen.Secondary.OnClick += HandleSecondaryClick;
        }

        public override void Dispose() {
            _inputManager.Screen.Primary.OnClick -= HandlePrimaryClick;
            
            _inputManager.Screen.Secondary.OnClick -= HandleSecondaryClick;

            base.Dispose();
        }

        protected override void OnTick() {
            // Both the influence toggle and hover tracking are paused while the spell book is open
            // or a troop is attacking or moving. Holding the key during an attack therefore
            // changes nothing until that state ends.
            if (_stateMachine.CurrentStateType != State.SpellBookOpen
                && _stateMachine.CurrentStateType != State.TroopAttack
                && _stateMachine.CurrentStateType != State.TroopMoveToPoint) {
                // Holding the key enters ShowAllEnemyInfluence once. Releasing it returns to
                // ShowCurrentTroop only if the influence view is still active, so a state set in
                // the meantime is not overwritten.
                if (_inputManager.IsKeyHeld(this, InputActions.Battle.ShowAllEnemyInfluence)) {
                    if (_stateMachine.CurrentStateType != State.ShowAllEnemyInfluence) {
                        _stateMachine.ChangeState(State.ShowAllEnemyInfluence);
                    }
                } else if (!_inputManager.IsKeyHeld(this, InputActions.Battle.ShowAllEnemyInfluence)) {
                    if (_stateMachine.CurrentStateType == State.ShowAllEnemyInfluence) {
                        _stateMachine.ChangeState(State.ShowCurrentTroop);
                    }
                }

                // On the frame the key goes down, the hover update is skipped, and the previous
                // tile, preview and path stay as they are for that frame.
                if (!_inputManager.IsKeyDown(this, InputActions.Battle.ShowAllEnemyInfluence)) {
                    UpdateCurrentTile();
                }
            }
        }

        /// <summary>
        /// Resolves the troop or entity under the pointer, possibly preferring a troop standing
        /// behind the front one. It then refreshes the damage preview and, when the hover tile
        /// changes, all hover-driven state.
        /// </summary>
        private void UpdateCurrentTile() {
            var currentTroop = CommonBattleFacade.Troops.Current;
            
            Vector2Int hoverTile;
            // currentTile starts as the tile under the mouse, may be replaced by the tile behind,
            // and is used later for the entity lookup.
            Vector2Int currentTile = _controllerUtility.GetTileAtMousePos();

            IBattleTroopState troop = _controllerUtility.GetTroopAtTile(currentTile);
            
            if (troop != null) {
                // A second lookup with the flag set to false can land on a different tile. A troop
                // found there is treated as the one behind the first troop and replaces it unless
                // one of the rules below vetoes it.
                Vector2Int tile = _controllerUtility.GetTileAtMousePos(false);
                if (tile != currentTile) {
                    IBattleTroopState other = _controllerUtility.GetTroopAtTile(tile);
                    // Select troop behind
                    if (other != null && other != troop) {
                        bool use = true;
                        // Don't prefer a friendly troop behind an enemy troop
                        var isFriendlyEnemyTroop = troop.TeamId == currentTroop.TeamId;
                        var isFriendlyOther = other.TeamId == currentTroop.TeamId;
                        // Holds for states ordered at or below the one after ShowCurrentTroop in
                        // the State enum, and for ShowAllEnemyInfluence. In those states an enemy
                        // in front is kept rather than a friend behind it.
                        var showingAllEnemyInfluence = _stateMachine.CurrentStateType <= State.ShowCurrentTroop + 1
                                                       || _stateMachine.CurrentStateType is State.ShowAllEnemyInfluence;
                        if (showingAllEnemyInfluence && isFriendlyOther && !isFriendlyEnemyTroop) {
                            use =false;
                        }
                        
                        // Don't select a troop behind that the spell cannot target
                        if (_stateMachine.CurrentStateType is State.CastingSpell) {
                            ISpellDefinition currentSpell = _battleSpellController.CurrentSpell;
                            if(currentSpell != null) {
                                // The target type comes from the highest tier available to the
                                // current commander. Example: a Friendly spell with a friend in
                                // front and an enemy behind keeps the friend, and an Enemy spell
                                // with an enemy in front and a friend behind keeps the enemy.
                                var spellTargetType = currentSpell.GetHighestAvailableTier(CommonBattleFacade.Commanders.Current).Target;
                                if (spellTargetType == SpellTargetType.Friendly && !isFriendlyOther && isFriendlyEnemyTroop) {
                                    use = false;
                                } else if (spellTargetType == SpellTargetType.Enemy && !isFriendlyEnemyTroop && isFriendlyOther) {
                                    use = false;
                                }
                            }
                        }
                        if (use) {
                            currentTile = tile;
                            troop = other;
                        }
                    }
                }
            }
            
            if (troop != null) {
                if (CommonBattleFacade.Teams.IsCurrentLocal 
                    && _stateMachine.CurrentStateType != State.ChoosingAbilityTarget
                    && _battleSpellController.CurrentState == AbstractHumanBattleSpellController.State.Free) {
                    
                    // The preview logic runs only when the hovered troop changes, not every tick,
                    // so it is not reshown while the pointer stays on one troop.
                    if (_currentTroopAtPosition == null || _currentTroopAtPosition != troop) {
                        bool showTooltip = false;
                        // Checks run in order: melee from the current position, ranged within
                        // range, melee after moving into reach, then the fallback. A ranged attack
                        // while an enemy can be meleed from the current position shows the
                        // blocked-ranged notice instead of the damage preview.
                        if (currentTroop.GetCanAttackOtherTroopMelee(troop) 
                            && CommonBattleFacade.Level.CanMeleeFromCurrentPosition(currentTroop, troop.Position)) {
                            showTooltip = true;
                        } else if (currentTroop.GetCanAttackOtherTroopRanged(troop) 
                                        && BattleCalculator.GetIsWithinRange(currentTroop, troop.Position, DamageType.Ranged,  CommonBattleFacade.Level)) {
                            
                            if(CommonBattleFacade.Level.HasMeleeAttackableEnemiesAtCurrentPosition(currentTroop)) {
                                _battleDamagePreview.ShowCannotUseRangedWhenNextToEnemy(troop);
                            } else {
                                showTooltip = true;
                            }
                        } else if (currentTroop.GetCanAttackOtherTroopMelee(troop)
                                    && CommonBattleFacade.Level.AllEnemiesWithinMeleeReach(currentTroop).Contains(troop) ) {
                            showTooltip = true;
                        } else {
                            // A ranged troop with the Reloading restriction shows the reloading
                            // notice. Otherwise the preview appears if any attack on the hovered
                            // troop is possible at all.
                            if (currentTroop.GetIsRanged() && currentTroop.Restrictions.Any(restriction => restriction == BattleTroopRestriction.Reloading)) {
                                _battleDamagePreview.ShowReloading(troop);
                            } else {
                                showTooltip = currentTroop.GetCanAttackOtherTroopAtAll(troop);
                            }
                        }
                        if(showTooltip) {
                            // _enemiesWithinMeleeReach is the list cached at the last tile change;
                            // it is not recomputed here.
                            _battleDamagePreview.Show(troop, _enemiesWithinMeleeReach);
                        }
                    }
                }
                _currentTroopAtPosition = troop;
                // With a troop hovered, the hover tile snaps to the troop's own Position, which
                // can differ from the tile under the pointer.
                hoverTile = troop.Position;
            } else {
                // Clearing the remembered troop lets the preview logic run again when the pointer
                // returns to the same troop.
                _currentTroopAtPosition = null;
                _battleDamagePreview.Hide();

                Vector2 position = _inputManager.Screen.Primary.Position;
                if (!_converter.Raycast(_camera.GetBrainCamera().ScreenPointToRay(new Vector3(position.x, position.y)), out var point, out _)) {
                    // (-1, -1) marks a pointer off the map. It still counts as a tile change, so
                    // the managers receive it.
                    hoverTile = new Vector2Int(-1, -1);
                } else {
                    hoverTile = point.ToVector2Int();
                }
            }
            
            // An entity at the chosen tile overrides the hover tile with its own Position, even
            // when a troop set it first.
            IMapEntity entity = _controllerUtility.GetMapEntityAtTile(currentTile);

            if (entity != null) {
                hoverTile = entity.Position;
            }

            // The reach and path queries run only when the hover tile changes. The path is
            // computed only to walkable tiles and is null otherwise, and the grid and path
            // managers receive the same array.
            if (hoverTile != _currentHoverTile) {
                // The end-hover signal is raised before the new tile is stored, which closes
                // spell-target hover on the old tile.
                _battleHudSignals.OnEndHoverSpellTarget.SafeInvoke();

                _currentHoverTile                = hoverTile;
                
                // Reach lists are computed for the current troop, not the hovered one. They are
                // cached for the preview and for the secondary click.
                _enemiesWithinMeleeReach         = CommonBattleFacade.Level.AllEnemiesWithinMeleeReach(CommonBattleFacade.Troops.Current);
                _mapEntitiesWithinMeleeReach     = CommonBattleFacade.Level.AllMapEntitiesWithinMeleeReach(CommonBattleFacade.Troops.Current).ToList();
                _pathToCurrentTile               = CommonBattleFacade.Level.IsWalkable(CommonBattleFacade.Teams.Current.Id, _currentHoverTile) ? 
                                                    CommonBattleFacade.Level.PointsInPath(CommonBattleFacade.Troops.Current, CommonBattleFacade.Troops.Current.Position, _currentHoverTile, BattlePathType.Normal) : 
                                                    null;
                
                _battleCursorManager.SetCurrentTile(_currentHoverTile);
                _battleHighlightManager.SetCurrentTile(_currentHoverTile);
                _battleGridManager.SetCurrentTile(_currentHoverTile, _pathToCurrentTile);
                _battleSpellController.SetCurrentTile(_currentHoverTile);
                _battlePathManager.SetCurrentTile(_currentHoverTile, _pathToCurrentTile);
            }
        }

        /// <summary>
        /// Inspection states consume the click regardless of CanUseInput. InspectTile returns to
        /// ShowCurrentTroop, while entity and troop inspection toggle their detail tooltips. Every
        /// other state needs usable input and a local current team.
        /// </summary>
        private void HandlePrimaryClick() {
            switch (_stateMachine.CurrentStateType) {
                case State.InspectTile: {
                    _stateMachine.ChangeState(State.ShowCurrentTroop);
                    return;
                }
                case State.InspectEntity: {
                    if (_showingInspectDetails == false) {
                        ShowInspectDetails();
                    } else {
                        ClearInspectTooltips();
                    }
                    return;
                }
                case State.InspectTroop: {
                    if (_showingInspectDetails == false) {
                        ShowInspectDetails(_troopToInspect);
                    } else {
                        ClearInspectTooltips();
                    }
                    return;
                }
                default: {
                    if (!CanUseInput
                        || !CommonBattleFacade.Teams.IsCurrentLocal) {
                        return;
                    }
                    
                    break;
                }
            }
            // In ability targeting, a map hit always ends the click: a valid target fires the
            // ability and closes targeting, and an invalid one does nothing. A miss falls through
            // to the ground-click handling below.
            if (_stateMachine.CurrentStateType == State.ChoosingAbilityTarget) {
                Camera camera = _camera.GetBrainCamera();
                Vector2 inputPos = _inputManager.Screen.Primary.Position;
                if (_converter.Raycast(camera.ScreenPointToRay(new Vector3(inputPos.x, inputPos.y)), out int2 mousePos, out _)) {
                    if (_abilityUtility.IsValidTargetForAbility(CommonBattleFacade.Troops.Current, mousePos.ToVector2Int())) {
                        CommonBattleFacade.Commands.UseTroopAbility(CommonBattleFacade.Troops.Current.Id, mousePos.ToVector2Int());
                        _battleHudSignals.OnEndAbilityTargeting.SafeInvoke(true);
                    }
                    return;
                }
            }
            Vector2Int tile = _controllerUtility.GetTileAtMousePos();
            // Only a click on a tile with no troop and no entity plays the ground effect and
            // sound. It enters InspectTile only when the cached _currentHoverTile, not the freshly
            // looked-up tile, is reachable with the troop's remaining moves.
            if (_controllerUtility.GetTroopAtTile(tile) == null
                && _controllerUtility.GetMapEntityAtTile(tile) == null) {
                PlayClickOnGroundSpecialEffect(_inputManager.Screen.Primary.Position);
                _soundManager.PostEvent("Common_InspectTile");

                if (CommonBattleFacade.Level.IsPointWithinReach(CommonBattleFacade.Troops.Current, CommonBattleFacade.Troops.Current.Position, _currentHoverTile, CommonBattleFacade.Troops.Current.MovesLeft, BattlePathType.Normal)) {
                    _tileToInspect = _currentHoverTile.ToInt2();
                    _stateMachine.ChangeState(State.InspectTile);
                }
            }
        }

        /// <summary>
        /// During ability targeting, a right click cancels targeting without other checks.
        /// Otherwise it picks one order for the current troop from what is under the pointer,
        /// checking for a troop first, then a map entity, then open ground. The state changes once
        /// at the end.
        /// </summary>
        private void HandleSecondaryClick() {
            if (_stateMachine.CurrentStateType == State.ChoosingAbilityTarget) {
                _battleHudSignals.OnEndAbilityTargeting.SafeInvoke(false);
                return;
            }
            if (!CanUseInput || !CommonBattleFacade.Teams.IsCurrentLocal) {
                return;
            }

            Camera camera = _camera.GetBrainCamera();
            Vector2 inputPos = _inputManager.Screen.Secondary.Position;
            
            // On a miss, mousePosition keeps whatever the call left in it, so a ground move
            // needs a hit.
            bool hitMap = _converter.Raycast(camera.ScreenPointToRay(new Vector3(inputPos.x, inputPos.y)), out int2 mousePosition, out _);
            var currentTile = _controllerUtility.GetTileAtMousePos();
            IBattleTroopState tileTroop = _controllerUtility.GetTroopAtTile(currentTile);
            // The entity is looked up at the cached hover tile for the current team, while the
            // troop comes from the freshly resolved tile under the mouse.
            IMapEntity tileEntity = CommonBattleFacade.MapEntities.GetAt(CommonBattleFacade.Teams.Current.Id, _currentHoverTile);

            // Defaults: stay in ShowCurrentTroop, explore, head for the raycast tile, and use the
            // hover tile as the attack target. The branches below overwrite only what they need.
            var targetState = State.ShowCurrentTroop;
            _movementReason = MovementReason.Explore;
            _movementDestination = mousePosition.ToVector2Int();
            _positionToAttack = _currentHoverTile;
            
            PathNode[] path = null;
            
            // Attack-by-moving applies only to troops that can melee and cannot shoot. A troop
            // that can shoot only gets direct attacks.
            var melee = CommonBattleFacade.Troops.Current.GetCanAttackMelee() && !CommonBattleFacade.Troops.Current.GetCanAttackRanged();
            
            if (tileTroop != null) {
                if (CommonBattleFacade.Troops.Current.GetCanAttackOtherTroopAtAll(tileTroop)) {
                    // A direct attack needs no path. When a direct attack is not allowed, a melee
                    // troop whose target is in the cached reach list gets a path to the first
                    // melee attack position.
                    if (CommonBattleFacade.Commands.CanAttack(CommonBattleFacade.Troops.Current.Id, tileTroop.Position)) {
                        // Attack! (either Ranged or Melee)
                        _movementReason = MovementReason.Attack;
                        targetState = State.TroopAttack;
                    } else if (melee && _enemiesWithinMeleeReach.Contains(tileTroop)) {
                        // Move to attack
                        _movementReason = MovementReason.Attack;
                        path = CommonBattleFacade.Level.GetPathToFirstMeleeAttackPosition(CommonBattleFacade.Troops.Current, tileTroop.Position).ToArray();
                    }
                }
            } else if (tileEntity != null) {
                if (CommonBattleFacade.Commands.CanAttack(CommonBattleFacade.Troops.Current.Id, tileEntity.Position)) {
                    _movementReason = MovementReason.Attack;
                    targetState = State.TroopAttack;
                } else if (melee && _mapEntitiesWithinMeleeReach.Contains(tileEntity)) {
                    _movementReason = MovementReason.Attack;
                    path = CommonBattleFacade.Level.GetPathToFirstMeleeAttackPosition(CommonBattleFacade.Troops.Current, tileEntity.Position).ToArray();
                } else if (CommonBattleFacade.Level.IsPointWithinReach(CommonBattleFacade.Troops.Current, CommonBattleFacade.Troops.Current.Position, tileEntity.Position, CommonBattleFacade.Troops.Current.MovesLeft, BattlePathType.Normal)) {
                    path = CommonBattleFacade.Level.PointsInPath(CommonBattleFacade.Troops.Current, CommonBattleFacade.Troops.Current.Position, tileEntity.Position, BattlePathType.Normal);
                }
            } else if (hitMap) {
                path = CommonBattleFacade.Level.PointsInPath(CommonBattleFacade.Troops.Current, CommonBattleFacade.Troops.Current.Position, _movementDestination, BattlePathType.Normal);
            }

            // Whatever path was built, the troop moves only if the path is reachable with its
            // remaining moves, and it goes to the path's last point. For an attack-move that point
            // is the melee position next to the target, while _positionToAttack keeps the hover
            // tile.
            var reachable = path.IsReachable(CommonBattleFacade.Troops.Current.MovesLeft);
            if (reachable) {
                _movementDestination = path[^1].point.ToVector2Int();
                targetState = State.TroopMoveToPoint;
            }

            // Sound plays only when an order was chosen: the attack sound for attacks and
            // attack-moves, the select sound for plain moves.
            if (targetState != State.ShowCurrentTroop) {
                string soundKey = _movementReason == MovementReason.Attack ? "Battle_ClickAttack" : "Common_SelectTile";
                _soundManager.PostEvent(soundKey);
            }

            // When no order was chosen, this still sets ShowCurrentTroop, so a right click without
            // a valid target resets the view.
            _stateMachine.ChangeState(targetState);
        }

        /// <summary>
        /// Entering ability targeting also routes the UI cancel action, at the global normal input
        /// level, to HandleCancelInputCallback.
        /// </summary>
        protected override void HandleChoosingAbilityTargetEnter() {
            base.HandleChoosingAbilityTargetEnter();
            _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.UI.Cancel, HandleCancelInputCallback);
        }
    }
}
