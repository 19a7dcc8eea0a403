/*
 * Hosts a battle on this machine in which one client controls both armies. Start reports loading
 * progress and asks the networking manager for a local game. On success it joins the client to
 * team 0 (attacker) and team 1 (defender) and names both teams. It then starts a scene load whose
 * container receives the battle settings, a random seed, a random map generator and the game. On
 * failure it reports the localized error text instead. Stop hands the stored game to the menu
 * system so it is abandoned and the army creator scene is loaded.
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
  public class AOHostLocalBattle : IAsyncOperation
  {
    private readonly ILavaNetManager _lavaNet;
    private readonly IMenuSystem _menuSystem;
    private readonly ILocalizationHandler _localizationHandler;
    /// <summary>
    /// Index 0 is used as the attacker army and index 1 as the defender army, so the array needs at
    /// least two entries.
    /// </summary>
    private readonly ArmyReference[] _armyReferences;
    /// <summary>
    /// May be null; it is passed unchanged into the battle setup settings.
    /// </summary>
    private readonly string _level;
    /// <summary>
    /// Assigned only in the success branch of Start; Stop passes it to AbandonGame.
    /// </summary>
    private IGame _game;

    public AOHostLocalBattle(
      ILavaNetManager lavaNet,
      IMenuSystem menuSystem,
      ILocalizationHandler localizationHandler,
      ArmyReference[] armyReferences,
      string level = null)
    {
      _lavaNet = lavaNet;
      _menuSystem = menuSystem;
      _localizationHandler = localizationHandler;
      _armyReferences = armyReferences;
      _level = level;
    }

    public Action<OnProgressPayload> OnProgress { get; set; }

    public void Start()
    {
      OnProgress.SafeInvoke(new OnProgressPayload()
      {
        ProgressPercent = 0.0f,
        LoadingText = _localizationHandler.GetText("ArmyCreator/AO/HostHotseat")
      });
      // The callback runs once game creation completes. Progress goes from 0.0 to 0.2 on success,
      // or to 0.3 with an error text on failure.
      _lavaNet.CreateLocalGame().Wait(response =>
      {
        if (response.success)
        {
          OnProgress.SafeInvoke(new OnProgressPayload()
          {
            ProgressPercent = 0.2f,
            LoadingText = _localizationHandler.GetText("ArmyCreator/AO/StartingGame")
          });
          _game = response.value;
          // Client command processing is switched to postponed mode before the teams are joined
          // and the battle scene is loaded.
          _game.client.Commands.SetProcessingMode(CommandProcessingMode.POSTPONE);
          // The server force-joins the same client to both teams, so this one client owns team 0
          // and team 1; each team is named right after it is joined.
          _game.server.Teams.ForceJoin(_game.client.ClientID, 0);
          _game.client.Teams.SetName(0, "Common/Attacker".Localize(_localizationHandler));
          _game.server.Teams.ForceJoin(_game.client.ClientID, 1);
          _game.client.Teams.SetName(1, "Common/Defender".Localize(_localizationHandler));
          // Both sides use the Arena AI mode.
          AOSetupBattle.Settings settings = new AOSetupBattle.Settings()
          {
            AttackerArmy = _armyReferences[0],
            AttackerAIMode = AiMode.Arena,
            DefenderArmy = _armyReferences[1],
            DefenderAIMode = AiMode.Arena,
            Level = _level
          };
          _menuSystem.SceneLoader.StartAsyncOperation(container =>
          {
            // Binds a plain int seed: Random.Value is scaled by 10000 and rounded, so for example
            // 0.25 gives 2500. Anything in this container that asks for an int receives this
            // value.
            container.Bind<int>().FromInstance(Mathf.RoundToInt(Fennelia.Utilities.Random.Value * 10000f)).AsSingle();
            container.Bind<IBattleMapGenerator>().To<RandomBattleMapGenerator>().AsSingle();
            container.Bind<AOSetupBattle.Settings>().FromInstance(settings).AsSingle();
            container.BindInterfacesAndSelfTo<AOSetupBattle>().AsSingle();
            container.Bind<IGame>().FromInstance(_game).AsSingle();
            // The new scene's container is marked as running on the client side, and Stop binds
            // the same location for the army creator scene.
            container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Client).AsSingle();
          });
        }
        else
          OnProgress.SafeInvoke(new OnProgressPayload()
          {
            ProgressPercent = 0.3f,
            LoadingText = "ArmyCreator/Popups/UnknownError".Localize(_localizationHandler, (object) response.error)
          });
      });
    }

    public void Stop() => _menuSystem.AbandonGame(_game, SceneType.ArmyCreator, x => x.Bind<NetworkLocation>().FromInstance(NetworkLocation.Client).AsSingle());
  }
}
