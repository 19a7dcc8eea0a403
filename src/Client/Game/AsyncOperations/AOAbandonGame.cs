/*
 * Abandons a running game and then loads the next scene without a loading screen. The abstract
 * base clears temporary game config, waits for AbandonGame(false) to finish and then calls
 * LoadNextScene. The two subclasses differ only in their target: a SceneType or a
 * MainMenuSceneType. Each forwards optional extra container bindings to the scene loader.
 * OnProgress is never raised by these classes.
 */
using System;
using Fennelia.GameConfig;
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Game.AsyncOperations
{
    public abstract class AbstractAOAbandonGame : IAsyncOperation
    {
        private readonly IGame _game;
        private readonly IGameConfig _gameConfig;
        private readonly IAOUtils _aoUtils;

        public AbstractAOAbandonGame(IGame game, IGameConfig gameConfig, IAOUtils aoUtils)
        {
            // The base rejects a null game, and each subclass also rejects a null menuSystem, so
            // construction fails before anything is abandoned.
            _game = game ?? throw new ArgumentNullException(nameof(game));
            _gameConfig = gameConfig;
            _aoUtils = aoUtils;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            // Temporary config is cleared before the abandon begins, so it is gone even if the
            // abandon never completes.
            _gameConfig.ClearTemporary();
            _aoUtils.AbandonGame(false).Wait(OnAbandonCompleted);
        }

        protected abstract void LoadNextScene();

        private void OnAbandonCompleted()
        {
            LoadNextScene();
        }
    }

    public class AOAbandonGame : AbstractAOAbandonGame
    {
        private readonly IMenuSystem _menuSystem;
        private readonly SceneType _nextScene;
        private readonly Action<DiContainer> _extraBindings;
        
        /// <summary>
        /// extraBindings stays null when nothing is bound, and it is passed to Load unchanged.
        /// </summary>
        public AOAbandonGame(IGame game, IMenuSystem menuSystem, SceneType nextScene, IGameConfig gameConfig, IAOUtils aoUtils, [InjectOptional] Action<DiContainer> extraBindings = null) : base(game, gameConfig, aoUtils)
        {
            _menuSystem = menuSystem ?? throw new ArgumentNullException(nameof(menuSystem));
            _nextScene = nextScene;
            _extraBindings = extraBindings;
        }
        protected override void LoadNextScene()
        {
            _menuSystem.SceneLoader.Load(_nextScene, new SceneLoaderOptions { UseLoadingScreen = false }, _extraBindings);
        }
    }
    
    public class MainMenuAOAbandonGame : AbstractAOAbandonGame
    {
        private readonly IMenuSystem _menuSystem;
        private readonly MainMenuSceneType _nextMainMenuScene;
        private readonly Action<DiContainer> _extraBindings;

        public MainMenuAOAbandonGame(IGame game, IMenuSystem menuSystem, MainMenuSceneType nextMainMenuScene, IGameConfig gameConfig, IAOUtils aoUtils, [InjectOptional] Action<DiContainer> extraBindings = null) : base(game, gameConfig, aoUtils)
        {
            _menuSystem = menuSystem ?? throw new ArgumentNullException(nameof(menuSystem));
            _nextMainMenuScene = nextMainMenuScene;
            _extraBindings = extraBindings;
        }
        protected override void LoadNextScene()
        {
            _menuSystem.SceneLoader.Load(_nextMainMenuScene, new SceneLoaderOptions { UseLoadingScreen = false }, _extraBindings);
        }
    }
}
