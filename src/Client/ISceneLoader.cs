/*
 * Declares the contract for loading scenes: the current scene and loader state, load progress,
 * events for scene loads and for async operations, and Load overloads for game scenes and main
 * menu scenes.
 */
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Loads the game's scenes and runs the async operations that lead to them.
    /// </summary>
    public interface ISceneLoader
    {
        SceneType Current { get; }
        SceneLoaderState State { get; }
        SceneLoaderOptions CurrentSceneLoaderOptions { get; }
        float CurrentSceneLoadProgress { get; }

        event Action OnSceneLoadStarted;
        event Action OnSceneLoadCompleted;
        event Action OnSceneLoaderStateChanged;
        event Action<IAsyncOperation> OnOperationStarted;
        event Action<IAsyncOperation> OnOperationStopped;

        /// <summary>
        /// Options and extra container bindings are optional, and the returned Async lets callers
        /// wait for the load.
        /// </summary>
        Async Load(SceneType sceneType, SceneLoaderOptions options = null, Action<DiContainer> extraBindings = null);
        Async Load(MainMenuSceneType mainMenuSceneType, SceneLoaderOptions options = null, Action<DiContainer> extraBindings = null);
        /// <summary>
        /// Operations receive their bindings as a callback on a DiContainer, and the loading screen
        /// is off unless requested.
        /// </summary>
        void StartAsyncOperation(Action<DiContainer> operationBindings, bool useLoadingScreen = false);
        void FinalizeLoading();
        string[] GetSceneLoadingMessages();
    }
}
