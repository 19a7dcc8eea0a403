using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Client.Menu.Loading
{
    /// <summary>
    /// Loads one top-level scene at a time by its SceneType name, and starts the async operations
    /// (quick play, joins, syncs) in a container of their own that lives until the next scene is loaded.
    /// </summary>
    public class SceneLoader : ISceneLoader
    {
        public static bool IsInitialScene = true;
        private const string LoadingScreenScene = "LoadingScreen";

        private readonly DiContainer _container;
        private readonly ZenjectSceneLoader _zenjectSceneLoader;
        private readonly IAsyncTaskProcessor _asyncTaskProcessor;
        private IAsyncOperation _currentOperation;
        private AsyncOperation _loadOperation;
        private SceneLoaderState _state = SceneLoaderState.Inactive;
        private string[] _loadingMessages = new string[0];

        public SceneLoader(DiContainer container, ZenjectSceneLoader zenjectSceneLoader, IAsyncTaskProcessor asyncTaskProcessor)
        {
            _container = container;
            _zenjectSceneLoader = zenjectSceneLoader;
            _asyncTaskProcessor = asyncTaskProcessor;
            // Scenes that the engine loads itself (the first one) count as current too.
            TrackActiveScene(SceneManager.GetActiveScene());
            SceneManager.activeSceneChanged += (_, scene) => TrackActiveScene(scene);
            // The engine's own load of the first scene completes a load too, once the scene is set up.
            Action<Scene, LoadSceneMode> firstLoaded = null;
            firstLoaded = (_, _) =>
            {
                SceneManager.sceneLoaded -= firstLoaded;
                if (State == SceneLoaderState.Inactive)
                {
                    OnSceneLoadCompleted?.Invoke();
                }
            };
            SceneManager.sceneLoaded += firstLoaded;
        }

        private void TrackActiveScene(Scene scene)
        {
            if (Enum.TryParse(scene.name, out SceneType sceneType))
            {
                Current = sceneType;
            }
        }

        public SceneType Current { get; private set; } = SceneType.None;
        public SceneLoaderOptions CurrentSceneLoaderOptions { get; private set; } = SceneLoaderOptions.NoLoadingScreen;
        public float CurrentSceneLoadProgress => _loadOperation == null ? 0f : _loadOperation.progress;

        public SceneLoaderState State
        {
            get => _state;
            private set
            {
                _state = value;
                OnSceneLoaderStateChanged?.Invoke();
            }
        }

        public event Action OnSceneLoadStarted;
        public event Action OnSceneLoadCompleted;
        public event Action OnSceneLoaderStateChanged;
        public event Action<IAsyncOperation> OnOperationStarted;
        public event Action<IAsyncOperation> OnOperationStopped;

        public Async Load(SceneType sceneType, SceneLoaderOptions options = null, Action<DiContainer> extraBindings = null)
        {
            CurrentSceneLoaderOptions = options ?? new SceneLoaderOptions();
            _loadingMessages = new[] { sceneType.ToString() };
            OnSceneLoadStarted?.Invoke();
            State = SceneLoaderState.InProgress;

            Async async = new Async();
            _asyncTaskProcessor.Process(LoadRoutine(sceneType, extraBindings), async.Complete);
            return async;
        }

        public Async Load(MainMenuSceneType mainMenuSceneType, SceneLoaderOptions options = null, Action<DiContainer> extraBindings = null)
        {
            MainMenuSceneUtility.SetMainMenuSceneType(mainMenuSceneType, extraBindings);
            return Load(SceneType.MainMenu, options);
        }

        private IEnumerator LoadRoutine(SceneType sceneType, Action<DiContainer> extraBindings)
        {
            if (!CurrentSceneLoaderOptions.UseLoadingScreen)
            {
                _loadOperation = _zenjectSceneLoader.LoadSceneAsync(sceneType.ToString(), LoadSceneMode.Single, extraBindings);
                yield return _loadOperation;
                CompleteLoad(sceneType, SceneLoaderState.LoadedSuccessfully);
                yield break;
            }

            // The loading screen scene stays until the load is finalized; the old scenes are gone before the new one
            // loads, as in a single-scene load, so that only the new scene's menus are found.
            var oldScenes = new List<Scene>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                oldScenes.Add(SceneManager.GetSceneAt(i));
            }
            if (!SceneManager.GetSceneByName(LoadingScreenScene).isLoaded)
            {
                yield return _zenjectSceneLoader.LoadSceneAsync(LoadingScreenScene, LoadSceneMode.Additive);
                // The loading screen listens from now on: it is told that the load is in progress.
                State = SceneLoaderState.InProgress;
            }
            foreach (Scene scene in oldScenes)
            {
                if (scene.isLoaded && scene.name != LoadingScreenScene)
                {
                    yield return SceneManager.UnloadSceneAsync(scene);
                }
            }

            _loadOperation = _zenjectSceneLoader.LoadSceneAsync(sceneType.ToString(), LoadSceneMode.Additive, extraBindings);
            yield return _loadOperation;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneType.ToString()));

            CompleteLoad(sceneType, SceneLoaderState.NeedFinishingStep);
        }

        private void CompleteLoad(SceneType sceneType, SceneLoaderState state)
        {
            IsInitialScene = false;
            Current = sceneType;
            StopCurrentOperation();
            OnSceneLoadCompleted?.Invoke();
            State = state;
        }

        public void FinalizeLoading()
        {
            if (State != SceneLoaderState.NeedFinishingStep)
            {
                return;
            }

            State = SceneLoaderState.LoadedSuccessfully;
            if (SceneManager.GetSceneByName(LoadingScreenScene).isLoaded)
            {
                SceneManager.UnloadSceneAsync(LoadingScreenScene);
            }
        }

        public string[] GetSceneLoadingMessages()
        {
            return _loadingMessages;
        }

        public void StartAsyncOperation(Action<DiContainer> operationBindings, bool useLoadingScreen = false)
        {
            // An operation asked for as the program starts (a launch invite) waits for the first scene's menu system to report through.
            if (_container.Resolve<IMenuSystemManager>().Main == null)
            {
                Action<Scene, LoadSceneMode> startOnLoad = null;
                startOnLoad = (_, _) =>
                {
                    SceneManager.sceneLoaded -= startOnLoad;
                    StartAsyncOperation(operationBindings, useLoadingScreen);
                };
                SceneManager.sceneLoaded += startOnLoad;
                return;
            }

            StopCurrentOperation();

            DiContainer operationContainer = _container.CreateSubContainer();
            // The operations report through the menu system of the scene that starts them.
            operationContainer.Bind<IMenuSystem>().FromMethod(_ => _container.Resolve<IMenuSystemManager>().Main);
            operationBindings?.Invoke(operationContainer);
            _currentOperation = operationContainer.Resolve<IAsyncOperation>();

            if (useLoadingScreen)
            {
                CurrentSceneLoaderOptions = new SceneLoaderOptions();
                State = SceneLoaderState.InProgress;
            }

            OnOperationStarted?.Invoke(_currentOperation);
            _currentOperation.Start();
        }

        private void StopCurrentOperation()
        {
            if (_currentOperation == null)
            {
                return;
            }

            IAsyncOperation operation = _currentOperation;
            _currentOperation = null;
            OnOperationStopped?.Invoke(operation);
        }
    }
}
