/*
 * Keeps three debug UI toggles and three battle AI debugger windows in step both ways. Flipping a
 * toggle opens or closes its window, and any window opening or closing re-reads all three toggles
 * from the window manager. Initialize subscribes the handlers, may open the option debugger at
 * startup, then syncs the toggles. Dispose removes the same subscriptions.
 */
using System;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.UI;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
    public class BattleAiDebuggerManager : IInitializable, IDisposable
    {
        private Settings _settings;
        private ISceneDebuggerWindowManager _windowManager;

        public BattleAiDebuggerManager(Settings settings, ISceneDebuggerWindowManager windowManager)
        {
            _settings = settings;
            _windowManager = windowManager;
        }

        public void Initialize()
        {
            _settings.AIOptionDebuggerToggle.OnToggleValueChanged += HandleAiOptionDebuggerToggleChanged;
            _settings.AiLogToggle.OnToggleValueChanged += HandleAiLogToggleChanged;
            _settings.RegionDebuggerToggle.OnToggleValueChanged += HandleRegionDebuggerToggle;

            // The window is opened before the first refresh, so the option toggle starts out on
            // when this debugger is enabled at startup.
            if (AbstractAiOptionDebugger.StartWithOptionDebuggerEnabled())
                _windowManager.OpenWindow(SceneDebuggerWindowType.BattleAiOptionDebugger);

            // The sync runs before the window events are subscribed, so toggles match any windows
            // already open at this point.
            RefreshToggleValues();
            _windowManager.OnWindowOpened += RefreshToggleValues;
            _windowManager.OnWindowClosed += RefreshToggleValues;
        }

        /// <summary>
        /// Removes exactly the handlers Initialize added, so the toggles and window manager stop
        /// calling into this instance.
        /// </summary>
        public void Dispose()
        {
            _settings.AIOptionDebuggerToggle.OnToggleValueChanged -= HandleAiOptionDebuggerToggleChanged;
            _settings.AiLogToggle.OnToggleValueChanged -= HandleAiLogToggleChanged;
            _settings.RegionDebuggerToggle.OnToggleValueChanged -= HandleRegionDebuggerToggle;

            _windowManager.OnWindowOpened -= RefreshToggleValues;
            _windowManager.OnWindowClosed -= RefreshToggleValues;
        }

        /// <summary>
        /// Reads every window's state on each open or close event, whichever window changed. A
        /// window closed without its toggle therefore still clears that toggle.
        /// </summary>
        private void RefreshToggleValues()
        {
            _settings.AIOptionDebuggerToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.BattleAiOptionDebugger);
            _settings.AiLogToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AiLog);
            _settings.RegionDebuggerToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.BattleRegionDebugger);
        }

        /// <summary>
        /// Maps one toggle to one window: true opens it and false closes it. The other two handlers
        /// follow the same pattern.
        /// </summary>
        private void HandleAiOptionDebuggerToggleChanged()
        {
            if (_settings.AIOptionDebuggerToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.BattleAiOptionDebugger);

            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.BattleAiOptionDebugger);
        }

        private void HandleAiLogToggleChanged()
        {
            if (_settings.AiLogToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AiLog);

            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AiLog);
        }

        private void HandleRegionDebuggerToggle()
        {
            if (_settings.RegionDebuggerToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.BattleRegionDebugger);

            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.BattleRegionDebugger);
        }

        /// <summary>
        /// Serializable, so the three toggle references can be stored as settings data and passed
        /// in through the constructor.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UIToggle AIOptionDebuggerToggle;
            public UIToggle AiLogToggle;
            public UIToggle RegionDebuggerToggle;
        }
    }
}
