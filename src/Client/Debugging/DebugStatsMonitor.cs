/*
 * Keeps at most one stats monitor instance alive, matching the ShowStatsMonitor debug setting.
 * Initialize subscribes to settings changes and applies the current value at once; Dispose
 * unsubscribes.
 */
using System;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
    public class DebugStatsMonitor : IInitializable, IDisposable
    {
        private IClientSettings _clientSettings;
        private ITransform _monitorPrefab;

        /// <summary>
        /// Null whenever no monitor exists; the handler checks it to decide whether to destroy one
        /// first.
        /// </summary>
        private ITransform _instantiatedPrefab;
        
        [Inject]
        public DebugStatsMonitor(IClientSettings clientSettings, ITransform monitorPrefab)
        {
            _clientSettings = clientSettings;
            _monitorPrefab = monitorPrefab;
        }
        
        public void Initialize()
        {
            _clientSettings.OnSettingsChanged += HandleSettingsChanged;
          
            // Applied immediately so the current setting takes effect without waiting for a
            // change.
            HandleSettingsChanged();
        }

        public void Dispose()
        {
            _clientSettings.OnSettingsChanged -= HandleSettingsChanged;
        }

        private void HandleSettingsChanged()
        {
            // The old instance is always destroyed first, so even when the flag stays on a change
            // rebuilds rather than duplicates the monitor.
            if (_instantiatedPrefab != null)
            {
                _instantiatedPrefab.Destroy();
                _instantiatedPrefab = null;
            }
            
            if (_clientSettings.Debug.ShowStatsMonitor)
            {
                _instantiatedPrefab = _monitorPrefab.Instantiate();
                // Marked to survive scene loads so the monitor persists across scene changes.
                UnityEngine.Object.DontDestroyOnLoad(_instantiatedPrefab.GetComponent<Transform>().gameObject);
            }
        }
    }
}
