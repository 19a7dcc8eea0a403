// Stand-in for the input system's devices and controls: no device is ever connected, so every current device is null and controls rest.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        // Nothing feeds a control, so it reads its resting value.
        public TValue ReadValue()
        {
            return default;
        }
    }

    namespace Controls
    {
        public class ButtonControl : InputControl<float>
        {
            public bool wasPressedThisFrame => false;
        }

        public class KeyControl : ButtonControl
        {
        }

        public class Vector2Control : InputControl<Vector2>
        {
        }
    }

    public abstract class InputDevice : InputControl
    {
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => null;

        public Controls.KeyControl bKey { get; } = new Controls.KeyControl();
    }

    public class Mouse : InputDevice
    {
        public static Mouse current => null;

        public Controls.Vector2Control scroll { get; } = new Controls.Vector2Control();
    }

    public class Gamepad : InputDevice
    {
    }
}
