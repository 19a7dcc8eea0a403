/*
 * Starts a single-player campaign map as a local game that runs its own server, and reports
 * loading progress on the way. Start asks the network manager for a local game. StartLocalGame
 * then puts the local user on team 0, reads the level metadata, and gives each forced AI team
 * computer control and a generated name. It then builds a lobby state, sets each AI team's mode
 * and difficulty, and loads that state into the server lobby. Finally it hands the game to the
 * scene loader, which binds AOSetupAdventure. Progress is reported at 0, 0.5, 0.75 and 1, and each
 * step runs inside the callback of the one before it.
 */
using ILocalUser = Bitwave.Platform.ILocalUser;
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Common.NetCommands.Commands.LevelCommands;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Zenject;

namespace SongsOfConquest.Common.Adventure.Lobby
{
    public class AOCampaignGame : IAsyncOperation
    {
        private readonly Client.Menu.IMenuSystem _menuSystem;
        private readonly ILavaNetManager _lavaNet;
        private readonly IAdventureMapProvider _mapProvider;
        private readonly ILocalUser _localUser;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly MapProviderData _mapData;
        /// <summary>
        /// Supplies the game mode for the loading-screen text in Start, and is bound unchanged for
        /// the next scene in StartLocalGame.
        /// </summary>
        private LevelStartInfo _startInfo;

        private readonly ILobbyStateFactory _lobbyStateFactory;
        private readonly IJsonSerializer _jsonSerializer;
        private readonly ILog _log;

        /// <summary>
        /// Set by Start and cleared by Stop. Only the callback for creating the local game checks
        /// it, so a response that arrives after Stop is ignored.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Filled from a successful create response. The later steps use both this field and the
        /// game parameter, and both point to the same instance.
        /// </summary>
        private IGame _game;


        public AOCampaignGame(Client.Menu.IMenuSystem menuSystem, ILavaNetManager lavaNet, IAdventureMapProvider mapProvider, ILocalUser localUser, ILocalizationHandler localizationHandler, MapProviderData mapData, LevelStartInfo startInfo, ILobbyStateFactory lobbyStateFactory, IJsonSerializer jsonSerializer, ILog log)
        {
            _menuSystem = menuSystem;
            _lavaNet = lavaNet;
            _mapProvider = mapProvider;
            _localUser = localUser;
            _localizationHandler = localizationHandler;
            _mapData = mapData;
            _startInfo = startInfo;

            _lobbyStateFactory = lobbyStateFactory;
            _jsonSerializer = jsonSerializer;
            _log = log;
        }

        /// <summary>
        /// Called through SafeInvoke at each stage. It is also passed to the lobby state factory,
        /// which may report its own progress through it.
        /// </summary>
        public Action<OnProgressPayload> OnProgress {get; set; }


        public void Start()
        {
            _isRunning = true;

            // First report at 0 percent. This is the only payload that carries the game type text
            // and a title, taken from the map data's name.
            OnProgress.SafeInvoke(new OnProgressPayload{ProgressPercent = 0,
                                                        GameTypeText    = Client.Adventure.AsyncOperations.Utils.LoadingScreenUtils.GetGameTypeText(_startInfo.Mode, _menuSystem.Localization),
                                                        TitleText       = _mapData.name,
                                                        LoadingText     = _localizationHandler.GetText("Common/CreatingGame")});

            // NetworkLocation.Server is cast to byte, which is the form CreateLocalGame takes. All
            // later work runs inside this Wait callback.
            _lavaNet.CreateLocalGame((byte)NetworkLocation.Server).Wait(response =>
                                                                        {
                                                                            if(_isRunning == false)
                                                                                return;

                                                                            if(response.success)
                                                                            {
                                                                                _game = response.value;

                                                                                // A successful response with a null game returns
                                                                                // here. Nothing is reported and Stop is not called,
                                                                                // so the operation makes no more progress.
                                                                                if(_game != null)
                                                                                    StartLocalGame(_game, _mapData);
                                                                                return;
                                                                            }

                                                                            // On failure the loading text changes to an error at
                                                                            // the halfway mark, and Stop then abandons the game.
                                                                            OnProgress.SafeInvoke(new OnProgressPayload{ProgressPercent = 0.5f,
                                                                                                                        LoadingText     = _localizationHandler.GetText("Common/UnknownError")});
                                                                            Stop();
                                                                        });
        }

