/*
 * Keeps a panel of ten debug toggles in step with the adventure fog state and with a set of scene
 * debugger windows. Each toggle change runs a handler that reads the toggle's current value. For
 * the fog toggle the handler switches the fog manager on or off; for the others it opens or closes
 * one window. In the other direction, RefreshToggleValues rewrites every toggle from the fog state
 * and from the windows that are actually open. It runs once in Initialize and again after each
 * window opens or closes. Toggles do nothing until Initialize has run, and Dispose removes the
 * same subscriptions.
 */
using System;
using SongsOfConquest.Client.UI;
using UnityEngine.Serialization;
using Zenject;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.Debugging;

namespace SongsOfConquest.Common.Ai.Debug
{
    /// <summary>
    /// Built from three injected references and driven only through the IInitializable and
    /// IDisposable calls; it keeps no state of its own beyond those references.
    /// </summary>
    public class AdventureAiDebuggerManager : IInitializable, IDisposable
    {
        /// <summary>
        /// Supplies the toggles; every toggle in Settings has to be assigned, because Initialize
        /// and Dispose dereference each one.
        /// </summary>
        private readonly Settings _settings;
        private readonly IFogManager _fogManager;
        private readonly ISceneDebuggerWindowManager _windowManager;

        public AdventureAiDebuggerManager(Settings settings, 
                                          IFogManager fogManager,
                                          ISceneDebuggerWindowManager windowManager)
        {
            _settings = settings;
            _fogManager = fogManager;
            _windowManager = windowManager;
        }
        
        public void Initialize()
        {
            _settings.AdventureFogToggle.OnToggleValueChanged += HandleAdventureFogToggleChanged;
            _settings.RegionDebuggerToggle.OnToggleValueChanged += HandleRegionDebuggerToggleChanged;
            _settings.AIOptionDebuggerToggle.OnToggleValueChanged += HandleAiOptionDebuggerToggleChanged;
            _settings.CommanderMovementHistoryToggle.OnToggleValueChanged += HandleCommanderMovementHistoryChanged;
            _settings.HeatmapVisualizerToggle.OnToggleValueChanged += HandleHeatmapToggleChanged;
            _settings.AiLogToggle.OnToggleValueChanged += HandleAiLogToggleChanged;
            _settings.AiTeamInfoToggle.OnToggleValueChanged += HandleAiTeamInfoToggleChanged;
            _settings.AiCommanderInfoToggle.OnToggleValueChanged += HandleAiCommanderInfoToggleChanged;
            _settings.AiTownInfoToggle.OnToggleValueChanged += HandleAiTownInfoToggleChanged;
            _settings.AiPerformanceInfoToggle.OnToggleValueChanged += HandleAiPerformanceInfoToggleChanged;

            // A static check may open the option debugger window at start-up. This happens before
            // the window manager events are subscribed, so only the explicit refresh below marks
            // its toggle as on.
            if (AbstractAiOptionDebugger.StartWithOptionDebuggerEnabled())
            {
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiOptionDebugger);
            }
            
            RefreshToggleValues();
            // Re-syncing after every open or close keeps the toggles correct when other code opens
            // or closes one of these windows.
            _windowManager.OnWindowOpened += RefreshToggleValues;
            _windowManager.OnWindowClosed += RefreshToggleValues;
        }

        public void Dispose()
        {
            // Removes exactly the handlers added in Initialize; a handler left out here would stay
            // attached to its toggle and keep this instance reachable after disposal.
            _settings.AdventureFogToggle.OnToggleValueChanged -= HandleAdventureFogToggleChanged;
            _settings.RegionDebuggerToggle.OnToggleValueChanged -= HandleRegionDebuggerToggleChanged;
            _settings.AIOptionDebuggerToggle.OnToggleValueChanged -= HandleAiOptionDebuggerToggleChanged;
            _settings.CommanderMovementHistoryToggle.OnToggleValueChanged -= HandleCommanderMovementHistoryChanged;
            _settings.HeatmapVisualizerToggle.OnToggleValueChanged -= HandleHeatmapToggleChanged;
            _settings.AiLogToggle.OnToggleValueChanged -= HandleAiLogToggleChanged;
            _settings.AiTeamInfoToggle.OnToggleValueChanged -= HandleAiTeamInfoToggleChanged;
            _settings.AiCommanderInfoToggle.OnToggleValueChanged -= HandleAiCommanderInfoToggleChanged;
            _settings.AiTownInfoToggle.OnToggleValueChanged -= HandleAiTownInfoToggleChanged;
            _settings.AiPerformanceInfoToggle.OnToggleValueChanged -= HandleAiPerformanceInfoToggleChanged;
            _windowManager.OnWindowOpened -= RefreshToggleValues;
            _windowManager.OnWindowClosed -= RefreshToggleValues;
        }

