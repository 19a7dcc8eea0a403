/*
 * Turns raw device events into action presses, sends each press to the callbacks at the highest
 * listening input level, and records it so that pollers can ask about it in later frames. The
 * constructor loads the saved keyboard overrides and subscribes to the input system's device,
 * button and stick events; Dispose undoes both. Button and stick events go through TriggerBound to
 * Trigger, which checks squelches, updates the control scheme, stores the press in _presses, runs
 * the chosen callbacks and forwards UI actions to the selected object. The Is… and GetStick
 * queries read _presses back by frame offset and owner level. Rebinding, override storage and
 * button-name lookups all read the static Defaults table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement.Screen;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    // Keeps action callbacks and button pollers per input level and routes each pressed action
    // to the highest level that listens for it. A key or button pressed on a device triggers the
    // actions bound to it (or the action it names), a gamepad stick pushed those bound to it with
    // the push; a mouse button clicks the screen. A press is seen by pollers during the frame
    // after it.
    public class InputManager : IInputManager, IDisposable
    {
        /// <summary>
        /// PlayerPrefs key under which SaveOverrides writes one "identifier=binding" line per
        /// override and from which LoadOverrides reads them back.
        /// </summary>
        private const string OverridesKey = "Input/BindingOverrides";
        /// <summary>
        /// Levels at or above this value never compete for the top level; their callbacks run only
        /// when no callback at the top level takes the press.
        /// </summary>
        private const int NeverBlockedLevel = (int)InputLevel.Any;

        /// <summary>
        /// Binding strings list alternatives separated by " | "; a null string means the action has
        /// no binding on that device.
        /// </summary>
        private readonly struct DefaultBinding
        {
            public DefaultBinding(string keyboard, string gamepad, string subCategory, bool overrideable)
            {
                Keyboard = keyboard;
                Gamepad = gamepad;
                SubCategory = subCategory;
                Overrideable = overrideable;
            }

            public string Keyboard { get; }
            public string Gamepad { get; }
            public string SubCategory { get; }
            public bool Overrideable { get; }
        }

        /// <summary>
        /// Built once for the type. Its keys are the only actions a button can name directly, and
        /// only its overrideable entries are loaded, listed as overrideable, or returned by
        /// TryGetOverride.
        /// </summary>
        private static readonly Dictionary<ActionReference, DefaultBinding> Defaults = CreateDefaults();

        /// <summary>
        /// Kept in registration order with no duplicate check, so one callback can be listed
        /// several times, even at different levels.
        /// </summary>
        private readonly List<(InputLevel Level, InputCallback Callback)> _callbacks = new List<(InputLevel, InputCallback)>();
        /// <summary>
        /// Compared by reference, so owners that override Equals stay distinct; each owner has
        /// exactly one level, and registering again moves it.
        /// </summary>
        private readonly Dictionary<object, InputLevel> _pollers = new Dictionary<object, InputLevel>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Only the latest press per action is kept; each trigger overwrites the frame and value
        /// that pollers will read.
        /// </summary>
        private readonly Dictionary<ActionReference, (int Frame, Vector2 Value)> _presses = new Dictionary<ActionReference, (int, Vector2)>();
        /// <summary>
        /// Starts at -2 so that frameCount &lt;= -1 in IsAnyInputHeld is false before any button
        /// has been pressed.
        /// </summary>
        private int _lastButtonPressFrame = -2;
        /// <summary>
        /// Frame in which each action was squelched; only a press in exactly that frame is dropped
        /// or hidden.
        /// </summary>
        private readonly Dictionary<ActionReference, int> _squelchFrames = new Dictionary<ActionReference, int>();
        private readonly Dictionary<ActionReference, string> _overrides = new Dictionary<ActionReference, string>();
        /// <summary>
        /// Starts at -2 so that the frame &lt;= -1 test in IsSquelched never blocks UI actions
        /// before the first squelch.
        /// </summary>
        private int _uiSquelchFrame = -2;
        private bool _gamepadSeen;
        /// <summary>
        /// At most one pending rebind; AddOverride replaces it and the next keyboard press consumes
        /// it.
        /// </summary>
        private (ActionReference Action, Async<RebindingResponse> Response)? _rebind;

        /// <summary>
        /// Overrides are loaded before the event subscriptions, so the first handled press already
        /// sees them. The subscriptions stay active until Dispose.
        /// </summary>
        public InputManager()
        {
            LoadOverrides();
            InputManagerStaticAccessUnsafe.SetCurrent(this);
            UnityEngine.InputSystem.InputSystem.onDeviceChange += HandleDeviceChange;
            UnityEngine.InputSystem.InputSystem.onAnyButtonPress += HandleButtonPress;
            UnityEngine.InputSystem.InputSystem.onStickPush += HandleStickPush;
        }

        // A gamepad added or removed: it counts as connected while the input system holds one. A
        // new gamepad takes over the scheme; the scheme stays when one goes, until another device is used.
        private void HandleDeviceChange(UnityEngine.InputSystem.InputDevice device, UnityEngine.InputSystem.InputDeviceChange change)
        {
            if (device is UnityEngine.InputSystem.Gamepad)
            {
                // Recomputed from the input system's own list, so removing one of two gamepads
                // leaves the flag true.
                _gamepadSeen = UnityEngine.InputSystem.Gamepad.all.Count > 0;
                // When the gamepad is added and the scheme actually switches, SetInputMode has
                // already raised OnControlsChanged. Otherwise the event is raised here. For
                // example, adding a second pad while already in gamepad mode makes SetInputMode
                // return false, so it fires once from this line.
                if (change != UnityEngine.InputSystem.InputDeviceChange.Added || !SetInputMode(InputMode.Gamepad))
                {
                    OnControlsChanged?.Invoke();
                }
            }
        }

        // A mouse button clicks the screen; a key or gamepad button names an action or triggers
        // every action whose binding on that device holds it.
        private void HandleButtonPress(UnityEngine.InputSystem.InputControl control)
        {
            // Recorded before any routing, so a mouse click, a named action and a rebinding key
            // all count for IsAnyInputHeld.
            _lastButtonPressFrame = Time.frameCount;
            if (control.device is UnityEngine.InputSystem.Mouse)
            {
                SetInputMode(InputMode.KeyboardMouse);
                ((ScreenInputResponse)(control.name == "Right Button" ? Screen.Secondary : Screen.Primary)).Click();
                return;
            }

            // The control's name is tried as an action identifier first. A match triggers that
            // action alone, before any pending rebind or binding lookup.
            var named = new ActionReference(control.name);
            if (Defaults.ContainsKey(named))
            {
                TriggerAction(named);
                return;
            }

            // Only keyboard keys finish a rebind; while one is pending, gamepad buttons still
            // trigger their bound actions.
            if (_rebind.HasValue && control.device is UnityEngine.InputSystem.Keyboard)
            {
                (ActionReference action, Async<RebindingResponse> response) = _rebind.Value;
                // Cleared before the response completes, so the pending request is consumed
                // exactly once.
                _rebind = null;
                bool cancelled = control.name == "Escape";
                if (!cancelled)
                {
                    // The raw control name becomes the keyboard binding; it stays in memory until
                    // SaveOverrides is called.
                    _overrides[action] = control.name;
                    OnBindingChanged?.Invoke(action);
                }

                // Both outcomes return without triggering anything, so the captured key, including
                // Escape, never acts as a press.
                response.Complete(new RebindingResponse { action = action, result = cancelled ? RebindingResult.CancelledByUser : RebindingResult.Success, message = cancelled ? "Cancelled" : string.Empty });
                return;
            }

            // A zero value lets TriggerBound look up the per-button value of axis actions.
            TriggerBound(control, default);
        }

        // A gamepad stick pushed triggers every action whose gamepad binding holds it, with the push.
        private void HandleStickPush(UnityEngine.InputSystem.InputControl control, Vector2 value)
        {
            TriggerBound(control, value);
        }

        // A press that a callback below the never-blocked level takes goes to no further action. A button
        // of an axis action (its binding names the negative, then the positive button) passes -1 or 1.
        private void TriggerBound(UnityEngine.InputSystem.InputControl control, Vector2 value)
        {
            bool gamepad = control.device is UnityEngine.InputSystem.Gamepad;
            // The scheme switches to the device that was used even when no binding matches it.
            SetInputMode(gamepad ? InputMode.Gamepad : InputMode.KeyboardMouse);
            foreach (KeyValuePair<ActionReference, DefaultBinding> entry in Defaults)
            {
                // A gamepad uses only its default binding. On the keyboard, an override replaces
                // the whole default string rather than adding to it.
                string binding = gamepad ? entry.Value.Gamepad
                    : _overrides.TryGetValue(entry.Key, out string custom) ? custom : entry.Value.Keyboard;
                // Position of the control among the binding's alternatives. For example, "Dpad
                // Down" in Navigate's gamepad string gives index 2; -1 means the action is not
                // bound to this control.
                int index = binding == null ? -1 : Array.IndexOf(binding.Split(" | "), control.name);
                // Actions are tried in the order Defaults enumerates them, and the loop stops at
                // the first one a top-level callback takes. Escape, for instance, reaches ExitMenu
                // and TogglePauseMenu only if Cancel was not taken. A button of an axis action
                // passes its AxisButtons entry: Dpad Down gives index 2, which is Vector2.down. A
                // stick push keeps its own value.
                if (index >= 0 && Trigger(entry.Key, value == default && AxisButtons.TryGetValue(entry.Key, out Vector2[] directions) ? directions[index] : value))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Raised when the scheme changes and when a gamepad is added or removed without a scheme
        /// change.
        /// </summary>
        public event Action OnControlsChanged;

        /// <summary>
        /// Raised for each action whose override is set, removed or cleared.
        /// </summary>
        public event Action<ActionReference> OnBindingChanged;

        public InputMode CurrentInputMode { get; private set; } = InputMode.KeyboardMouse;

        // The model of the last gamepad connected: an XInput pad is an Xbox one.
        public GamepadType CurrentGamepadType => UnityEngine.InputSystem.Gamepad.all.LastOrDefault() is UnityEngine.InputSystem.XInput.XInputController
            ? GamepadType.XboxOneController : GamepadType.Unknown;

        /// <summary>
        /// Unlike TopLevelFor, this counts every callback whatever its action, and it falls back to
        /// Global rather than int.MinValue when nothing sits below the never-blocked level.
        /// </summary>
        public InputLevel CurrentInputLevel
        {
            get
            {
                int top = _pollers.Values.Select(level => (int)level)
                    .Concat(_callbacks.Select(entry => (int)entry.Level))
                    .Where(level => level < NeverBlockedLevel)
                    .DefaultIfEmpty((int)InputLevel.Global)
                    .Max();
                return (InputLevel)top;
            }
        }

        public IScreen Screen { get; } = new ScreenInput();

        // Presses the action as if its bound input was used; value carries the axis or stick
        // deflection for axis and stick actions. An action bound only to a gamepad switches the
        // scheme to gamepad, one bound only to the keyboard switches it to keyboard and mouse.
        public void TriggerAction(ActionReference action, Vector2 value = default)
        {
            // The result of Trigger is dropped, so the caller cannot tell whether the press was
            // squelched or taken.
            Trigger(action, value);
        }

        // Every callback of the top level gets the press; only when there is none, each one never blocked
        // does. The UI's confirm, cancel and navigate actions then reach the selected object as submit,
        // cancel and move. True when a callback of the top level took the press.
        private bool Trigger(ActionReference action, Vector2 value)
        {
            int frame = Time.frameCount;
            // A squelched press is not recorded, does not change the scheme and does not reach the
            // selected UI object.
            if (IsSquelched(action, frame))
            {
                return false;
            }

            UpdateInputMode(action);
            // Pollers see this press by comparing the current frame to this one: one frame later
            // for down, held and stick, two frames later for up.
            _presses[action] = (frame, value);

            // Pollers count toward the top level even though they are never called. A poller above
            // every callback for the action therefore leaves no callback at the top, which hands
            // the press to the never-blocked callbacks.
            int top = TopLevelFor(action);
            // Copied to a list first, so callbacks can register or unregister during the loop
            // without breaking it.
            List<InputCallback> listeners = _callbacks.Where(entry => entry.Callback.Handles(action) && (int)entry.Level == top).Select(entry => entry.Callback).ToList();
            bool taken = listeners.Count > 0;
            if (!taken)
            {
                // When no callback sits at the top level, never-blocked callbacks get the press,
                // and the press still counts as not taken.
                listeners = _callbacks.Where(entry => entry.Callback.Handles(action) && (int)entry.Level >= NeverBlockedLevel).Select(entry => entry.Callback).ToList();
            }

            foreach (InputCallback callback in listeners)
            {
                // Each callback's exception is logged, so one failing callback does not stop the
                // rest.
                Invoke(callback, value);
            }

            // UI events go to the selected object whether or not a callback took the press.
            SendToSelected(action, value);
            return taken;
        }

        private static void SendToSelected(ActionReference action, Vector2 value)
        {
            GameObject selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }

            if (action == InputActions.UI.Confirm)
            {
                UnityEngine.EventSystems.ExecuteEvents.Execute(selected, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.submitHandler);
            }
            else if (action == InputActions.UI.Cancel)
            {
                UnityEngine.EventSystems.ExecuteEvents.Execute(selected, new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.cancelHandler);
            }
            else if (action == InputActions.UI.Navigate && value != Vector2.zero)
            {
                var move = new UnityEngine.EventSystems.AxisEventData(UnityEngine.EventSystems.EventSystem.current) { moveVector = value };
                // The larger axis decides the direction, and a tie goes vertical. For example,
                // (0.5, 0.5) gives Up, (-0.7, 0.2) gives Left and (0, -1) gives Down.
                move.moveDir = Mathf.Abs(value.x) > Mathf.Abs(value.y) ? (value.x > 0f ? UnityEngine.EventSystems.MoveDirection.Right : UnityEngine.EventSystems.MoveDirection.Left)
                    : value.y > 0f ? UnityEngine.EventSystems.MoveDirection.Up : UnityEngine.EventSystems.MoveDirection.Down;
                UnityEngine.EventSystems.ExecuteEvents.Execute(selected, move, UnityEngine.EventSystems.ExecuteEvents.moveHandler);
            }
        }

        public void AddInputCallback(ActionReference action, Action callback)
        {
            AddInputCallback(InputLevel.Global, action, callback);
        }

        public void AddInputCallback(InputLevel level, ActionReference action, Action callback)
        {
            AddInputCallback(level, new ActionCallback(action, callback));
        }

        public void AddInputCallback(InputLevel level, params InputCallback[] callbacks)
        {
            foreach (InputCallback callback in callbacks)
            {
                // Null entries are skipped; everything else is appended without checking for
                // duplicates.
                if (callback != null)
                {
                    _callbacks.Add((level, callback));
                }
            }
        }

        public bool RegisterAsButtonPoller(object owner, InputLevel level = InputLevel.Global)
        {
            // False for a null owner or an owner already at this level; otherwise the owner is
            // added or moved to the new level, and the method returns true.
            if (owner == null || _pollers.TryGetValue(owner, out InputLevel current) && current == level)
            {
                return false;
            }

            _pollers[owner] = level;
            return true;
        }

        public void Unregister(object owner)
        {
            // Matches callbacks by their Owner reference, so a null owner removes the callbacks
            // whose Owner is null.
            _callbacks.RemoveAll(entry => ReferenceEquals(entry.Callback.Owner, owner));
            if (owner != null)
            {
                _pollers.Remove(owner);
            }
        }

        public void Unregister(object owner, InputLevel level)
        {
            // Removes only this level's callbacks; the poller entry goes only if it is registered
            // at this same level.
            _callbacks.RemoveAll(entry => entry.Level == level && ReferenceEquals(entry.Callback.Owner, owner));
            if (owner != null && _pollers.TryGetValue(owner, out InputLevel pollerLevel) && pollerLevel == level)
            {
                _pollers.Remove(owner);
            }
        }

        public void UnregisterAll()
        {
            // Recorded presses, squelches, overrides and any pending rebind are left as they are.
            _callbacks.Clear();
            _pollers.Clear();
        }

        public bool IsKeyDown(object owner, ActionReference action)
        {
            // True only during the frame right after the trigger, and only if the owner's level is
            // at or above the action's top level.
            return IsPressSeen(owner, action, 1);
        }

        // A triggered press is released the frame after it was seen down.
        public bool IsKeyUp(object owner, ActionReference action)
        {
            return IsPressSeen(owner, action, 2);
        }

        // A triggered press is held during the frame after it, while it is seen down.
        public bool IsKeyHeld(object owner, ActionReference action)
        {
            return IsPressSeen(owner, action, 1);
        }

        // A button poller sees any key, mouse or gamepad button pressed in this or the last frame.
        public bool IsAnyInputHeld(object owner)
        {
            // The owner only has to be a registered poller; its level is not compared against
            // anything.
            return owner != null && _pollers.ContainsKey(owner) && Time.frameCount <= _lastButtonPressFrame + 1;
        }

        // A mouse button pressed or released reads so during the frame after.
        public bool IsMouseButtonDown(object owner, MouseButton button)
        {
            // Reads the legacy input state directly; the owner and its level are not consulted.
            return UnityEngine.Input.GetMouseButtonDown((int)button);
        }

        public bool IsMouseButtonUp(object owner, MouseButton button)
        {
            return UnityEngine.Input.GetMouseButtonUp((int)button);
        }

        public bool IsCtrlHeld()
        {
            // Reads the live keyboard state, bypassing bindings, overrides and input levels.
            return UnityEngine.InputSystem.Keyboard.current.ctrlKey.isPressed;
        }

        // The deflection of a triggered stick action, during the frame after it was triggered.
        public Vector2 GetStick(object owner, ActionReference action)
        {
            // Zero whenever IsPressSeen fails, including in every frame but the one after the
            // trigger.
            return IsPressSeen(owner, action, 1) ? _presses[action].Value : Vector2.zero;
        }

        // A gamepad counts as connected once a gamepad-only action has been pressed, until the input system reports the last gamepad removed.
        public int GetConnectedGamepadCount()
        {
            // Never more than 1, however many gamepads the input system holds.
            return _gamepadSeen ? 1 : 0;
        }

        public void SquelchBoundButtonUntilEndOfFrame(ActionReference action)
        {
            // Drops further triggers of this action in the current frame, and hides a press
            // already recorded in this frame from pollers in the next one.
            _squelchFrames[action] = Time.frameCount;
        }

        // UI actions are ignored for the rest of this frame and all of the next.
        public void SquelchUIEventsNextTick()
        {
            _uiSquelchFrame = Time.frameCount;
        }

        /// <summary>
        /// Gamepad mode ignores overrides. An unknown action or one with no binding for the current
        /// scheme yields an empty string. For example, Confirm in keyboard mode gives "[Enter]".
        /// </summary>
        public string GetMappedButtonName(ActionReference action, bool formatted = true)
        {
            string name = string.Empty;
            if (Defaults.TryGetValue(action, out DefaultBinding binding))
            {
                name = CurrentInputMode == InputMode.Gamepad
                    ? binding.Gamepad
                    : _overrides.TryGetValue(action, out string custom) ? custom : binding.Keyboard;
            }

            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            return formatted ? "[" + name + "]" : name;
        }

        public string AppendMappedButtonName(string text, ActionReference action)
        {
            string name = GetMappedButtonName(action);
            // The space and the name are added only when the action has a name for the current
            // scheme.
            return string.IsNullOrEmpty(name) ? text : text + " " + name;
        }

        public bool TryGetBindingMetadata(ActionReference action, out BindingMetadata metadata)
        {
            metadata = default;
            // Metadata comes only from the gamepad binding, so keyboard-only actions report false.
            if (!Defaults.TryGetValue(action, out DefaultBinding binding) || string.IsNullOrEmpty(binding.Gamepad))
            {
                return false;
            }

            // Spaces are removed from the whole binding string, so "Button South" becomes
            // "Gamepad_ButtonSouth".
            metadata.IconSpriteName = "Gamepad_" + binding.Gamepad.Replace(" ", string.Empty);
            return true;
        }

        public IEnumerable<BindingContainer> GetAllOverrideableActions()
        {
            // Built into a list at call time, so later override changes do not alter what was
            // returned.
            return Defaults.Where(entry => entry.Value.Overrideable).Select(entry => CreateContainer(entry.Key, entry.Value)).ToList();
        }

        public bool TryGetOverride(ActionReference action, out BindingContainer container)
        {
            container = default;
            // Also true for an overrideable action with no override set; its currentOverride is
            // then null.
            if (!Defaults.TryGetValue(action, out DefaultBinding binding) || !binding.Overrideable)
            {
                return false;
            }

            container = CreateContainer(action, binding);
            return true;
        }

        // A new binding is the next keyboard key pressed; Escape cancels the wait.
        public Async<RebindingResponse> AddOverride(ActionReference action)
        {
            // Replaces any pending request; the returned Async completes on the next keyboard key
            // that does not name an action.
            _rebind = (action, new Async<RebindingResponse>());
            return _rebind.Value.Response;
        }

        public Async<RebindingResponse> RemoveOverride(ActionReference action)
        {
            // The event fires only if an override existed, but the response reports success either
            // way.
            if (_overrides.Remove(action))
            {
                OnBindingChanged?.Invoke(action);
            }

            return Async<RebindingResponse>.MakePrecompleted(new RebindingResponse
            {
                action = action,
                result = RebindingResult.Success,
                message = string.Empty
            });
        }

        public void ClearAllOverrides()
        {
            // The keys are copied first because entries are removed inside the loop; one event
            // fires per removed override.
            foreach (ActionReference action in _overrides.Keys.ToList())
            {
                _overrides.Remove(action);
                OnBindingChanged?.Invoke(action);
            }
        }

        public void SaveOverrides()
        {
            // One "identifier=binding" per line, split back on the first '=' by LoadOverrides.
            // Nothing persists unless this is called.
            PlayerPrefs.SetString(OverridesKey, string.Join("\n", _overrides.Select(entry => entry.Key.Identifier + "=" + entry.Value)));
            PlayerPrefs.Save();
        }

        public void Dispose()
        {
            UnityEngine.InputSystem.InputSystem.onDeviceChange -= HandleDeviceChange;
            UnityEngine.InputSystem.InputSystem.onAnyButtonPress -= HandleButtonPress;
            UnityEngine.InputSystem.InputSystem.onStickPush -= HandleStickPush;
            // Clears the static reference only if it still points here, so a manager registered
            // later stays current.
            if (ReferenceEquals(InputManagerStaticAccessUnsafe.Current, this))
            {
                InputManagerStaticAccessUnsafe.SetCurrent(null);
            }
        }

        private void LoadOverrides()
        {
            // Blank lines are removed by the split, so an absent or empty preference loads
            // nothing.
            foreach (string line in PlayerPrefs.GetString(OverridesKey).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOf('=');
                // Skips lines with no '=' (-1) and lines whose identifier is empty (0).
                if (separator <= 0)
                {
                    continue;
                }

                var action = new ActionReference(line.Substring(0, separator));
                // Entries for unknown or non-overrideable actions are dropped; a repeated action
                // keeps its last line.
                if (Defaults.TryGetValue(action, out DefaultBinding binding) && binding.Overrideable)
                {
                    _overrides[action] = line.Substring(separator + 1);
                }
            }
        }

        private BindingContainer CreateContainer(ActionReference action, DefaultBinding binding)
        {
            // The default shown is always the keyboard binding, and the category comes from the
            // action itself.
            return new BindingContainer
            {
                action = action,
                categoryName = action.Category,
                subCategoryName = binding.SubCategory,
                defaultBinding = binding.Keyboard,
                currentOverride = _overrides.TryGetValue(action, out string custom) ? custom : null
            };
        }

        private bool IsSquelched(ActionReference action, int frame)
        {
            // Only an exact frame match counts, so a squelch lapses by itself at the next frame.
            if (_squelchFrames.TryGetValue(action, out int squelchFrame) && squelchFrame == frame)
            {
                return true;
            }

            // Squelching at frame 10 blocks UI-category actions in frames 10 and 11; they pass
            // again from frame 12.
            return action.Category == "UI" && frame <= _uiSquelchFrame + 1;
        }

        // The level an action press goes to: the highest poller or callback listening for it.
        private int TopLevelFor(ActionReference action)
        {
            // int.MinValue when nothing below the never-blocked level listens, so any owner level
            // then passes IsPressSeen. Poller levels count whatever the action.
            int top = int.MinValue;
            foreach (InputLevel level in _pollers.Values)
            {
                if ((int)level < NeverBlockedLevel)
                {
                    top = Math.Max(top, (int)level);
                }
            }

            foreach ((InputLevel level, InputCallback callback) in _callbacks)
            {
                if ((int)level < NeverBlockedLevel && callback.Handles(action))
                {
                    top = Math.Max(top, (int)level);
                }
            }

            return top;
        }

        private bool IsPressSeen(object owner, ActionReference action, int framesAfterPress)
        {
            // Exact frame equality: a query made in any other frame than the one offset asked for
            // returns false.
            if (!_presses.TryGetValue(action, out (int Frame, Vector2 Value) press) || Time.frameCount != press.Frame + framesAfterPress)
            {
                return false;
            }

            // A press recorded in a frame that was later squelched stays hidden from pollers.
            if (_squelchFrames.TryGetValue(action, out int squelchFrame) && squelchFrame == press.Frame)
            {
                return false;
            }

            // A null or unregistered owner is treated as Global.
            int ownerLevel = owner != null && _pollers.TryGetValue(owner, out InputLevel level) ? (int)level : (int)InputLevel.Global;
            // The owner sees the press only at or above the action's top level; a callback for the
            // action at a higher level hides it.
            return ownerLevel >= TopLevelFor(action);
        }

        private void UpdateInputMode(ActionReference action)
        {
            if (!Defaults.TryGetValue(action, out DefaultBinding binding))
            {
                return;
            }

            bool keyboard = !string.IsNullOrEmpty(binding.Keyboard);
            bool gamepad = !string.IsNullOrEmpty(binding.Gamepad);
            // Actions bound on both devices, or on neither, leave the scheme alone. Confirm (Enter
            // and Button South) does not switch, while the gamepad-only CursorConfirm switches to
            // gamepad and marks a gamepad as seen.
            if (keyboard == gamepad)
            {
                return;
            }

            _gamepadSeen |= gamepad;
            SetInputMode(gamepad ? InputMode.Gamepad : InputMode.KeyboardMouse);
        }

        // False when the scheme already was that one.
        private bool SetInputMode(InputMode mode)
        {
            if (mode == CurrentInputMode)
            {
                return false;
            }

            // The instance event fires first, then the static notification.
            CurrentInputMode = mode;
            OnControlsChanged?.Invoke();
            InputManagerStaticAccessUnsafe.NotifyControlsChanged(this);
            return true;
        }

        private static void Invoke(InputCallback callback, Vector2 value)
        {
            try
            {
                callback.Invoke(value);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        // The values that the buttons bound to an axis action pass, in the order of its bindings.
        private static readonly Dictionary<ActionReference, Vector2[]> AxisButtons = new Dictionary<ActionReference, Vector2[]>
        {
            [InputActions.UI.SwitchTab] = new[] { Vector2.left, Vector2.right },
            [InputActions.UI.Navigate] = new[] { Vector2.zero, Vector2.up, Vector2.down, Vector2.left, Vector2.right },
        };

        private static Dictionary<ActionReference, DefaultBinding> CreateDefaults()
        {
            var defaults = new Dictionary<ActionReference, DefaultBinding>();

            void Add(ActionReference action, string keyboard, string gamepad, string subCategory = "", bool overrideable = false)
            {
                // Dictionary.Add throws on a repeated action, so each action can be listed only
                // once.
                defaults.Add(action, new DefaultBinding(keyboard, gamepad, subCategory, overrideable));
            }

            void Hotkey(ActionReference action, string keyboard, string gamepad = null, string subCategory = "")
            {
                // Hotkeys are the only overrideable actions; all other entries have fixed
                // bindings.
                Add(action, keyboard, gamepad, subCategory, true);
            }

            Add(InputActions.UI.Cancel, "Escape", "Button East");
            Add(InputActions.UI.Confirm, "Enter", "Button South");
            Add(InputActions.UI.ExitMenu, "Escape", null);
            // The gamepad alternatives are in the same order as Navigate's AxisButtons entry,
            // which maps the D-pad to up, down, left and right.
            Add(InputActions.UI.Navigate, "Arrow Keys", "Left Stick | Dpad Up | Dpad Down | Dpad Left | Dpad Right");
            Add(InputActions.UI.Scroll, "Mouse Wheel", "Right Stick");
            // Q and E line up with SwitchTab's AxisButtons values, left and right.
            Add(InputActions.UI.SwitchTab, "Q | E", "Left Shoulder | Right Shoulder");

            Hotkey(InputActions.Common.EndTurn, "Shift | Enter", "Select");
            Hotkey(InputActions.Common.ToggleHUD, "Ctrl+H");
            Hotkey(InputActions.Common.TogglePauseMenu, "Escape", "Start");
            Hotkey(InputActions.Common.ToggleSpellBook, "B");

            Hotkey(InputActions.Adventure.KingdomOverviewCoop, "F1", null, "KingdomOverview");
            Hotkey(InputActions.Adventure.KingdomOverviewMarketplace, "F2", null, "KingdomOverview");
            Hotkey(InputActions.Adventure.KingdomOverviewOwnedEntities, "F3", null, "KingdomOverview");
            Hotkey(InputActions.Adventure.KingdomOverviewResearch, "F4", null, "KingdomOverview");
            Hotkey(InputActions.Adventure.KingdomOverviewTroopIncome, "F6", null, "KingdomOverview");
            Hotkey(InputActions.Adventure.MoveToDestination, "Space");
            Hotkey(InputActions.Adventure.NextCommander, "Tab", "Left Shoulder");
            Hotkey(InputActions.Adventure.NextTown, "T", "Right Shoulder");
            Hotkey(InputActions.Adventure.QuickLoad, "F9");
            Hotkey(InputActions.Adventure.QuickSave, "F5");
            ActionReference[] splits =
            {
                InputActions.Adventure.SplitTroopSize1, InputActions.Adventure.SplitTroopSize2, InputActions.Adventure.SplitTroopSize3,
                InputActions.Adventure.SplitTroopSize4, InputActions.Adventure.SplitTroopSize5, InputActions.Adventure.SplitTroopSize6,
                InputActions.Adventure.SplitTroopSize7, InputActions.Adventure.SplitTroopSize8, InputActions.Adventure.SplitTroopSize9,
                InputActions.Adventure.SplitTroopSize10
            };
            for (int i = 0; i < splits.Length; i++)
            {
                // (i + 1) % 10 binds sizes 1 to 9 to Shift+1 to Shift+9 and size 10 to Shift+0.
                Hotkey(splits[i], "Shift+" + ((i + 1) % 10), null, "SplitTroop");
            }

            Hotkey(InputActions.Adventure.ToggleInfoMode, "Alt", "Right Trigger");

            Hotkey(InputActions.Battle.ShowAllEnemyInfluence, "Ctrl", "Right Trigger");

            Add(InputActions.Camera.MoveCamera, "W | A | S | D", "Left Stick");
            Hotkey(InputActions.Camera.ResetZoom, "Home", "Right Stick Press");

            // Gamepad-only actions switch the scheme to gamepad whenever they are triggered.
            Add(InputActions.Gamepad.AdventureEastButton, null, "Button East");
            Add(InputActions.Gamepad.AdventureNorthButton, null, "Button North");
            Add(InputActions.Gamepad.AdventureSouthButton, null, "Button South");
            Add(InputActions.Gamepad.AdventureWestButton, null, "Button West");
            Add(InputActions.Gamepad.CursorCancel, null, "Button East");
            Add(InputActions.Gamepad.CursorConfirm, null, "Button South");
            Add(InputActions.Gamepad.DebugModifier, null, "Left Stick Press");
            Add(InputActions.Gamepad.DebugShowBugReporter, null, "Select");
            Add(InputActions.Gamepad.ExpandTooltips, null, "Left Trigger");
            Add(InputActions.Gamepad.MoveCursor, null, "Left Stick");
            Add(InputActions.Gamepad.OpenTroopHUD, null, "Dpad Down");
            Add(InputActions.Gamepad.SelectKingdomHUD, null, "Dpad Left");
            Add(InputActions.Gamepad.SelectTownList, null, "Dpad Up");
            Add(InputActions.Gamepad.SelectWielderList, null, "Dpad Right");
            Add(InputActions.Gamepad.ShowDebugTooltips, null, "Right Stick Press");
            Add(InputActions.Gamepad.Tutorial, null, "Select");
            Add(InputActions.Gamepad.UIExtraButton1, null, "Button West");
            Add(InputActions.Gamepad.UIExtraButton2, null, "Button North");
            Add(InputActions.Gamepad.WielderListLevelUp, null, "Button North");
            Add(InputActions.Gamepad.WielderListMoveToDestination, null, "Button West");
            Add(InputActions.Gamepad.WielderListOpenSpellbook, null, "Left Trigger");
            Add(InputActions.Gamepad.WielderListOpenWielderSheet, null, "Right Trigger");

            // Not overrideable, so these never appear in the rebinding lists.
            Add(InputActions.Trailer.Lighting_Heavy, "Ctrl+F11", null);
            Add(InputActions.Trailer.Lighting_Light, "Ctrl+F12", null);

            return defaults;
        }
    }

    // The input manager under the name some menus inject it by.
    public class UnityInputManager : InputManager
    {
    }
}
