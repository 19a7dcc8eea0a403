/*
 * Creates a local quick-play match, configures it from the quick-play settings and hands it to the
 * scene loader. Start asks the network manager for a local game. On success, StartLocalGame
 * configures the client, waits for the level metadata, builds a lobby state, copies each
 * quick-play player's choices onto the matching team and loads that state into the server lobby
 * facade. It then starts an async scene operation that binds the game for AOSetupAdventure.
 * Progress goes out through OnProgress at 0, 0.5, 0.75 and 1. Stop clears the running flag and
 * abandons the game.
 */
using ILocalUser = Bitwave.Platform.ILocalUser;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Addons;
using SongsOfConquest.Client.Adventure.AsyncOperations.Utils;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Client.Adventure.AsyncOperations {
  public class AOLocalQuickPlay : IAsyncOperation {
    private readonly IMenuSystem _menuSystem;
    private readonly ILavaNetManager _lavaNet;
    private readonly ILocalUser _localUser;
    private readonly IAddonManager _addonManager;
    private readonly IAdventureMapProvider _mapProvider;
    private readonly ILocalizationHandler _localizationHandler;
    private readonly MapProviderData _mapData;
    private readonly LevelStartInfo _startInfo;
    private readonly ILobbyStateFactory _lobbyStateFactory;
    private readonly IJsonSerializer _jsonSerializer;
    private readonly QuickPlaySettings _quickPlaySettings;
    private readonly IAdventureGamePostProcessor _gamePostProcessor;

    public System.Action<OnProgressPayload> OnProgress { get; set; }

    /// <summary>
    /// Set by Start and cleared by Stop. Only the create-game callback checks it, so a Stop before
    /// creation finishes makes that callback do nothing.
    /// </summary>
    private bool _isRunning;
    /// <summary>
    /// Stays null until game creation succeeds. Stop passes whatever value it holds, so it can pass
    /// null if creation failed or is still pending.
    /// </summary>
    private IGame _game;

    public AOLocalQuickPlay(IMenuSystem menuSystem,
                            ILavaNetManager lavaNet,
                            ILocalUser localUser,
                            IAddonManager addonManager,
                            IAdventureMapProvider mapProvider,
                            ILocalizationHandler localizationHandler,
                            MapProviderData mapData,
                            LevelStartInfo startInfo,
                            ILobbyStateFactory lobbyStateFactory,
                            IJsonSerializer jsonSerializer,
                            QuickPlaySettings quickPlaySettings,
                            IAdventureGamePostProcessor gamePostProcessor) {
      _menuSystem = menuSystem;
      _lavaNet = lavaNet;
      _localUser = localUser;
      _addonManager = addonManager;
      _mapProvider = mapProvider;
      _localizationHandler = localizationHandler;
      _mapData = mapData;
      _startInfo = startInfo;
      _lobbyStateFactory = lobbyStateFactory;
      _jsonSerializer = jsonSerializer;
      _quickPlaySettings = quickPlaySettings;
      _gamePostProcessor = gamePostProcessor;
    }

    public void Start() {
      _isRunning = true;
      OnProgress?.SafeInvoke(new OnProgressPayload {ProgressPercent = 0.0f, 
        GameTypeText = LoadingScreenUtils.GetGameTypeText(_startInfo.Mode, _menuSystem.Localization),
        TitleText = _mapData.name, 
        LoadingText = _localizationHandler.GetText("Common/CreatingGame")});

      // On failure, an error text is reported at 0.5 and Stop is called. If the call succeeds but
      // returns a null game, nothing further happens and the flag stays set.
      _lavaNet.CreateLocalGame(2).Wait(response => {
        if (!_isRunning) { return; }
        if (response.success) {
          _game = response.value;
          if (_game != null) {
            StartLocalGame();
          }
        } else {
          OnProgress?.SafeInvoke(new OnProgressPayload { ProgressPercent = 0.5f, LoadingText = _localizationHandler.GetText("Common/UnknownError") });
          Stop();
        }
      });
    }
    
    private void StartLocalGame() {
      OnProgress?.SafeInvoke(new OnProgressPayload {ProgressPercent = 0.5f, LoadingText = _localizationHandler.GetText("Common/Loading")});
      
      _game.client.Commands.SetProcessingMode(Fennelia.Networking.Commands.CommandProcessingMode.Immediate);
      _game.client.Players.Setup(_localUser.Name, _addonManager.AllAsInt);
      
      _mapProvider.GetLevelMetadata(_mapData)
        .FromUniTask().Wait(_ => {
          OnProgress?.SafeInvoke(new OnProgressPayload {ProgressPercent = 0.75f, LoadingText = _localizationHandler.GetText("Common/Loading")});
          _lobbyStateFactory.Create(_game, _mapData, OnProgress).Wait(createdState => {
            _game.properties.SetStartedFromEditor();
            
            var aiDiffSettings = _game.server.Context.GetInstance<IAiAdventureDifficultySettings>();
            // The loop index i picks the colour slot and is checked against the map's player
            // count, while TeamId picks the team. The array order therefore matters: with a map
            // total of 2, a human entry at index 2 gets its settings but never joins.
            for (int i = 0; i < _quickPlaySettings.Players.Length; i++) {
              var settings = _quickPlaySettings.Players[i];
              
              // SingleOrDefault throws if two teams share an Id. A missing or dead team is skipped
              // entirely, including its colour.
              var team = createdState.Teams.SingleOrDefault(x => x.Id == settings.TeamId);
              if (team != null && team.IsAlive) {
                _game.server.Teams.SetColor(i, settings.Color);
                team.StoredName = settings.Name;
                // Only Advanced or Disabled can result. That value then decides the
                // computer-controlled flag and whether difficulty presets are applied below.
                team.AiMode = settings.AiMode.AiIsEnabled() ? AiMode.Advanced : AiMode.Disabled;
                team.AiDifficulty = settings.AiMode.GetDifficulty();
                _game.server.Teams.SetComputerControlled(settings.TeamId, team.AiMode == AiMode.Advanced);
                team.StartingCommander = settings.StartingWielder;
                team.PartnershipIndex = settings.PartnershipIndex;
                team.FactionIndex = settings.FactionIndex;
                
                if (team.AiMode == AiMode.Advanced) {
                  team.PlayerSettings.SetFromAiDifficulty(aiDiffSettings, team.AiDifficulty);
                }
            
                // A human entry makes the local client join its team, but only within the map's
                // player count.
                if (!settings.AiMode.AiIsEnabled() 
                    && i < createdState.CurrentMap.GetTotalPlayerCount()) {
                  _game.server.Teams.ForceJoin(_game.client.ClientID, settings.TeamId);
                }
              }
            }
            
            OnProgress?.SafeInvoke(new OnProgressPayload {ProgressPercent = 1.0f, LoadingText = _localizationHandler.GetText("Common/Loading")});
            // The edited state goes to the server as JSON. Any team changes made after this line
            // would not reach the server lobby.
            _game.server.Context.GetInstance<IServerLobbyFacade>().Deserialize(_jsonSerializer.ToJson(createdState));
            
            _menuSystem.SceneLoader.StartAsyncOperation(x => {
              x.Bind<IGame>().FromInstance(_game).AsSingle();
              x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Client).AsSingle();
              x.Bind<MapProviderData>().FromInstance(_mapData).AsSingle();
              x.Bind<LevelStartInfo>().FromInstance(_startInfo).AsSingle();
              // MapSettings is bound only for injection into AOSetupAdventure. The other bindings
              // are available to anything in the scene's container.
              x.Bind<MapSettings>().FromInstance(createdState.MapSettings).AsSingle().WhenInjectedInto<AOSetupAdventure>();
              x.Bind<IAdventureGamePostProcessor>().FromInstance(_gamePostProcessor).AsSingle();
              x.BindInterfacesAndSelfTo<AOSetupAdventure>().AsSingle();
            }, true);
          });
      });
    }
    
    /// <summary>
    /// Clears the running flag before abandoning the game, so a pending create callback returns
    /// instead of starting the game.
    /// </summary>
    public void Stop() {
      _isRunning = false;
      _menuSystem.AbandonGame(_game, MainMenuSceneType.Campaign);
    }
  }

}
