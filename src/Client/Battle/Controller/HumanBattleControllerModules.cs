using SongsOfConquest.Client.InputManagement;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Controller
{
    // Mouse and keyboard input for the human battle controller: the hovered tile follows the
    // pointer while the module is active.
    public class MouseKeyboardHumanBattleControllerModule : HumanBattleController.AbstractInputModule
    {
        public override void SetActive(bool active)
        {
            _isActive = active;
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
