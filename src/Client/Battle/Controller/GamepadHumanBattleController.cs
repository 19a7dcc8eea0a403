/*
 * Drives the battle cursor from a gamepad. Each tick it reads the move stick and either steps a
 * tile cursor or, while the enemy-influence key is held, jumps between enemy positions. It then
 * refreshes hover state, damage previews and the grid, path, highlight, cursor and spell managers
 * for the tile under the cursor. The confirm button turns that tile into an ability use, an
 * attack, a walk to an attack position or a plain move, and switches the state machine to match.
 * _hasCursorTile and _currentCursorTile are the shared state: they are reset on each new turn and
 * reused as the spell origin and the starting point for enemy navigation.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.SongsOfConquest.GameLogicLayer.Runtime;
using Fennelia.Utilities;
using SongsOfConquest.Client.Battle.View;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using Fennelia.Pathfinding;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Events.Envoys;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Magic;
using SongsOfConquest.Common.Registries;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Envoys.Battle;
using System.Linq;
using Unity.Mathematics;
using UnityEngine.Pool;

namespace SongsOfConquest.Client.Battle.Controller
{
	
    /// <summary>
    /// Fills the hover tile, path, reach lists and manager state inherited from
    /// AbstractHumanBattleController from the gamepad cursor tile.
    /// </summary>
    public class GamepadHumanBattleController: AbstractHumanBattleController
	{
		[Inject]
		private readonly IBattleDamagePreview _battleDamagePreview;

		/// <summary>
		/// False means no gamepad cursor is active. It becomes true on the first stick step or
		/// quick-target jump, and false on cancel or at a new turn.
		/// </summary>
		private bool _hasCursorTile;
		/// <summary>
		/// Grid coordinates of the cursor, set to (-1,-1) at a new turn and only meaningful while
		/// _hasCursorTile is true.
		/// </summary>
		private Vector2Int _currentCursorTile;
		private ClickAxis2Poller _clickAxis2;
		/// <summary>
		/// Created lazily on the first tick from a Resources prefab and toggled on or off each
		/// tick.
		/// </summary>
		private Transform _gamepadVisualCursor;
		/// <summary>
		/// Enemy positions for quick targeting, rebuilt each time the show-all-enemy-influence
		/// state is entered.
		/// </summary>
		private GamepadNavigatePoints _navigatePoints;

		/// <summary>
		/// Confirm is ignored while the battle is inactive, the pointer is over UI, or the spell
		/// book, menu or spell casting is active.
		/// </summary>
		private bool CanUseInput
		{
			get
			{
				return _battleFacade.IsBattleActive 
				       && !_inputManager.Screen.Primary.IsOverUI 
				       && _stateMachine.CurrentStateType != State.SpellBookOpen 
				       && _stateMachine.CurrentStateType != State.MenuSystemOpen
				       && _stateMachine.CurrentStateType != State.CastingSpell;
			}
		}
		
		[Inject]
		public GamepadHumanBattleController()
		{
			// Input
			_clickAxis2 = ClickAxis2Poller.Create(0.5f, 0.2f, 0.5f);
			
			var sampleCount = 18;
			_navigatePoints = new GamepadNavigatePoints(default, sampleCount, 45);
		}

		public override void Initialize()
		{
			base.Initialize();

			var screen = _inputManager.Screen.Primary;
			// The matching unsubscribe is in Dispose, so Initialize must have run before Dispose.
			screen.OnClick += HandlePrimaryClick;
		}
		
		public override void Dispose()
		{
			var screen = _inputManager.Screen.Primary;
			screen.OnClick -= HandlePrimaryClick;

			base.Dispose();
		}
		
		protected override void OnTick()
		{
			// Gamepad cursor
			if (_gamepadVisualCursor == null)
			{
                // The instance starts hidden, and UpdateCurrentGamepadTile shows it once a cursor
                // tile exists.
                var prefab = Resources.Load<Transform>("Switch/HexBattleCursor");
                _gamepadVisualCursor = Object.Instantiate(prefab);
				_gamepadVisualCursor.gameObject.SetActive(false);
			}
			
			// Dialing
			var lastMoveInput = _inputManager.GetStick(this, InputActions.Gamepad.MoveCursor);
			var tileMovement = _clickAxis2.Tick(lastMoveInput);
			
			// Defaults to hiding; only the normal cursor branch and quick targeting with a start
			// position leave it visible.
			var hideVisualCursor = true;
			// While attacking, moving to a point, casting or in the spell book, no cursor update
			// runs and the visual cursor is hidden.
			if (_stateMachine.CurrentStateType != State.SpellBookOpen
			    && _stateMachine.CurrentStateType != State.TroopAttack
			    && _stateMachine.CurrentStateType != State.TroopMoveToPoint
			    && _stateMachine.CurrentStateType != State.CastingSpell)
			{
                // Pressing the key enters the influence state, whose enter handler builds the
                // navigation points; releasing it returns to showing the current troop.
                if (_inputManager.IsKeyDown(this, InputActions.Battle.ShowAllEnemyInfluence))
                    _stateMachine.ChangeState(State.ShowAllEnemyInfluence);
                else if (_inputManager.IsKeyUp(this, InputActions.Battle.ShowAllEnemyInfluence))
                    _stateMachine.ChangeState(State.ShowCurrentTroop);

                // While the key is held, stick input picks between enemies instead of stepping
                // tiles.
                if (_inputManager.IsKeyHeld(this, InputActions.Battle.ShowAllEnemyInfluence))
				{
                    UpdateQuickTargeting(out hideVisualCursor, lastMoveInput);
					UpdateCurrentGamepadTile();
				}
				else
				{
					hideVisualCursor = false;
                    UpdateTileCursor(tileMovement);
					UpdateCurrentGamepadTile();
				}
			}

			if (hideVisualCursor)
			{
				_gamepadVisualCursor.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Cancel and confirm are checked before movement is applied, so a confirm acts on the tile
		/// from the previous tick even if the stick steps in the same tick.
		/// </summary>
		private void UpdateTileCursor(int2 tileMovement)
		{
			// Cancel cursor
			if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorCancel))
			{
				_hasCursorTile = false;
			}

			// Confirm
			if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorConfirm))
			{
				HandleCursorConfirm();
			}

			// The first nonzero step anchors the cursor on the current troop before the step is
			// added. For example, a troop at (3,4) with a step of (1,0) gives a cursor of (4,4).
			if (math.any(tileMovement))
			{
				// Start cursor
				if (!_hasCursorTile)
				{
					_hasCursorTile = true;
					_currentCursorTile = _battleFacade.Troops.Current.Position;
				}

				if (_showingInspectDetails)
				{
					ClearInspectTooltips();
				}
			}

			// Steps that would leave the map are dropped, so the cursor stays on the edge tile.
			var newCursor = _currentCursorTile + tileMovement.ToVector2Int();
			if (_converter.IsWithinMap(newCursor.ToInt2()))
			{
				_currentCursorTile = newCursor;
			}
		}

		/// <summary>
		/// hideVisualCursor comes out true while the navigation has no StartPosition.
		/// </summary>
		private void UpdateQuickTargeting(out bool hideVisualCursor,float2 input)
		{
			// A true result means the selection moved. The cursor then jumps to that enemy and the
			// state returns to ShowCurrentTroop.
			if (_navigatePoints.Tick(input))
			{
				_hasCursorTile = true;
				_currentCursorTile = _navigatePoints.SelectedAsVecInt2();
				_stateMachine.ChangeState(State.ShowCurrentTroop);

				if (_showingInspectDetails)
				{
					ClearInspectTooltips();
				}
			}

			hideVisualCursor = !_navigatePoints.StartPosition.HasValue;

			// Confirm
			if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorConfirm))
			{
				HandleCursorConfirm();
			}
		}
		
		private void UpdateCurrentGamepadTile()
        {
            if (!_hasCursorTile)
            {
                // Negative hover coordinates mark state that is already cleared, so this reset
                // runs once when the cursor is lost rather than every tick.
                if (_currentHoverTile.x >= 0 && _currentHoverTile.y >= 0)
                {
                    var nullTile = new Vector2Int(-1, -1);
                    _currentTroopAtPosition = null;
                    _battleDamagePreview.Hide();
                    _currentHoverTile = nullTile;
                    // The reach lists are still filled for the current troop with no tile, since
                    // HandleCursorConfirm reads them.
                    _enemiesWithinMeleeReach = _battleFacade.Level.AllEnemiesWithinMeleeReach(
                        _battleFacade.Troops.Current, false);
                    _mapEntitiesWithinMeleeReach =
                        _battleFacade.Level.AllMapEntitiesWithinMeleeReach(_battleFacade.Troops.Current)
                            .ToList();
                    _pathToCurrentTile = null;
                    _battleCursorManager.SetCurrentTile(nullTile);
                    _battleHighlightManager.SetCurrentTile(nullTile);
                    _battleGridManager.SetCurrentTile(nullTile, _pathToCurrentTile);
                    _battleSpellController.SetCurrentTile(nullTile);
                    _battlePathManager.SetCurrentTile(nullTile, _pathToCurrentTile);
                    _gamepadVisualCursor.gameObject.SetActive(false);
                }

                return;
            }
			
            _gamepadVisualCursor.gameObject.SetActive(true);
            _gamepadVisualCursor.position = _converter.PointToWorld(_currentCursorTile.ToInt2());
            
            var troopChanged = false;
            var troop = _controllerUtility.GetTroopAtTile(_currentCursorTile);
            // Previews only appear for a troop under the cursor outside ability targeting, on the
            // local team's turn with no spell in progress, and only when the troop differs from
            // the last one.
            if (troop != null && _stateMachine.CurrentStateType != State.ChoosingAbilityTarget)
            {
                var currentTroop = _battleFacade.Troops.Current;
                if (_battleFacade.Teams.IsCurrentLocal && _battleSpellController.CurrentState == AbstractHumanBattleSpellController.State.None)
                {
                    if (_currentTroopAtPosition == null || _currentTroopAtPosition != troop)
                    {
                        troopChanged = true;
                        // A ranged troop already next to an enemy gets a notice for a target that
                        // is in ranged range but not melee range, instead of a damage preview.
                        if (currentTroop.GetCanAttackRanged()
                            && currentTroop.TeamId != troop.TeamId
                            && _battleFacade.Level.HasMeleeAttackableEnemiesAtCurrentPosition(
                                currentTroop)
                            && !BattleCalculator.GetIsWithinRange(currentTroop,
                                troop.Position, DamageType.Melee, _battleFacade.Level)
                            && BattleCalculator.GetIsWithinRange(currentTroop,
                                troop.Position, DamageType.Ranged, _battleFacade.Level))
                        {
                            _battleDamagePreview.ShowCannotUseRangedWhenNextToEnemy(troop);
                        }
                        else if (currentTroop.GetCanAttackOtherTroopMelee(
                                     troop,
                                     false))
                        {
                            _battleDamagePreview.Show(troop,
                                _enemiesWithinMeleeReach);
                        }
                        else if (currentTroop.GetIsRanged() && currentTroop.TeamId != troop.TeamId)
                        {
                            if (currentTroop.Restrictions.Any(restriction =>
                                    restriction == BattleTroopRestriction.Ammo))
                            {
                                _battleDamagePreview.ShowReloading(troop);
                            }
                        }
                    }
                }

                // Stored even when no preview was shown, so the next tick on the same troop does
                // not count as a change.
                _currentTroopAtPosition = troop;
            }
            else
            {
                _currentTroopAtPosition = null;
                _battleDamagePreview.Hide();
            }

            // Reset everything when you move the cursor to a new tile.
            if (_currentCursorTile != _currentHoverTile)
            {
                // Our current hover tile state
                _currentHoverTile = _currentCursorTile;
                _enemiesWithinMeleeReach =
                    _battleFacade.Level.AllEnemiesWithinMeleeReach(_battleFacade.Troops.Current,
                        false);
                _mapEntitiesWithinMeleeReach =
                    _battleFacade.Level.AllMapEntitiesWithinMeleeReach(_battleFacade.Troops.Current)
                        .ToList();
                // A path is computed only when the tile is walkable for the current team;
                // otherwise null is passed to the grid and path managers.
                _pathToCurrentTile = _battleFacade.Level.IsWalkable(_battleFacade.Teams.Current.Id, _currentHoverTile)
                    ? _battleFacade.Level.PointsInPath(_battleFacade.Troops.Current,
                        _battleFacade.Troops.Current.Position, _currentHoverTile) : null;
                
                // Managers
                _battleCursorManager.SetCurrentTile(_currentHoverTile);
                _battleHighlightManager.SetCurrentTile(_currentHoverTile);
                _battleGridManager.SetCurrentTile(_currentHoverTile, _pathToCurrentTile);
                _battleSpellController.SetCurrentTile(_currentHoverTile);
                _battlePathManager.SetCurrentTile(_currentHoverTile, _pathToCurrentTile);
            }

            // Set only under the local-turn, no-spell condition above, so inspect highlighting
            // follows the same rule as previews.
            if (troopChanged)
            {
                _battleHighlightManager.SetState(BattleHighlightManager.State.InspectTroop);
                _battleGridManager.SetInspectedTroop(_currentTroopAtPosition);
                _battleGridManager.SetState(BattleGridManager.State.InspectTroop);
            }
			
            // Click effect feedback.
            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.UIExtraButton1))
            {
	            // Pressing the button while details are open only closes them and skips the rest
	            // of this tick's inspect handling.
	            if(_showingInspectDetails)
	            {
		            ClearInspectTooltips();
		            return;
	            }
	            
                var mapEntity = _controllerUtility.GetMapEntityAtTile(_currentCursorTile);
                if (_currentTroopAtPosition != null)
                    ShowInspectDetails(_currentTroopAtPosition);
                else if (mapEntity != null)
                {
                    _entityToInspect = mapEntity;
                    ShowInspectDetails();
                }
                else
                {
                    // The effect position comes from the primary screen pointer, not from the
                    // cursor tile.
                    PlayClickOnGroundSpecialEffect(_inputManager.Screen.Primary.Position);
                    _soundManager.PostEvent("Common_InspectTile");

                    // Tile inspection opens only for tiles the current troop can reach with its
                    // MovesLeft.
                    if (_battleFacade.Level.IsPointWithinReach(_battleFacade.Troops.Current,
                        _battleFacade.Troops.Current.Position, _currentHoverTile,
                        _battleFacade.Troops.Current.MovesLeft))
                    {
                        _tileToInspect = _currentHoverTile.ToInt2();
                        _stateMachine.ChangeState(State.InspectTile);
                    }
                }
            }
        }
			
	/// <summary>
	/// Ability targeting is handled first and always returns. Otherwise the state defaults to
	/// ShowCurrentTroop, with destination and attack position set to the cursor tile. The troop,
	/// entity or ground branches choose a direct attack or a path, and any path reachable within
	/// MovesLeft switches to TroopMoveToPoint.
	/// </summary>
	private void HandleCursorConfirm()
	{
		if (!CanUseInput) return;
		
		// Using an ability
		if (_stateMachine.CurrentStateType == State.ChoosingAbilityTarget)
		{
			// An invalid target leaves the state unchanged.
			if (_abilityUtility.IsValidTargetForAbility(_battleFacade.Troops.Current, _currentCursorTile))
			{
				_battleFacade.Commands.UseTroopAbility(_battleFacade.Troops.Current.Id, _currentCursorTile);
				_battleHudSignals.OnEndAbilityTargeting.SafeInvoke(true);
			}
			return;
		}
		
		var attackTroop = _controllerUtility.GetTroopAtTile(_currentCursorTile);
		var mapEntity = _battleFacade.MapEntities.GetAt(_battleFacade.Teams.Current.Id, _currentCursorTile);

		var newState = State.ShowCurrentTroop;
		_movementReason = MovementReason.Explore;
		_movementDestination = _currentCursorTile;
		_positionToAttack = _currentCursorTile;
		
		PathNode[] path = null;
		// Only troops that can melee but not fire at range walk toward a target they can't hit
		// from where they stand.
		var hasMeleeOnlyAttack =
			_battleFacade.Troops.Current.GetCanAttackMelee() && !_battleFacade.Troops.Current.GetCanAttackRanged();
		if (attackTroop != null)
		{
			if (_battleFacade.Troops.Current.GetCanAttackOtherTroopAtAll(attackTroop))
			{
				if (_battleFacade.Commands.CanAttack(_battleFacade.Troops.Current.Id, attackTroop.Position))
				{
					_movementReason = MovementReason.Attack;
					newState = State.TroopAttack;
				}
				else if (hasMeleeOnlyAttack && _enemiesWithinMeleeReach.Contains(attackTroop)) 
				{
					_movementReason = MovementReason.Attack;
					path = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(_battleFacade.Troops.Current,
						attackTroop.Position).ToArray();
				}
			}
		}
		else if (mapEntity != null)
		{
			if (_battleFacade.Commands.CanAttack(_battleFacade.Troops.Current.Id, mapEntity.Position))
			{
				_movementReason = MovementReason.Attack;
				newState = State.TroopAttack;
			}
			else if (hasMeleeOnlyAttack && _mapEntitiesWithinMeleeReach.Contains(mapEntity))
			{
				_movementReason = MovementReason.Attack;
				path = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(_battleFacade.Troops.Current,
					mapEntity.Position).ToArray();
			} 
			else if (_battleFacade.Level.IsPointWithinReach(_battleFacade.Troops.Current,
				_battleFacade.Troops.Current.Position, mapEntity.Position,
				_battleFacade.Troops.Current.MovesLeft))
			{
				path = _battleFacade.Level.PointsInPath(
					_battleFacade.Troops.Current, _battleFacade.Troops.Current.Position, mapEntity.Position);
			}
		}
		else
		{
			// An empty tile gets a plain path to the cursor tile.
			path = _battleFacade.Level.PointsInPath(_battleFacade.Troops.Current,
				_battleFacade.Troops.Current.Position, _movementDestination);
		}

		if (path.IsReachable((float)_battleFacade.Troops.Current.MovesLeft, true))
		{
			// The destination becomes the path's last node. For a melee approach this is the
			// attack position, not the target's own tile.
			_movementDestination = path[path.Length - 1].point.ToVector2Int();
			newState = State.TroopMoveToPoint;
		}

		if (newState != State.ShowCurrentTroop)
		{
			// The sound depends on the movement reason, so walking to attack also plays the attack
			// click.
			var sound = _movementReason == MovementReason.Attack ? "Battle_ClickAttack" : "Common_SelectTile";
			_soundManager.PostEvent(sound);
		}
		// Called even for ShowCurrentTroop, so a confirm that does nothing still returns the state
		// to showing the current troop.
		_stateMachine.ChangeState(newState);
	}

		/// <summary>
		/// A pointer click on empty ground gives the same effect and sound as the gamepad inspect
		/// button on an empty tile.
		/// </summary>
		private void HandlePrimaryClick()
		{
			var mousePos = _controllerUtility.GetTileAtMousePos(true);

			if (_controllerUtility.GetTroopAtTile(mousePos) == null &&
			      _controllerUtility.GetMapEntityAtTile(mousePos) == null)
		    {
			    PlayClickOnGroundSpecialEffect(_inputManager.Screen.Primary.Position);
			    _soundManager.PostEvent("Common_InspectTile");
		    }
		}

		protected override void HandleNewTurn(OnNewTurnPayload payload)
        {
            base.HandleNewTurn(payload);
            // Dropping the cursor means the next stick step restarts from the new current troop.
            _hasCursorTile = false;
            _currentCursorTile = new Vector2Int(-1, -1);
        }

        protected override void HandleSpellCastBegin(ISpellDefinition definition)
        {
            _battleSpellController.HandleSpellCastBegin(definition);
            _stateMachine.ChangeState(State.CastingSpell);
            // Spell targeting starts at the cursor tile if there is one, otherwise at the current
            // troop.
            var originTile = _hasCursorTile ? _currentCursorTile : _battleFacade.Troops.Current.Position;
            _battleSpellController.SetCurrentTile(originTile);            
        }
        

		/// <summary>
		/// Rebuilds the enemy points on each entry. An enemy under the cursor is preselected;
		/// otherwise the grid shows all influence, and navigation starts from the cursor or the
		/// current troop.
		/// </summary>
		protected override void HandleShowAllEnemyInfluenceEnter()
		{
			// Setup the gamepad navigation.
			_navigatePoints.Rects.Clear();

			// The pooled list is returned when the using block ends, after AddPoints has received
			// it.
			using (CollectionPool<List<Vector2Int>, Vector2Int>.Get(out var points))
			{
				var selectionIndex = -1;
				var cursorTile = _hasCursorTile ? (Vector2Int?) _currentCursorTile : null;
				var searchIndex = 0;
				foreach (var troop in _battleFacade.Troops.GetAllEnemiesOf(_battleFacade.Teams.Current.Id))
				{
					points.Add(troop.Position);

					// Comparing with a null cursorTile is false, so there is no preselection
					// without a cursor.
					if (troop.Position == cursorTile)
						selectionIndex = searchIndex;
					
					searchIndex++;
				}
				
				_navigatePoints.AddPoints(points);

				if (selectionIndex < 0)
				{
					_battleGridManager.SetState(BattleGridManager.State.ShowAllEnemyInfluence);
					var selectFrom = _hasCursorTile ? _currentCursorTile : _battleFacade.Troops.Current.Position;
					_navigatePoints.StartPosition = math.float2(selectFrom.x, selectFrom.y);
				}
				else _navigatePoints.Selected = selectionIndex;
			}
		}
		
		protected override void HandleChoosingAbilityTargetEnter()
		{
			base.HandleChoosingAbilityTargetEnter();
			// Registers a cancel callback at the Battle input level for the time spent choosing an
			// ability target.
			_inputManager.AddInputCallback(InputLevel.Battle, InputActions.UI.Cancel, HandleCancelInputCallback);
		}
	}
}
