/*
 * Shows a blocking system message while the game is in gamepad mode and no usable gamepad is
 * present, and hides it once one returns. A check runs one frame after each controls change and
 * each time the process returns to the Running state. The check shows or hides the message only
 * when its result differs from what is currently shown. While the message is up, the handler also
 * registers as a button poller at the Blocker input level.
 */
using System;
using Bitwave.Platform;
using Bitwave.Platform.EOS.Social;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Menu.Gamepad
{
    public class GamepadDisconnectHandler : IInitializable, IDisposable
    {
        [Inject] private IInputManager _inputManager;
        [Inject] private IPlatformManager _platformManager;
        [Inject] private PlatformInformation _platformInformation;
        [Inject] private IProcessLifetimeManager _processLifetimeManager;
        [Inject] private IBlockingSystemMessageMenu _blockingMenu;
        [Inject] private ILocalizationManager _localization;
        [Inject] private Fennelia.Utilities.IAsyncTaskProcessor _taskProcessor;

        /// <summary>
        /// Tracks whether the message is up, so that Show and Hide calls and input registration
        /// stay paired.
        /// </summary>
        private bool _isShowingPopup;

        [Inject]
        public GamepadDisconnectHandler()
        {

        }

        public void Initialize()
        {
            _inputManager.OnControlsChanged += HandleControlsChanged;
            _processLifetimeManager.OnStateChanged += HandleProcessStateChanged;
        }

        private void HandleProcessStateChanged(ProcessState state)
        {
            if (state == ProcessState.Running)
            {
                HandleControlsChanged();
            }
        }

        public void Dispose()
        {
            _inputManager.OnControlsChanged -= HandleControlsChanged;
            _processLifetimeManager.OnStateChanged -= HandleProcessStateChanged;
        }

        private void HandleControlsChanged()
        {
            // The check waits for the next frame through the task processor instead of running
            // inside the event.
            _taskProcessor.WaitForNextFrame()
                .Wait(HandleControlsChangedDelayed);
        }

        private void HandleControlsChangedDelayed()
        {
            bool shouldDisplay = false;
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                // On these platforms, a native primary user with no associated gamepads counts as
                // disconnected, even if other gamepads are connected.
                if (_platformInformation.Platform.Includes(PlatformMask.EpicOnlineServices | PlatformMask.Steam | PlatformMask.ModIO))
                {
                    if (_platformManager.PrimaryUser is INativeLocalUser nativeLocalUser)
                    {
                        using PooledObject<System.Collections.Generic.List<UnityEngine.InputSystem.Gamepad>> _ = ListPool<UnityEngine.InputSystem.Gamepad>.Get(out var devices);
                        _platformManager.GetAssociatedGamepads(nativeLocalUser.NativeID, devices);
                        shouldDisplay |= devices.Count == 0;
                    }
                }

                // In gamepad mode, having no connected gamepad at all also shows the message;
                // outside gamepad mode the message is always hidden.
                shouldDisplay |= _inputManager.GetConnectedGamepadCount() == 0;
            }
            if (shouldDisplay != _isShowingPopup)
            {
                _isShowingPopup = shouldDisplay;

                if (shouldDisplay)
                {
                    const string TitleKey = "Common/GamepadDisconnectMenu/Title.Gamepad";
                    const string ContentKey = "Common/GamepadDisconnectMenu/Content.Gamepad";

                    var title = _localization.Localize(TitleKey);
                    var content = _localization.Localize(ContentKey);

                    _blockingMenu.Show(this, title, content);
                    _inputManager.RegisterAsButtonPoller(this, InputLevel.Blocker);
                }
                else
                {
                    _blockingMenu.Hide(this);
                    _inputManager.Unregister(this);
                }
            }
        }

        [System.Diagnostics.Conditional("DBG_GAMEPAD_DISCONNECT_MENU")]
        private void DbgDisplay<T>(string path, T val)
        {

        }
    }
}
