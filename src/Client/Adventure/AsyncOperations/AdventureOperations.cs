/*
 * Async operations that the menu's scene loader runs to get into an adventure. Each subclass's
 * Start reports progress through OnProgress and ends in one of two ways. It either loads the
 * adventure scene through LoadAdventure, which binds the game, the network location and any extra
 * bindings into the new scene's container, or it hands off to another scene or operation.
 * AOSetupAdventure builds the game first, AOLoadAdventureGame passes in a saved state,
 * AOLocalAdventure creates the game and moves to a lobby or the server browser, and
 * AOSyncAdventureState either defers to battle sync or loads straight away.
 */
using System;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations.Utils;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Client.Adventure.AsyncOperations
{
    // Shared steps of the adventure operations: progress reports and the load of the adventure
    // scene with the game bound in it.
    public abstract class AbstractAdventureOperation : IAsyncOperation
    {
        protected readonly IMenuSystem _menuSystem;
        protected readonly ILocalizationHandler _localization;

        protected AbstractAdventureOperation(IMenuSystem menuSystem, ILocalizationHandler localization)
        {
            _menuSystem = menuSystem;
            _localization = localization;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }

        public abstract void Start();

        protected void Report(float progress, string textKey)
        {
            // The loading text is localized on each report.
            OnProgress.SafeInvoke(new OnProgressPayload { ProgressPercent = progress, LoadingText = _localization.GetText(textKey) });
        }

        protected void LoadAdventure(IGame game, NetworkLocation networkLocation, Action<DiContainer> extraBindings = null)
        {
            // Progress is set to full before the scene load begins.
            Report(1f, "Common/Loading");
            _menuSystem.SceneLoader.Load(SceneType.Adventure, SceneLoaderOptions.LoadingScreen, container =>
            {
                // Bindings are made inside the loader's callback so they live in the adventure
                // scene's container, one instance each.
                container.Bind<IGame>().FromInstance(game).AsSingle();
                container.Bind<NetworkLocation>().FromInstance(networkLocation).AsSingle();
                // Extra bindings are added after the game and network location.
                extraBindings?.Invoke(container);
            });
        }
    }

    // Builds a new adventure on the game's server from the chosen map and settings, then opens it.
    public class AOSetupAdventure : AbstractAdventureOperation
    {
        private readonly IGame _game;
        private readonly NetworkLocation _networkLocation;
        private readonly MapProviderData _mapData;
        private readonly LevelStartInfo _startInfo;
        private readonly MapSettings _mapSettings;
        private readonly IAdventureGameFactory _gameFactory;
        private readonly IAdventureGamePostProcessor _postProcessor;
        private readonly Fennelia.GameConfig.IGameConfig _config;

        public AOSetupAdventure(IMenuSystem menuSystem, ILocalizationHandler localization, IGame game, NetworkLocation networkLocation,
            [InjectOptional] MapProviderData mapData, [InjectOptional] LevelStartInfo startInfo, [InjectOptional] MapSettings mapSettings,
            [InjectOptional] IAdventureGameFactory gameFactory, [InjectOptional] IAdventureGamePostProcessor postProcessor, [InjectOptional] Fennelia.GameConfig.IGameConfig config)
            : base(menuSystem, localization)
        {
            _game = game;
            _networkLocation = networkLocation;
            _mapData = mapData;
            _startInfo = startInfo;
            // Missing map settings fall back to a default MapSettings.
            _mapSettings = mapSettings ?? new MapSettings();
            _gameFactory = gameFactory;
            _postProcessor = postProcessor;
            _config = config;
        }

        public override void Start()
        {
            Report(0f, "Common/Loading");
            // Each team starts with the resources that the game's config names (the factory scales them by the match rules).
            var resources = new TeamResourcesState();
            // Every resource type is read from the config key "resources.startingResources." plus
            // the type's name. A missing key, or no config at all, gives 0.
            foreach (Common.Economy.ResourceType type in Enum.GetValues(typeof(Common.Economy.ResourceType)))
            {
                resources.GetResource(type).Amount = _config?.GetValue("resources.startingResources." + type, 0) ?? 0;
            }
            // Factory progress is scaled by 0.9, so a factory report of 0.5 shows as 0.45; the
            // final step is left to LoadAdventure's report of 1. With no factory the step
            // completes at once.
            Async created = _gameFactory != null
                ? _gameFactory.Create(_game, resources, _mapSettings, (progress, text) => OnProgress.SafeInvoke(new OnProgressPayload { ProgressPercent = progress * 0.9f, LoadingText = text }))
                : Async.MakePrecompleted();
            created.Wait(() =>
            {
                // Post-processing runs after the game is created and before the scene loads.
                _postProcessor?.Process(_game);
                LoadAdventure(_game, _networkLocation, container =>
                {
                    // Map data and start info are bound only when they were injected.
                    if (_mapData != null)
                    {
                        container.Bind<MapProviderData>().FromInstance(_mapData).AsSingle();
                    }

                    if (_startInfo != null)
                    {
                        container.Bind<LevelStartInfo>().FromInstance(_startInfo).AsSingle();
                    }
                });
            });
        }
    }

    // Opens a saved adventure: the saved state goes into the adventure scene.
    public class AOLoadAdventureGame : AbstractAdventureOperation
    {
        private readonly IGame _game;
        private readonly IAdventureState _state;
        private readonly NetworkLocation _networkLocation;

        public AOLoadAdventureGame(IMenuSystem menuSystem, ILocalizationHandler localization, IGame game, IAdventureState state,
            [InjectOptional] NetworkLocation networkLocation)
            : base(menuSystem, localization)
        {
            _game = game;
            _state = state;
            _networkLocation = networkLocation;
        }

        public override void Start()
        {
            Report(0f, "Common/Loading");
            // The saved state is bound into the scene so the adventure opens from it.
            LoadAdventure(_game, _networkLocation, container => container.Bind<IAdventureState>().FromInstance(_state).AsSingle());
        }
    }

    // Starts a game on this machine and goes to its lobby (the game list for online games).
    public class AOLocalAdventure : AbstractAdventureOperation
    {
        private readonly IAOUtils _aoUtils;
        private readonly NetworkLocation _networkLocation;
        private readonly ILavaNetManager _lavaNet;

        public AOLocalAdventure(IMenuSystem menuSystem, ILocalizationHandler localization, IAOUtils aoUtils, NetworkLocation networkLocation, ILavaNetManager lavaNet)
            : base(menuSystem, localization)
        {
            _aoUtils = aoUtils;
            _networkLocation = networkLocation;
            _lavaNet = lavaNet;
        }

        public override void Start()
        {
            Report(0f, "Common/Loading");
            // OnProgress is passed along so AOUtils reports straight to the same listener.
            _aoUtils.LocalAdventure(_networkLocation, OnProgress).Wait(result =>
            {
                if (!result.Success)
                {
                    // On failure the error is shown, then the main menu loads and nothing else
                    // runs.
                    _menuSystem.ShowBlockingMessage(this, _localization.GetText("Common/Error"), result.ErrorMessage);
                    _menuSystem.SceneLoader.Load(MainMenuSceneType.MainMenu);
                    return;
                }

                // For the online game list, the server browser opens instead of a lobby.
                if (_networkLocation == NetworkLocation.OnlineGameList)
                {
                    _menuSystem.SceneLoader.Load(MainMenuSceneType.ServerBrowser);
                    return;
                }

                // The new game's lobby is set up and synced, and the sync opens the lobby scene.
                _menuSystem.SceneLoader.StartAsyncOperation(container =>
                {
                    container.BindInterfacesAndSelfTo<AOSetupNewGameLobby>().AsSingle();
                    // The game is the network manager's current game at the moment the operation
                    // starts.
                    container.Bind<IGame>().FromInstance(_lavaNet.currentGame).AsSingle();
                    container.BindInstance(GameMode.Adventure).AsSingle();
                    container.Bind<NetworkLocation>().FromInstance(_networkLocation).AsSingle();
                });
            });
        }
    }

    // Brings a client's adventure up to date with the host and opens it; with nothing to fetch
    // over a network here, the game's state is the one to show.
    public class AOSyncAdventureState : AbstractAdventureOperation
    {
        [Serializable]
        public class Settings
        {
            public bool ForceResync;
            public bool ShouldContinueWithBattleSync;
        }

        private readonly Settings _settings;
        private readonly IGame _game;
        private readonly NetworkLocation _networkLocation;
        private readonly GameMode _gameMode;

        public AOSyncAdventureState(IMenuSystem menuSystem, ILocalizationHandler localization, Settings settings, IGame game,
            NetworkLocation networkLocation, GameMode gameMode)
            : base(menuSystem, localization)
        {
            _settings = settings;
            _game = game;
            _networkLocation = networkLocation;
            _gameMode = gameMode;
        }

        public override void Start()
        {
            Report(0f, "Networking/Progress/Syncing");
            // Battle sync takes over completely, and this operation loads no adventure scene.
            if (_settings.ShouldContinueWithBattleSync)
            {
                _menuSystem.SyncBattleState(_settings.ForceResync, _game, _networkLocation, _gameMode);
                return;
            }

            // The game mode is bound into the adventure scene alongside the game.
            LoadAdventure(_game, _networkLocation, container => container.Bind<GameMode>().FromInstance(_gameMode).AsSingle());
        }
    }
}
