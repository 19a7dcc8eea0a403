/*
 * Raises OnResolutionChanged when Screen.width or Screen.height changes, by polling from a hidden
 * MonoBehaviour. The first subscription creates that object and marks it DontDestroyOnLoad, so it
 * survives scene loads and keeps polling even after every handler is removed.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Tools.Troops
{
    /// <summary>
    /// Tells when the screen resolution changes; the screen is watched once a frame from the
    /// first subscription on.
    /// </summary>
    public static class DisplayInformation
    {
        private static Action _onResolutionChanged;
        private static ResolutionWatcher _watcher;

        public static event Action OnResolutionChanged
        {
            add
            {
                _onResolutionChanged += value;
                if (_watcher == null)
                {
                    var gameObject = new GameObject("DisplayInformation");
                    UnityEngine.Object.DontDestroyOnLoad(gameObject);
                    _watcher = gameObject.AddComponent<ResolutionWatcher>();
                }
            }
            remove => _onResolutionChanged -= value;
        }

        private class ResolutionWatcher : MonoBehaviour
        {
            private int _width;
            private int _height;

            private void Awake()
            {
                // The size is recorded at creation, so the first Update compares against it and
                // does not fire for the starting resolution. Going from 1920x1080 to 1280x720
                // fires once, on the first frame that sees the new size.
                _width = Screen.width;
                _height = Screen.height;
            }

            private void Update()
            {
                if (Screen.width == _width && Screen.height == _height)
                {
                    return;
                }
                _width = Screen.width;
                _height = Screen.height;
                _onResolutionChanged?.Invoke();
            }
        }
    }
}
