using System.Linq;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Battle;
using UnityEngine;
using MovementReason = SongsOfConquest.Client.Battle.Controller.HumanBattleController.MovementReason;
using State = SongsOfConquest.Client.Battle.Controller.HumanBattleController.State;

namespace SongsOfConquest.Client.Battle.Controller
{
    // Mouse and keyboard input for the human battle controller: the hovered tile follows the
    // pointer while the module is active; a secondary click moves the current troop or attacks (a
    // troop, or a structure next to it);
    // the end-turn hotkey ends a local turn and the spellbook hotkey opens or closes the current
    // side's spellbook.
    public class MouseKeyboardHumanBattleControllerModule : HumanBattleController.AbstractInputModule
    {
        [Zenject.InjectOptional] private SongsOfConquest.Client.Battle.UI.BattleHUDStateHandler _hudStateHandler;
        [Zenject.InjectOptional] private _6_GameLogicLayer.Battle.Client.PathRenderer.IPathRenderer _pathRenderer;

        public override void SetActive(bool active)
        {
            _isActive = active;
        }

        public override void Initialize()
        {
            _inputManager.Screen.Secondary.OnClick += HandleSecondaryClick;
            _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.Common.EndTurn, HandleEndTurnHotkey);
            _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.Common.ToggleSpellBook, HandleSpellbookHotkey);
        }

        public override void Dispose()
        {
            _inputManager.Screen.Secondary.OnClick -= HandleSecondaryClick;
            _inputManager.Unregister(this);
        }

        private void HandleEndTurnHotkey()
        {
            if (!_isActive || Controller == null || Controller.StateMachine.CurrentStateType is State.SpellBookOpen or State.MenuSystemOpen
                || !_battleFacade.Commands.CanEndTurn())
            {
                return;
            }

            _battleHudSignals.OnControllerCancelCast?.Invoke();
            _battleFacade.Commands.EndTurn();
        }

        private void HandleSpellbookHotkey()
        {
            if (!_isActive || _hudStateHandler == null || !_battleFacade.IsBattleActive)
            {
                return;
            }

            (_battleFacade.Teams.Current == _battleFacade.Teams.AttackingTeam ? _hudStateHandler.AttackerSpellsHUD : _hudStateHandler.DefenderSpellsHUD)?.ShowSpellbook();
        }

        // An enemy in reach is attacked, an enemy further away is walked up to and then attacked,
        // and a free tile within the troop's moves is walked to.
        private void HandleSecondaryClick()
        {
            if (!_isActive || Controller == null || !_battleFacade.IsBattleActive || !_battleFacade.Teams.IsCurrentLocal
                || Controller.StateMachine.CurrentStateType is State.SpellBookOpen or State.MenuSystemOpen or State.CastingSpell or State.TroopMoveToPoint or State.TroopAttack)
            {
                return;
            }

            IBattleTroopState current = _battleFacade.Troops.Current;
            Vector2Int tile = _controllerUtility.GetTileAtMousePos();
            IBattleTroopState target = _controllerUtility.GetTroopAtTile(tile);
            Controller.PositionToAttack = tile;
            State next = State.TroopMoveToPoint;
            if (target != null && target.TeamId != current.TeamId)
            {
                Controller.MovementReason = MovementReason.Attack;
                PathNode[] path = _battleFacade.Level.GetPathToFirstMeleeAttackPosition(current, tile).ToArray();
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

            _soundManager.PostEvent(Controller.MovementReason == MovementReason.Attack ? "Battle_ClickAttack" : "Common_SelectTile");
            _pathRenderer?.Clear();
            Controller.StateMachine.ChangeState(next);
        }

        public override void OnTick()
        {
            if (!_isActive || Controller == null)
            {
                return;
            }

            SetHoverTile(_controllerUtility.GetTileAtMousePos());
        }

        private void SetHoverTile(Vector2Int tile)
        {
            if (tile == Controller.CurrentHoverTile)
            {
                return;
            }

            Controller.CurrentHoverTile = tile;
            _battleCursorManager.SetCurrentTile(tile);
            _battleHighlightManager.SetCurrentTile(tile);
            _battleSpellController.SetCurrentTile(tile);

            // The local current troop's path to the hovered free tile, the part within its moves first.
            _pathRenderer?.Clear();
            IBattleTroopState current = _battleFacade.Troops.Current;
            PathNode[] path = current != null && _battleFacade.Teams.IsCurrentLocal ? _battleFacade.Level.PointsInPath(current, current.Position, tile) : null;
            if (path != null && path.Length > 1)
            {
                _pathRenderer?.Draw(path, current.MovesLeft, current.Stats.Movement.GetValue(), path.Last(node => node.travelCost <= current.MovesLeft), path[path.Length - 1]);
            }
        }
    }

    // Gamepad input for the human battle controller: the stick steps the hovered tile one tile
    // at a time (a new step needs the stick to come back first).
    public class GamepadHumanBattleControllerModule : HumanBattleController.AbstractInputModule
    {
        private const float StickThreshold = 0.5f;
        private bool _stickHeld;

        public override void SetActive(bool active)
        {
            if (_isActive == active)
            {
                return;
            }

            _isActive = active;
            if (active)
            {
                _inputManager.RegisterAsButtonPoller(this, InputLevel.Global);
            }
            else
            {
                _inputManager.Unregister(this);
            }
        }

        public override void Dispose()
        {
            _inputManager.Unregister(this);
        }

        public override void OnTick()
        {
            if (!_isActive || Controller == null)
            {
                return;
            }

            Vector2 stick = _inputManager.GetStick(this, InputActions.Gamepad.MoveCursor);
            if (stick.magnitude < StickThreshold)
            {
                _stickHeld = false;
                return;
            }

            if (_stickHeld)
            {
                return;
            }

            _stickHeld = true;
            Vector2Int step = Mathf.Abs(stick.x) >= Mathf.Abs(stick.y)
                ? new Vector2Int(stick.x > 0 ? 1 : -1, 0)
                : new Vector2Int(0, stick.y > 0 ? 1 : -1);
            Vector2Int tile = Controller.CurrentHoverTile + step;
            Controller.CurrentHoverTile = tile;
            _battleCursorManager.SetCurrentTile(tile);
            _battleHighlightManager.SetCurrentTile(tile);
            _battleSpellController.SetCurrentTile(tile);
        }
    }
}
