/*
 * Declares a manager that opens, closes and queries debug windows keyed by
 * SceneDebuggerWindowType, with settable open and close callbacks.
 */
using System;

namespace SongsOfConquest.Client.Adventure.Debugging {
    public interface ISceneDebuggerWindowManager
    {
        public Action OnWindowOpened { get; set; }
        public Action OnWindowClosed { get; set; }

        void OpenWindow(SceneDebuggerWindowType type);
        void CloseWindow(SceneDebuggerWindowType type);
        bool IsWindowOpen(SceneDebuggerWindowType windowType);
        /// <summary>
        /// The class constraint allows null to be returned as T.
        /// </summary>
        T GetFromOpenWindow<T>(SceneDebuggerWindowType windowType) where T : class;
    }
}