        private void StartLocalGame(IGame game, MapProviderData mapData)
        {
            OnProgress.SafeInvoke(new OnProgressPayload{ProgressPercent = 0.5f,
                                                        LoadingText     = _localizationHandler.GetText("Common/Loading")});

            // Sets the client to process all commands before the player, team and lobby setup
            // below send theirs.
            game.client.Commands.SetProcessingMode(CommandProcessingMode.ProcessAll);
            // The local user is set up on team 0, and the next lines name team 0 after that user
            // and force the local client onto it. The forced AI teams later get their own names on
            // the teams given in the metadata.
            _game.client.Players.Setup(_localUser.Name, 0);

            _game.server.Teams.SetName(0, _localUser.Name);
            _game.server.Teams.ForceJoin(_game.client.ClientID, 0);

            // Level metadata is loaded as a UniTask and wrapped by Async.FromUniTask, so it can be
            // chained with the same Wait pattern as the other steps.
            Async.FromUniTask(_mapProvider.GetLevelMetadata(mapData)).Wait(metadata =>
                                                        {
                                                            OnProgress.SafeInvoke(new OnProgressPayload{ProgressPercent = .75f,
                                                                                                        LoadingText = _localizationHandler.GetText("Common/Loading")});

                                                            // Keeps only the metadata entries marked IsForced.
                                                            // Both loops below work on this filtered array.
                                                            var AiTeams = metadata.ForcedAis.Where(x => x.IsForced).ToArray();

                                                            // Starts with the local user's name and grows with
                                                            // each generated AI name. NameGenerator receives the
                                                            // full list of names used so far.
                                                            var usedNames = new List<string>
                                                                            {
                                                                                _localUser.Name
                                                                            };
                                                            // Every forced entry gets computer control and a
                                                            // name on the team given by its metadata entry.
                                                            for(var i = 0; i < AiTeams.Length; ++i)
                                                            {
                                                                var forcedAi = AiTeams[i];
                                                                _game.server.Teams.SetComputerControlled(forcedAi.Team, true);
                                                                var name = NameGenerator.GetPlayerName(_localizationHandler, usedNames);

                                                                // The name is set on the same team that was made
                                                                // computer controlled.
                                                                _game.server.Teams.SetName(forcedAi.Team, name);
                                                                usedNames.Add(name);
                                                            }

                                                            //move map into lobby
                                                            _lobbyStateFactory.Create(_game, mapData, OnProgress)
                                                                              .Wait(createdState =>
                                                                                    {
                                                                                        // Read once, before the loop. It is used only when
                                                                                        // an entry's difficulty is not a defined
                                                                                        // AiDifficulty value.
                                                                                        var difficultySettings = game.server.Context.GetInstance<IAiAdventureDifficultySettings>();
                                                                                        for(var i = 0; i < AiTeams.Length; ++i)
                                                                                        {
                                                                                            var entry = AiTeams[i];
                                                                                            // Finds the lobby team whose Id matches the entry's
                                                                                            // team. If none matches, the entry is skipped.
                                                                                            // SingleOrDefault throws if two lobby teams share
                                                                                            // that Id.
                                                                                            var lobbyTeamState = createdState.Teams.SingleOrDefault(x => x.Id == entry.Team);
                                                                                            if(lobbyTeamState != null)
                                                                                            {

                                                                                                // Every entry in AiTeams passed the IsForced filter,
                                                                                                // so this sets ForceActiveConstant for every team
                                                                                                // found here.
                                                                                                lobbyTeamState.AiMode = entry.IsForced ? AiMode.ForceActiveConstant : AiMode.Off;
                                                                                                var difficulty = entry.Difficulty;
                                                                                                // A difficulty that is not a defined AiDifficulty
                                                                                                // member is replaced by the settings default, and an
                                                                                                // error is logged with both values.
                                                                                                if (!Enum.IsDefined(typeof(AiDifficulty), difficulty))
                                                                                                {
                                                                                                    var fallbackValue = difficultySettings.GetDefaultDifficulty();
                                                                                                    UnityEngine.Debug.LogError($"Could not find a difficulty to set in AI with value:{difficulty}. Probably because of outdated MapFormat or new type of AI difficulty! Setting to {fallbackValue}");
                                                                                                    difficulty = fallbackValue;
                                                                                                }
                                                                                                
                                                                                                lobbyTeamState.AiDifficulty = difficulty;
                                                                                                _log.Info($"Setting AI mode of team {lobbyTeamState.Id} in campaign to {lobbyTeamState.AiMode}");
                                                                                            }
                                                                                        }

                                                                                        OnProgress.SafeInvoke(new OnProgressPayload{ProgressPercent = 1,
                                                                                                                                    LoadingText = _localizationHandler.GetText("Common/Loading")});

                                                                                        // The lobby state built on the client side is
                                                                                        // serialized to JSON and deserialized by the
                                                                                        // server's lobby facade. This must happen before the
                                                                                        // scene change, so the server holds the AI modes and
                                                                                        // difficulties set above.
                                                                                        _game.server.Context.GetInstance<IServerLobbyFacade>()
                                                                                             .Deserialize(_jsonSerializer.ToJson(createdState));

                                                                                        // Builds the bindings for the next scene: this game,
                                                                                        // the Server network location, the map data, the
                                                                                        // start info, and the lobby's MapSettings.
                                                                                        // MapSettings is injected only into
                                                                                        // AOSetupAdventure, which is bound as a single
                                                                                        // instance under its own type and all of its
                                                                                        // interfaces.
                                                                                        _menuSystem.SceneLoader.StartAsyncOperation(x =>
                                                                                                                                    {
                                                                                                                                        x.Bind<IGame>().FromInstance(game)
                                                                                                                                         .AsSingle();
                                                                                                                                        x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Server).AsSingle();
                                                                                                                                        x.Bind<MapProviderData>().FromInstance(mapData).AsSingle();
                                                                                                                                        x.Bind<LevelStartInfo>().FromInstance(_startInfo).AsSingle();
                                                                                                                                        x.Bind<MapSettings>().FromInstance(createdState.MapSettings).AsSingle().WhenInjectedInto<AOSetupAdventure>();

                                                                                                                                        x.BindInterfacesAndSelfTo<AOSetupAdventure>().AsSingle();
                                                                                                                                    },
                                                                                                                                    true);
                                                                                    });
                                                        });
        }

        /// <summary>
        /// Called only from the failure path in Start. Clearing the flag makes any later create
        /// callback return at once, and the game is abandoned back to the default main menu scene
        /// type.
        /// </summary>
        private void Stop()
        {
            _isRunning = false;

            _menuSystem.AbandonGame(_game, Client.Menu.Loading.MainMenuSceneType.Default);
        }
    }
}
