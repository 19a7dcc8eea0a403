/*
 * Two loading operations that each report full progress with a localized text and then load the
 * battle scene behind a loading screen. Each one binds into the scene's container what the battle
 * resolves. AOSetupBattle binds its settings, the game and the network location. AOSyncBattleState
 * binds the game, the network location and the game mode. It exposes ForceResync but binds no
 * settings into the scene.
 */
using System;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Client.Battle.AsyncOperations
{
    // Sets a battle up from its two armies and opens the battle scene with them.
    public class AOSetupBattle : IAsyncOperation
    {
        /// <summary>
        /// The same fields as AOHostVSAIBattle.Settings plus Level. The host operation copies them
        /// in and binds the result.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public ArmyReference AttackerArmy;
            public ArmyReference DefenderArmy;
            public AiMode AttackerAIMode;
            public AiMode DefenderAIMode;
            public string Level;
        }

        private readonly Settings _settings;
        private readonly IGame _game;
        private readonly NetworkLocation _networkLocation;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localization;

        /// <summary>
        /// NetworkLocation is optional. When it is unbound it keeps its default value, and that
        /// default is what Start binds into the scene.
        /// </summary>
        public AOSetupBattle(Settings settings, IGame game, [InjectOptional] NetworkLocation networkLocation, IMenuSystem menuSystem,
            ILocalizationHandler localization)
        {
            _settings = settings;
            _game = game;
            _networkLocation = networkLocation;
            _menuSystem = menuSystem;
            _localization = localization;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            // Progress goes straight to 1 because nothing is awaited before the scene load.
            OnProgress.SafeInvoke(new OnProgressPayload { ProgressPercent = 1f, LoadingText = _localization.GetText("Common/Loading") });
            _menuSystem.SceneLoader.Load(SceneType.Battle, SceneLoaderOptions.LoadingScreen, container =>
            {
                container.Bind<Settings>().FromInstance(_settings).AsSingle();
                container.Bind<IGame>().FromInstance(_game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
            });
        }
    }

    // Brings a client's battle up to date with the host and opens it; with nothing to fetch over
    // a network here, the game's battle is the one to show.
    public class AOSyncBattleState : IAsyncOperation
    {
        [Serializable]
        public class Settings
        {
            public bool ForceResync;
        }

        private readonly IGame _game;
        private readonly NetworkLocation _networkLocation;
        private readonly GameMode _gameMode;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localization;

        /// <summary>
        /// Settings, NetworkLocation and GameMode are optional. Without settings, ForceResync is
        /// false.
        /// </summary>
        public AOSyncBattleState([InjectOptional] Settings settings, IGame game, [InjectOptional] NetworkLocation networkLocation,
            [InjectOptional] GameMode gameMode, IMenuSystem menuSystem, ILocalizationHandler localization)
        {
            ForceResync = settings?.ForceResync ?? false;
            _game = game;
            _networkLocation = networkLocation;
            _gameMode = gameMode;
            _menuSystem = menuSystem;
            _localization = localization;
        }

        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public bool ForceResync { get; }

        public Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            OnProgress.SafeInvoke(new OnProgressPayload { ProgressPercent = 1f, LoadingText = _localization.GetText("Networking/Progress/Syncing") });
            _menuSystem.SceneLoader.Load(SceneType.Battle, SceneLoaderOptions.LoadingScreen, container =>
            {
                container.Bind<IGame>().FromInstance(_game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
                container.Bind<GameMode>().FromInstance(_gameMode).AsSingle();
            });
        }
    }
}