        /// <summary>
        /// Derives each toggle from the real state instead of tracking it locally. The fog toggle
        /// is on only when the fog manager's State is Enabled, and each window toggle is on exactly
        /// when IsWindowOpen reports its window open.
        /// </summary>
        private void RefreshToggleValues()
        {
            _settings.AdventureFogToggle.ToggleValue = _fogManager.State == FogManagerState.Enabled;
            _settings.RegionDebuggerToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureRegionDebugger);
            _settings.AIOptionDebuggerToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureAiOptionDebugger);
            _settings.CommanderMovementHistoryToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.CommanderMovementHistory);
            _settings.HeatmapVisualizerToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureAiMapVisualizer);
            _settings.AiLogToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AiLog);
            _settings.AiTeamInfoToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureAiTeamInfoWindow);
            _settings.AiCommanderInfoToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureAiCommanderInfoWindow);
            _settings.AiTownInfoToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureAiTownInfoWindow);
            _settings.AiPerformanceInfoToggle.ToggleValue = _windowManager.IsWindowOpen(SceneDebuggerWindowType.AdventureAiPerformanceInfoWindow);
        }
        
        /// <summary>
        /// Maps the toggle to Enabled or Disabled and sets both Visible and State from it: on gives
        /// Visible true and State Enabled, off gives false and Disabled. RefreshToggleValues reads
        /// back only State, so Visible alone is never reflected in the toggle.
        /// </summary>
        private void HandleAdventureFogToggleChanged()
        {
            var newState = _settings.AdventureFogToggle.ToggleValue ? FogManagerState.Enabled : FogManagerState.Disabled;
            _fogManager.Visible = newState == FogManagerState.Enabled;
            _fogManager.State = newState;
        }
        
        /// <summary>
        /// Each window handler reads the toggle's current value rather than an event argument: true
        /// opens its window and false closes it. The handlers below repeat this pattern, each tied
        /// to exactly one window type.
        /// </summary>
        private void HandleRegionDebuggerToggleChanged()
        {
            if (_settings.RegionDebuggerToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureRegionDebugger);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureRegionDebugger);
        }
        
        private void HandleAiOptionDebuggerToggleChanged()
        {
            if (_settings.AIOptionDebuggerToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiOptionDebugger);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureAiOptionDebugger);
        }
        
        private void HandleCommanderMovementHistoryChanged()
        {
            if (_settings.CommanderMovementHistoryToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.CommanderMovementHistory);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.CommanderMovementHistory);
        }
        
        private void HandleHeatmapToggleChanged()
        {
            if (_settings.HeatmapVisualizerToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiMapVisualizer);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureAiMapVisualizer);
        }

        private void HandleAiLogToggleChanged()
        {
            if (_settings.AiLogToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AiLog);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AiLog);
        }

        private void HandleAiTeamInfoToggleChanged()
        {
            if (_settings.AiTeamInfoToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiTeamInfoWindow);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureAiTeamInfoWindow);
        }

        private void HandleAiCommanderInfoToggleChanged()
        {
            if (_settings.AiCommanderInfoToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiCommanderInfoWindow);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureAiCommanderInfoWindow);
        }

        private void HandleAiTownInfoToggleChanged()
        {
            if (_settings.AiTownInfoToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiTownInfoWindow);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureAiTownInfoWindow);
        }

        private void HandleAiPerformanceInfoToggleChanged()
        {
            if (_settings.AiPerformanceInfoToggle.ToggleValue)
                _windowManager.OpenWindow(SceneDebuggerWindowType.AdventureAiPerformanceInfoWindow);
            else
                _windowManager.CloseWindow(SceneDebuggerWindowType.AdventureAiPerformanceInfoWindow);
        }
        
        /// <summary>
        /// Serializable so the toggle references can be filled in from serialized data such as the
        /// inspector. Each field is paired with one handler and, except the fog toggle, with one
        /// window type in RefreshToggleValues.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UIToggle AdventureFogToggle;
            public UIToggle RegionDebuggerToggle;
            public UIToggle AIOptionDebuggerToggle;
            public UIToggle CommanderMovementHistoryToggle;
            public UIToggle HeatmapVisualizerToggle;
            public UIToggle AiLogToggle;
            public UIToggle AiTeamInfoToggle;
            public UIToggle AiCommanderInfoToggle;
            public UIToggle AiTownInfoToggle;
            public UIToggle AiPerformanceInfoToggle;
        }
    }
}
