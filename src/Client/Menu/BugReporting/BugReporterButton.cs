/*
 * Connects a UI button, and a gamepad hold-to-submit hotkey, to opening the bug reporter. The
 * installer binds the button on this object and a HoldToSubmit found among its children to
 * BugReporterButton only. It also binds BugReporterButton non-lazily, so Zenject creates it and
 * calls Initialize and Dispose. On PlayStation 4, PlayStation 5 and Switch, Initialize hides the
 * button and subscribes to nothing. On other platforms a click opens the reporter, and the hotkey
 * stays registered only while the gamepad debug modifier is held. The tooltip key follows the
 * current input mode.
 */
using System;
using Fennelia.Client.InputManagement;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

#nullable enable

namespace SongsOfConquest.Client.Menu.BugReporting
{
    [RequireComponent(typeof(UIButton))]
    public class BugReporterButtonInstaller : MonoInstaller<BugReporterButtonInstaller>
    {
        public override void InstallBindings()
        {
            Container.Bind<IUIButton>().FromInstance(GetComponent<UIButton>()).AsSingle().WhenInjectedInto<BugReporterButton>();
            // Passing true also searches inactive children; if none has a HoldToSubmit, null is
            // bound, and Dispose checks for it.
            Container.Bind<HoldToSubmit>().FromInstance(GetComponentInChildren<HoldToSubmit>(true)).AsSingle().WhenInjectedInto<BugReporterButton>();
            // NonLazy makes the container create the button at install time, so Initialize runs
            // even though nothing asks for the instance.
            Container.BindInterfacesAndSelfTo<BugReporterButton>().AsSingle().NonLazy();
        }
    }

    public class BugReporterButton : IInitializable, IDisposable
    {
        private IUIButton _button;
        private HoldToSubmit _holdToSubmit;
        private readonly IMenuSystem _menuSystem;
        private readonly GamepadGlobalHotkeys _gamepadGlobalHotkeys;
        private readonly IInputManager _inputManager;
        private readonly ILog _log;
        private readonly PlatformInformation _platformInformation;

        [Inject]
        public BugReporterButton(
            IUIButton button, 
            HoldToSubmit holdToSubmit,
            IMenuSystem menuSystem, 
            GamepadGlobalHotkeys gamepadGlobalHotkeys,
            IInputManager inputManager,
            ILog log,
            PlatformInformation platformInformation)
        {
            _button = button;
            _holdToSubmit = holdToSubmit;
            _menuSystem = menuSystem;
            _gamepadGlobalHotkeys = gamepadGlobalHotkeys;
            _inputManager = inputManager;
            _log = log;
            _platformInformation = platformInformation;
        }

        public void Initialize()
        {
            // Disabled on console platforms
            if ((PlatformMask.PlayStation4 | PlatformMask.PlayStation5 | PlatformMask.Switch).Includes(_platformInformation.Platform))
            {
                // Returning here leaves no handlers attached; Dispose still removes them, and
                // removing a delegate that was never added has no effect.
                _button.Active = false;
                return;
            }

            _button.OnClicked += HandleButtonClicked;
            _gamepadGlobalHotkeys.OnDebugModifierDownChanged += HandleDebugDebugModifierChanged;

            _inputManager.OnControlsChanged += HandleControlsChanged;

            // Called once here so the tooltip matches the input mode at start-up, before any
            // change event fires.
            HandleControlsChanged();
        }

        public void Dispose()
        {
            _button.OnClicked -= HandleButtonClicked;
            _button = null!;

            if (_holdToSubmit != null)
            {
                _holdToSubmit.UnregisterInput(false);
                _holdToSubmit = null!;
            }
            
            _gamepadGlobalHotkeys.OnDebugModifierDownChanged -= HandleDebugDebugModifierChanged;
            _inputManager.OnControlsChanged -= HandleControlsChanged;
        }

        private void HandleControlsChanged()
        {
            _button.Tooltip.TextKey = _inputManager.CurrentInputMode == InputMode.KeyboardAndMouse
                                          ? "Common/BugReporter/ReportButton/Tooltip"
                                          : "Common/BugReporter/ReportButton/Tooltip.Gamepad";
        }

        /// <summary>
        /// The hold input is registered only while the debug modifier is down and removed when it
        /// is released, so the hotkey works only as a combination with the modifier.
        /// </summary>
        private void HandleDebugDebugModifierChanged(bool modifierDown)
        {
            if (modifierDown)
            {
                _holdToSubmit.RegisterInput(InputLevel.Common, InputActions.Gamepad.DebugShowBugReporter, HandleGamepadHotkey);
            }
            else
            {
                _holdToSubmit.UnregisterInput(false);
            }
        }

        private void HandleGamepadHotkey()
        {
            _log.Info("Bug Reporting Gamepad Hotkey Activated");
            // The hotkey, the button and the keyboard shortcut poller all open the reporter
            // through the same ShowBugReporter(false) call.
            _menuSystem.ShowBugReporter(false);
        }

        private void HandleButtonClicked()
        {
            _log.Info("Bug Reporting Button Pressed");
            _menuSystem.ShowBugReporter(false);
        }
    }
}
