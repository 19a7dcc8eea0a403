using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using UnityEngine;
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

        private void HandleSpellbookHotkey()
        {
            if (!_isActive || _hudStateHandler == null || !_battleFacade.IsBattleActive)
            {
                return;
            }

            (_battleFacade.Teams.Current == _battleFacade.Teams.AttackingTeam ? _hudStateHandler.AttackerSpellsHUD : _hudStateHandler.DefenderSpellsHUD)?.ShowSpellbook();
        }

        private void HandleSecondaryClick()
        {
            MoveOrAttack(_controllerUtility.GetTileAtMousePos());
        }

        public override void OnTick()
        {
            if (!_isActive || Controller == null)
            {
                return;
            }

            SetHoverTile(_controllerUtility.GetTileAtMousePos());
            // A troop inspected under the pointer shows its tooltip.
            if (Controller.StateMachine.CurrentStateType == State.InspectTroop && !Controller.ShowingInspectDetails)
            {
                Controller.ShowInspectDetails(Controller.TroopToInspect);
            }
        }
    }

    // Gamepad input for the human battle controller: the stick steps the hovered tile one tile
    // at a time (a new step needs the stick to come back first), the first step of a turn or after
    // a cancel from the current troop; the cursor confirm acts on the hovered tile as the mouse's
    // secondary click does, the inspect button inspects it, the influence button shows all enemies'
    // influence while held, and the end-turn button ends a local turn.
    public class GamepadHumanBattleControllerModule : HumanBattleController.AbstractInputModule
    {
        private const float StickThreshold = 0.5f;
        private bool _stickHeld;
        private bool _hasCursorTile;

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
                _inputManager.AddInputCallback(InputLevel.Global_Normal, InputActions.Common.EndTurn, HandleEndTurnHotkey);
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

        public override void HandleNewTurn(OnNewTurnPayload payload)
        {
            _hasCursorTile = false;
        }

        public override void OnTick()
        {
            if (!_isActive || Controller == null)
            {
                return;
            }

            // Cancel takes the cursor away: the (-1, -1) sentinel marks no tile.
            if (_inputManager.IsKeyDown(this, InputActions.Gamepad.CursorCancel))
            {
                _hasCursorTile = false;
                SetHoverTile(new Vector2Int(-1, -1));
            }

            if (_hasCursorTile && _inputManager.IsKeyDown(this, InputActions.Gamepad.CursorConfirm))
            {
                MoveOrAttack(Controller.CurrentHoverTile);
            }

            if (_hasCursorTile && _inputManager.IsKeyDown(this, InputActions.Gamepad.UIExtraButton2))
            {
                Inspect(Controller.CurrentHoverTile);
            }

            // The influence button shows all enemies' influence while it is held, except while a
            // troop moves or strikes or a spell is picked or cast.
            if (Controller.StateMachine.CurrentStateType is not (State.SpellBookOpen or State.TroopAttack or State.TroopMoveToPoint or State.CastingSpell))
            {
                if (_inputManager.IsKeyDown(this, InputActions.Battle.ShowAllEnemyInfluence))
                    Controller.StateMachine.ChangeState(State.ShowAllEnemyInfluence);
                else if (_inputManager.IsKeyUp(this, InputActions.Battle.ShowAllEnemyInfluence))
                    Controller.StateMachine.ChangeState(State.ShowCurrentTroop);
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
            Vector2Int tile = (_hasCursorTile ? Controller.CurrentHoverTile : _battleFacade.Troops.Current.Position) + step;
            _hasCursorTile = true;
            SetHoverTile(tile);
        }

        // The inspect button shows the details of the troop or map object on the cursor's tile (a
        // second press closes them), or inspects a ground tile the current troop can reach.
        private void Inspect(Vector2Int tile)
        {
            if (Controller.ShowingInspectDetails)
            {
                Controller.ClearInspectTooltips();
                return;
            }

            IBattleTroopState troop = _controllerUtility.GetTroopAtTile(tile);
            IMapEntity mapEntity = _controllerUtility.GetMapEntityAtTile(tile);
            if (troop != null)
            {
                Controller.ShowInspectDetails(troop);
            }
            else if (mapEntity != null)
            {
                Controller.EntityToInspect = mapEntity;
                Controller.ShowInspectDetails();
            }
            else
            {
                Controller.PlayClickOnGroundSpecialEffect(_inputManager.Screen.Primary.Position);
                _soundManager.PostEvent("Common_InspectTile");
                IBattleTroopState current = _battleFacade.Troops.Current;
                if (_battleFacade.Level.IsPointWithinReach(current, current.Position, tile, current.MovesLeft))
                {
                    Controller.TileToInspect = tile.ToInt2();
                    Controller.StateMachine.ChangeState(State.InspectTile);
                }
            }
        }
    }
}
