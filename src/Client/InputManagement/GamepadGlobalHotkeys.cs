using System;
using SongsOfConquest.Client.InputManagement;
using Zenject;

namespace Fennelia.Client.InputManagement
{
    // Watches the gamepad debug modifier (the left stick press) every frame and reports when it
    // goes down or up; other gamepad shortcuts combine with it.
    public class GamepadGlobalHotkeys : ITickable
    {
        private readonly IInputManager _inputManager;
        private bool _debugModifierDown;

        public GamepadGlobalHotkeys(IInputManager inputManager)
        {
            _inputManager = inputManager;
        }

        public event Action<bool> OnDebugModifierDownChanged;

        public void Tick()
        {
            bool down = _inputManager.IsKeyHeld(this, InputActions.Gamepad.DebugModifier);
            if (down == _debugModifierDown)
            {
                return;
            }

            _debugModifierDown = down;
            OnDebugModifierDownChanged?.Invoke(down);
        }
    }
}
