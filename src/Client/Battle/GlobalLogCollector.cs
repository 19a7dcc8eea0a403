/*
 * Turns game-wide events into localized game log entries. These are player connects and
 * disconnects, team defeats taken from command responses, new chapters, beacon claims and game
 * saves. Every entry is written with the AlwaysShow type and Normal importance. Initialize
 * subscribes each handler to the client, the adventure facade's command events and the game saver,
 * and Dispose unsubscribes them. Only the player events are guarded against a missing client or
 * player list on disposal.
 */
using SongsOfConquest.Client.Logging;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using Fennelia.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Battle
{
  internal class GlobalLogCollector : IInitializable, IDisposable
  {
    /// <summary>
    /// Entity type id passed to GetAllOfType to collect every beacon on the map.
    /// </summary>
    private const ushort BeaconEntityType = 50;
    private IGameLog _log;
    private IClient _client;
    private IClientAdventureFacade _adventureFacade;
    private ILocalizationHandler _localizationHandler;
    private IGameSaver _gameSaver;

    [Inject]
    public GlobalLogCollector(
      IGameLog log,
      IClient client,
      IClientAdventureFacade adventureFacade,
      ILocalizationHandler localizationHandler,
      IGameSaver gameSaver)
    {
      this._log = log;
      this._client = client;
      _adventureFacade = adventureFacade;
      this._localizationHandler = localizationHandler;
      _gameSaver = gameSaver;
    }

    public void Initialize()
    {
      _client.Players.OnPlayerConnected += HandlePlayerConnected;
      _client.Players.OnPlayerDisconnected += HandlePlayerDisconnected;
      _adventureFacade.Commands.OnCommand += HandleCommandResponse;
      _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
      _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
      _gameSaver.OnGameSaved += HandleGameSaved;
    }

    public void Dispose()
    {
      // Only the client and its player list are null-checked; the facade and the saver are used
      // directly.
      if (_client != null && _client.Players != null)
      {
        _client.Players.OnPlayerConnected -= HandlePlayerConnected;
        _client.Players.OnPlayerDisconnected -= HandlePlayerDisconnected;
      }
      _adventureFacade.Commands.OnCommand -= HandleCommandResponse;
      _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
      _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
      _gameSaver.OnGameSaved -= HandleGameSaved;
    }

    /// <summary>
    /// Logs only when the level has the HoldBeacons win condition and the claimed entity has an
    /// owner (-1 means none). The required count is 70% of all beacons, rounded up: 10 beacons need
    /// 7 and 5 beacons need 4.
    /// </summary>
    private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
    {
      int owningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(payload.MapEntityId);
      if (_adventureFacade.Level.GetWinConditions().Contains(AdventureWinCondition.HoldBeacons) && owningTeamId != -1)
      {
        IMapEntity[] allOfType = _adventureFacade.MapEntities.GetAllOfType(BeaconEntityType);
        int requiredBeacons = Mathf.CeilToInt((float) allOfType.Length * 0.7f);
        int ownedBeacons = allOfType.Count(x => _adventureFacade.MapEntities.GetOwningTeamId(x.Id) == owningTeamId);
        ITeamState team = _adventureFacade.Teams.Get(owningTeamId);
        // Falls back to a fixed name when the owning team cannot be looked up.
        string teamName = team != null ? team.Name : "Unknown";
        // With 10 beacons, a team owning 6 gets the bold one-left message and a team owning 7 gets
        // the red bold none-left message. Any other difference, including a negative one when the
        // team holds more than required, gets the plain claim message.
        if (requiredBeacons - ownedBeacons == 1)
          _log.AddEntry(_localizationHandler.GetText("Adventure/Log/TeamClaimedBeaconOneLeft", teamName).Bold(), GameLogType.AlwaysShow, GameLogImportance.Normal);
        else if (requiredBeacons - ownedBeacons == 0)
          _log.AddEntry(_localizationHandler.GetText("Adventure/Log/TeamClaimedBeaconNoneLeft", teamName).Red().Bold(), GameLogType.AlwaysShow, GameLogImportance.Normal);
        else
          _log.AddEntry(_localizationHandler.GetText("Adventure/Log/TeamClaimedBeacon", teamName), GameLogType.AlwaysShow, GameLogImportance.Normal);
      }
    }

    private void HandlePlayerConnected(IPlayer player) => _log.AddEntry(_localizationHandler.GetText("Adventure/Log/PlayerConnected", player.Name), GameLogType.AlwaysShow, GameLogImportance.Normal);

    private void HandlePlayerDisconnected(IPlayer player) => _log.AddEntry(_localizationHandler.GetText("Adventure/Log/PlayerDisconnected", player.Name), GameLogType.AlwaysShow, GameLogImportance.Normal);

    private void HandleNewTurn(OnNewTurnPayload payload)
    {
      // Logs only from chapter 2 onward, on the first page of a chapter, and only while the
      // current team is a local one.
      if (_adventureFacade.Teams.GetChapter() > 1 && _adventureFacade.Teams.GetPage() == 1 && _adventureFacade.Teams.IsCurrentLocal)
        _log.AddEntry(_localizationHandler.GetText("Adventure/Log/NewChapter"), GameLogType.AlwaysShow, GameLogImportance.Normal);
    }

    private void HandleCommandResponse(ICommandResponse r)
    {
      // Every other command response type is ignored.
      if (r is KillTeamCommand.Response)
      {
        ITeamState team = _adventureFacade.Teams.Get((r as KillTeamCommand.Response).teamId);
        string teamName = team != null ? team.Name : "Unknown";
        string text = _localizationHandler.GetText("Adventure/Log/TeamDefeated", teamName);
        _log.AddEntry(text, GameLogType.AlwaysShow, GameLogImportance.Normal);
      }
    }

    private void HandleGameSaved()
    {
      string text = _localizationHandler.GetText("Common/GameSaved");
      _log.AddEntry(text, GameLogType.AlwaysShow, GameLogImportance.Normal);
    }
  }
}
