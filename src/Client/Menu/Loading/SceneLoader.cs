using System;
using System.Collections;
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
            _loadOperation = _zenjectSceneLoader.LoadSceneAsync(sceneType.ToString(), LoadSceneMode.Single, extraBindings);
            while (!_loadOperation.isDone)
            {
                yield return null;
            }

            IsInitialScene = false;
            Current = sceneType;
            StopCurrentOperation();
            OnSceneLoadCompleted?.Invoke();
            State = CurrentSceneLoaderOptions.UseLoadingScreen ? SceneLoaderState.NeedFinishingStep : SceneLoaderState.LoadedSuccessfully;
        }

        public void FinalizeLoading()
        {
            if (State == SceneLoaderState.NeedFinishingStep)
            {
                State = SceneLoaderState.LoadedSuccessfully;
            }
        }

        public string[] GetSceneLoadingMessages()
        {
            return _loadingMessages;
        }

        public void StartAsyncOperation(Action<DiContainer> operationBindings, bool useLoadingScreen = false)
        {
            StopCurrentOperation();

            DiContainer operationContainer = _container.CreateSubContainer();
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
