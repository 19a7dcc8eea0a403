/*
 * Start reports progress and asks the net manager for a local game. Its callback puts the client
 * on team 0, names both teams and hands the scene loader a follow-up AOSetupBattle. That operation
 * gets its settings, the game and the AI network location through the container lambda. Stop
 * abandons the same game, which is stored only after creation succeeds.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Server.Battle.Map;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.AsyncOperations
{
    /// <summary>
    /// Starts a local game where the client plays the attacker against the computer's defender,
    /// then loads the battle scene with the armies and AI modes of the settings.
    /// </summary>
    public class AOHostVSAIBattle : IAsyncOperation
    {
        /// <summary>
        /// These fields are copied one to one into AOSetupBattle.Settings, and the optional level
        /// is added there.
        /// </summary>
        public class Settings
        {
            public ArmyReference AttackerArmy;
            public AiMode AttackerAIMode;
            public ArmyReference DefenderArmy;
            public AiMode DefenderAIMode;
        }

        private readonly ILavaNetManager _lavaNet;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly Settings _settings;
        private readonly string _level;
        private IGame _game;

        public AOHostVSAIBattle(ILavaNetManager lavaNet, IMenuSystem menuSystem, ILocalizationHandler localizationHandler, Settings settings, string level = null)
        {
            _lavaNet = lavaNet;
            _menuSystem = menuSystem;
            _localizationHandler = localizationHandler;
            _settings = settings;
            _level = level;
        }

        public Action<OnProgressPayload> OnProgress { get; set; }

        public void Start()
        {
            OnProgress.SafeInvoke(new OnProgressPayload()
            {
                ProgressPercent = 0.0f,
                LoadingText = _localizationHandler.GetText("ArmyCreator/AO/StartingGame")
            });
            _lavaNet.CreateLocalGame().Wait(response =>
            {
                // On failure, the progress is left at 0.3 with the localized error text and
                // nothing further runs, so no scene is loaded.
                if (!response.success)
                {
                    OnProgress.SafeInvoke(new OnProgressPayload()
                    {
                        ProgressPercent = 0.3f,
                        LoadingText = "ArmyCreator/Popups/UnknownError".Localize(_localizationHandler, (object)response.error)
                    });
                    return;
                }
                _game = response.value;
                _game.client.Commands.SetProcessingMode(CommandProcessingMode.POSTPONE);
                // The client joins the attacking team only; the defender is left to the AI.
                _game.server.Teams.ForceJoin(_game.client.ClientID, 0);
                // Team 0 is named the attacker and team 1 the defender, which matches the client
                // being forced onto team 0.
                _game.client.Teams.SetName(0, "Common/Attacker".Localize(_localizationHandler));
                _game.client.Teams.SetName(1, "Common/Defender".Localize(_localizationHandler));
                AOSetupBattle.Settings settings = new AOSetupBattle.Settings()
                {
                    AttackerArmy = _settings.AttackerArmy,
                    AttackerAIMode = _settings.AttackerAIMode,
                    DefenderArmy = _settings.DefenderArmy,
                    DefenderAIMode = _settings.DefenderAIMode,
                    Level = _level
                };
                // These bindings match what the AOSetupBattle constructor asks for: its settings,
                // the IGame and the optional NetworkLocation.
                _menuSystem.SceneLoader.StartAsyncOperation(container =>
                {
                    // The only int binding in this container: the random value times 10000,
                    // rounded, so a value of 0.25 gives 2500.
                    container.Bind<int>().FromInstance(Mathf.RoundToInt(Fennelia.Utilities.Random.Value * 10000f)).AsSingle();
                    container.Bind<IBattleMapGenerator>().To<RandomBattleMapGenerator>().AsSingle();
                    container.Bind<AOSetupBattle.Settings>().FromInstance(settings).AsSingle();
                    container.BindInterfacesAndSelfTo<AOSetupBattle>().AsSingle();
                    container.Bind<IGame>().FromInstance(_game).AsSingle();
                    // Binding the AI location fills AOSetupBattle's optional NetworkLocation,
                    // which it passes on to the battle scene.
                    container.Bind<NetworkLocation>().FromInstance(NetworkLocation.AI).AsSingle();
                });
            });
        }

        /// <summary>
        /// Leaves the game and returns to the army creator against the computer.
        /// </summary>
        public void Stop()
        {
            _menuSystem.AbandonGame(_game, SceneType.ArmyCreator, x => x.Bind<NetworkLocation>().FromInstance(NetworkLocation.AI).AsSingle());
        }
    }
}
