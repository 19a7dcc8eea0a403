/*
 * Opens and closes scene debugger windows by type and allows at most one window of each type.
 * Prefabs are looked up in the Settings list and created through the DI container under
 * WindowParent. Open windows are tracked in a dictionary, and the opened and closed events fire
 * only when a window was actually created or destroyed. GetFromOpenWindow resolves a type from the
 * open window's own container.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Debugging
{
    public class SceneDebuggerWindowManager : ISceneDebuggerWindowManager
    {
        [Serializable]
        public class Window
        {
            /// <summary>
            /// List.Find returns the first match, so when two entries share a type the first one is
            /// used.
            /// </summary>
            public SceneDebuggerWindowType Type;
            public GameObjectContext Prefab;
        }

        [Serializable]
        public class Settings
        {
            public Transform WindowParent;
            public List<Window> Windows = new List<Window>();
        }

        public Action OnWindowOpened { get; set; }
        public Action OnWindowClosed { get; set; }

        private readonly Settings _settings;
        private readonly DiContainer _container;
        private readonly Dictionary<SceneDebuggerWindowType, GameObjectContext> _openWindows = new Dictionary<SceneDebuggerWindowType, GameObjectContext>();

        public SceneDebuggerWindowManager(Settings settings, DiContainer container)
        {
            _settings = settings;
            _container = container;
        }

        public void OpenWindow(SceneDebuggerWindowType type)
        {
            // Opening a type that is already open does nothing and fires no event.
            if (_openWindows.ContainsKey(type))
            {
                return;
            }

            Window window = _settings.Windows.Find(x => x.Type == type);
            if (window == null || window.Prefab == null)
            {
                Debug.LogError("No debugger window of type " + type + " in this scene.");
                return;
            }

            // Zenject creates the prefab under WindowParent and injects it, and the new context is
            // stored under its type.
            _openWindows[type] = _container.InstantiatePrefabForComponent<GameObjectContext>(window.Prefab, _settings.WindowParent);
            OnWindowOpened?.Invoke();
        }

        public void CloseWindow(SceneDebuggerWindowType type)
        {
            if (!_openWindows.TryGetValue(type, out GameObjectContext window))
            {
                return;
            }

            // The entry is removed before Destroy, so IsWindowOpen is false at once.
            _openWindows.Remove(type);
            UnityEngine.Object.Destroy(window.gameObject);
            OnWindowClosed?.Invoke();
        }

        public bool IsWindowOpen(SceneDebuggerWindowType windowType)
        {
            return _openWindows.ContainsKey(windowType);
        }

        public T GetFromOpenWindow<T>(SceneDebuggerWindowType windowType) where T : class
        {
            // Gives null when the window is not open or when its container has no binding for T.
            return _openWindows.TryGetValue(windowType, out GameObjectContext window) ? window.Container.TryResolve<T>() : null;
        }
    }
}
