// Stand-in for the input system's devices and controls: no device is connected unless a caller adds one (gamepads only), every current device is null and controls rest.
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
    }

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
        public static IReadOnlyList<Gamepad> all => InputSystem.devices.OfType<Gamepad>().ToList();
    }
}
