using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement.Screen;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    // The client's view of player input: action callbacks and button pollers per input level,
    // the pointer, the control scheme and the hotkey bindings.
    public interface IInputManager
    {
        event Action OnControlsChanged;

        event Action<ActionReference> OnBindingChanged;

        InputMode CurrentInputMode { get; }

        GamepadType CurrentGamepadType { get; }

        // The highest level that holds a registration.
        InputLevel CurrentInputLevel { get; }

        IScreen Screen { get; }

        void AddInputCallback(ActionReference action, Action callback);

        void AddInputCallback(InputLevel level, ActionReference action, Action callback);

        void AddInputCallback(InputLevel level, params InputCallback[] callbacks);

        // Lets the owner poll buttons at the level; it blocks every lower level meanwhile.
        // Returns false when the owner was already polling at that level.
        bool RegisterAsButtonPoller(object owner, InputLevel level = InputLevel.Global);

        void Unregister(object owner);

        void Unregister(object owner, InputLevel level);

        void UnregisterAll();

        bool IsKeyDown(object owner, ActionReference action);

        bool IsKeyUp(object owner, ActionReference action);

        bool IsKeyHeld(object owner, ActionReference action);

        bool IsAnyInputHeld(object owner);

        bool IsMouseButtonDown(object owner, MouseButton button);

        bool IsMouseButtonUp(object owner, MouseButton button);

        bool IsCtrlHeld();

        Vector2 GetStick(object owner, ActionReference action);

        int GetConnectedGamepadCount();

        void SquelchBoundButtonUntilEndOfFrame(ActionReference action);

        void SquelchUIEventsNextTick();

        // The input bound to the action in the current scheme, e.g. "[Enter]", or bare when
        // formatted is false.
        string GetMappedButtonName(ActionReference action, bool formatted = true);

        string AppendMappedButtonName(string text, ActionReference action);

        bool TryGetBindingMetadata(ActionReference action, out BindingMetadata metadata);

        IEnumerable<BindingContainer> GetAllOverrideableActions();

        bool TryGetOverride(ActionReference action, out BindingContainer container);

        Async<RebindingResponse> AddOverride(ActionReference action);

        Async<RebindingResponse> RemoveOverride(ActionReference action);

        void ClearAllOverrides();

        void SaveOverrides();
    }

    public interface IControlChangeHandler
    {
        void OnControlsChanged(IInputManager inputManager);
    }

    // Reaches the live input manager from code outside injection, and tells registered handlers
    // when the control scheme changes.
    public static class InputManagerStaticAccessUnsafe
    {
        private static readonly List<IControlChangeHandler> Handlers = new List<IControlChangeHandler>();

        public static IInputManager Current { get; private set; }

        internal static void SetCurrent(IInputManager inputManager)
        {
            Current = inputManager;
        }

        public static void RegisterControlChangeHandler(IControlChangeHandler handler, bool invokeImmediately = false)
        {
            TryRegisterControlChangeHandler(handler);
            if (invokeImmediately && Current != null)
            {
                handler.OnControlsChanged(Current);
            }
        }

        public static bool TryRegisterControlChangeHandler(IControlChangeHandler handler)
        {
            if (handler == null || Handlers.Contains(handler))
            {
                return false;
            }

            Handlers.Add(handler);
            return true;
        }

        public static bool TryUnregisterControlChangeHandler(IControlChangeHandler handler)
        {
            return Handlers.Remove(handler);
        }

        internal static void NotifyControlsChanged(IInputManager inputManager)
        {
            foreach (IControlChangeHandler handler in Handlers.ToArray())
            {
                try
                {
                    handler.OnControlsChanged(inputManager);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
