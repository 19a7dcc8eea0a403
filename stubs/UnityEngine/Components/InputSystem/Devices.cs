// Stand-in for the input system's devices and controls: a keyboard and a mouse are attached, gamepads are added and removed by callers; a button the player presses is reported to onAnyButtonPress and reads pressed during the next frame; a gamepad stick pushed is reported to onStickPush; axes read rest.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed
    }

    // The connected devices: added and removed by callers, each change reported to onDeviceChange.
    public static class InputSystem
    {
        private static readonly List<InputDevice> connected = new List<InputDevice>();

        public static IReadOnlyList<InputDevice> devices => connected;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        // Each press of a button or key, with the control that was pressed.
        public static event Action<InputControl> onAnyButtonPress;

        // Each push of a gamepad stick, with the stick and how far it is pushed.
        public static event Action<InputControl, Vector2> onStickPush;

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            TDevice device = new TDevice();
            connected.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (connected.Remove(device))
            {
                onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
            }
        }

        // Presses the control of that name on the device that has it (a gamepad's buttons, the mouse's buttons, else a keyboard key); false when no connected device has it.
        public static bool PressButton(string name)
        {
            InputDevice device = Gamepad.ButtonNames.Contains(name) ? Gamepad.all.LastOrDefault()
                : Mouse.ButtonNames.Contains(name) ? Mouse.current : Keyboard.current;
            if (device == null)
            {
                return false;
            }
            Input.Press(device is Mouse ? "Mouse" + Array.IndexOf(Mouse.ButtonNames, name) : name);
            onAnyButtonPress?.Invoke(new Controls.ButtonControl(name, device));
            return true;
        }

        // Pushes a stick of the last connected gamepad ("Left Stick", "Right Stick") that far; false when no gamepad has it.
        public static bool PushStick(string name, Vector2 value)
        {
            Gamepad gamepad = Gamepad.all.LastOrDefault();
            if (gamepad == null || !Gamepad.StickNames.Contains(name))
            {
                return false;
            }
            onStickPush?.Invoke(new Controls.Vector2Control(name, gamepad), value);
            return true;
        }
    }

    public abstract class InputControl
    {
        public string name { get; protected set; }

        public InputDevice device { get; protected set; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        // Nothing feeds an axis, so it reads its resting value.
        public TValue ReadValue()
        {
            return default;
        }
    }

    namespace Controls
    {
        public class ButtonControl : InputControl<float>
        {
            public ButtonControl(string name, InputDevice device)
            {
                this.name = name;
                this.device = device;
            }

            public bool wasPressedThisFrame => Input.IsDown(name);

            // Held down by the player for as long as it sets so (a click with Ctrl held).
            public bool isPressed { get; set; }
        }

        public class KeyControl : ButtonControl
        {
            public KeyControl(string name, InputDevice device) : base(name, device)
            {
            }
        }

        public class Vector2Control : InputControl<Vector2>
        {
            public Vector2Control()
            {
            }

            public Vector2Control(string name, InputDevice device)
            {
                this.name = name;
                this.device = device;
            }
        }
    }

    public abstract class InputDevice : InputControl
    {
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        public Keyboard()
        {
            bKey = new Controls.KeyControl("B", this);
            ctrlKey = new Controls.KeyControl("Ctrl", this);
        }

        public Controls.KeyControl ctrlKey { get; }

        public Controls.KeyControl bKey { get; }
    }

    public class Mouse : InputDevice
    {
        internal static readonly string[] ButtonNames = { "Left Button", "Right Button" };

        public static Mouse current { get; } = new Mouse();

        public Controls.Vector2Control scroll { get; } = new Controls.Vector2Control();
    }

    public class Gamepad : InputDevice
    {
        internal static readonly string[] ButtonNames =
        {
            "Button South", "Button East", "Button North", "Button West", "Dpad Up", "Dpad Down", "Dpad Left", "Dpad Right",
            "Left Shoulder", "Right Shoulder", "Left Trigger", "Right Trigger", "Left Stick Press", "Right Stick Press", "Select", "Start"
        };

        internal static readonly string[] StickNames = { "Left Stick", "Right Stick" };

        public static IReadOnlyList<Gamepad> all => InputSystem.devices.OfType<Gamepad>().ToList();
    }

    namespace XInput
    {
        // An Xbox pad, the kind that the player connects.
        public class XInputController : Gamepad
        {
        }
    }
}
