/*
 * Provides debug console commands, prefixed "battle-" by the class attribute, for manipulating a
 * running battle from the client: killing or damaging troops and map entities, toggling team AI,
 * showing or hiding the HUD, granting essence, spawning map entities, saving and loading battle
 * snapshots, and steering the camera. Commands that change the battle build a request and pass it
 * to _game.server.Commands.ProcessServerRequest instead of editing state themselves. Reads such as
 * troop lists, teams and level cells go through the injected client facade. Every command relies
 * on the [Inject] fields being filled by Zenject and on a battle being loaded.
 */
using DynamicPanels;
using Fennelia.Cartography;
using Fennelia.Networking;
using QFSW.QC;
using QFSW.QC.Utilities;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Battle.Middlelayer.Settings;
using SongsOfConquest.Common.Bilge.Ingots;
using SongsOfConquest.Common.Bilge.Ingots.Transfering;
using SongsOfConquest.Common.Bilge.Ingots.Transfering.Common;
using SongsOfConquest.Common.Debugging;
using SongsOfConquest.Common.Entities.Battle;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Mod.Modifications.Cards;
using SongsOfConquest.Common.PerkPhases;
using SongsOfConquest.Common.State;
using SongsOfConquest.Common.Tactician;
using SongsOfConquest.Data.Levels;
using SongsOfConquest.Server.Adventure;
using SongsOfConquest.Server.Battle;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using float3 = Unity.Mathematics.float3;
using Random = UnityEngine.Random;

namespace SongsOfConquest.Client.Debugging
{
    [CommandPrefix("battle-")]
    public class BattleDebugConsoleCommands : MonoBehaviour, IInitializable
    {
        [Inject] private IGame _game;
        [Inject] private IClientBattleFacade _facade;
        [Inject] private Battle.UI.IBattleHUDStateHandlerDebugger _hudStateHandler;
        [Inject] private Common.Battle.Debugging.BattleStateDebugger _battleStateDebugger;
        [Inject] private Menu.IMenuSystem _menuSystem;
        [Inject] private NetworkLocation _networkLocation;
        [Inject] private GameMode _gameMode;
        [Inject] private ICommandWaiter _commandWaiter;
        [Inject] private UI.IPlatformNameManager _platformNameManager;
        [Inject] private Battle.BattleCameraController _cameraController;
        [Inject] private ICameraDebugController _cameraDebugController;
        [Inject] private ICartographyConverter _cartographyConverter;

        #region Troops

        [CommandDescription("Kills the attacker")]
        private void KillAttackerTroops()
        {
            // Targets every troop GetAllAlliesOf reports for the attacking team's id, not just one
            // army, and hands them to KillTroops.
            KillTroops(_facade.Troops.GetAllAlliesOf(_facade.Teams.AttackingTeam.Id));
        }

        [CommandDescription("Kills all the garrison troops")]
        private void KillGarrisonTroops()
        {
            // Filters across all teams by the GarrisonOwner status, so garrison troops are killed
            // whichever side owns them.
            KillTroops(_facade.Troops.All.Where(x => x.Statuses.Contains(Common.Bacterias.BacteriaOwnerStatus.GarrisonOwner)));
        }

        [CommandDescription("Kills all the ranged troops of the attacker")]
        private void KillAttackerRangedTroops()
        {
            KillTroops(_facade.Troops.GetAllRangedAlliesOf(_facade.Teams.AttackingTeam.Id));
        }

        [CommandDescription("Kills all the melee troops of the attacker")]
        private void KillAttackerMeleeTroops()
        {
            // Melee is taken to mean any ally for which GetIsRanged is false. ToList fixes the set
            // before KillTroops starts sending damage requests that change the battle.
            KillTroops(_facade.Troops.GetAllAlliesOf(_facade.Teams.AttackingTeam.Id).Where(x => !x.GetIsRanged()).ToList());
        }

        [CommandDescription("Kills the defender")]
        private void KillDefenderTroops()
        {
            KillTroops(_facade.Troops.GetAllAlliesOf(_facade.Teams.DefendingTeam.Id));
        }

        [CommandDescription("Kills all the ranged troops of the defender")]
        private void KillDefenderRangedTroops()
        {
            KillTroops(_facade.Troops.GetAllRangedAlliesOf(_facade.Teams.DefendingTeam.Id));
        }

        [CommandDescription("Kills all the melee troops of the defender")]
        private void KillDefenderMeleeTroops()
        {
            // Mirrors the attacker melee filter, using the defending team's id instead.
            KillTroops(_facade.Troops.GetAllAlliesOf(_facade.Teams.DefendingTeam.Id).Where(x => !x.GetIsRanged()).ToList());
        }
        [CommandDescription("Kills a specific troop with an id")]
        private void KillTroop(int troopId)
        {
            // Wraps the single looked-up troop in a list so the shared KillTroops path computes
            // its lethal damage.
            KillTroops(new List<IBattleTroopState>()
            {
                _facade.Troops.Get(troopId)
            });
        }

        [CommandDescription("Damages a troop with a specific id")]
        private void DamageTroop(int troopId, int damage = 1)
        {
            // Deals a fixed amount of Regular damage, one point by default, credited to the
            // commander as origin.
            _game.server.Commands.ProcessServerRequest(new Common.Battle.DamageBattleTroopCommand.Request(troopId, damage, 
                Common.Battle.DamageType.Regular, 
                Common.Battle.BattleCommandOrigin.CommanderId, false));
        }

        [CommandDescription("Damages a map entity with a specific id")]
        private void DamageMapEntity(int mapEntityId, int damage = 1)
        {
            // The map entity request takes origin before damage type, the reverse of the troop
            // request's argument order.
            _game.server.Commands.ProcessServerRequest(new DamageBattleMapEntityCommand.Request(mapEntityId, damage, Common.Battle.BattleCommandOrigin.CommanderId, Common.Battle.DamageType.Regular, false));
        }
        #endregion

        #region Team

        [CommandDescription("Lists all the teams in the game")]
        private string ListTeams()
        {
            // Starts empty and appends one entry per team. Each entry begins with a newline, so
            // the output opens with a line break, and no teams yields an empty string.
            var log = string.Empty;

            foreach (var team in _facade.Teams.All)
            {
                log += $"\n {team.Id}. " +
                    $"- {_platformNameManager.GetName(team)}. " +
                    $"AiMode:{team.AiMode} " +
                    $"IsNeutral:{team.GetIsNeutral()}";
            }

            return log;
        }
        [CommandDescription("Toggles the ai of a specific team")]
        private string ToggleAiForTeam(int teamId)
        {
            // Reads the team from the server-side facade through the server context rather than
            // from the client facade, so the current mode is the server's view.
            var team = _game.server.Context.GetInstance<IServerBattleFacade>().Teams.Get(teamId);
            var mode = team.AiMode;

            // Only Off turns into Bot; any other mode, not just Bot, turns into Off.
            mode = mode == AiMode.Off ?
                    AiMode.Bot : AiMode.Off;

            // The new mode is always sent with Hard difficulty and the Tactician realm.
            _game.server.Commands.ProcessServerRequest(new SetAiModeCommand.Request(teamId, mode, AiDifficulty.Hard, SetAiModeCommand.Realm.Tactician));

            // Reports the requested mode, not a confirmed result read back after the request.
            return $"TEAM with ID: {team.Id} AI set to {mode}";
        }

        #endregion

        #region HUD Elements

        [CommandDescription("Hides the hud")]
        private void HideHUD()
        {
            _hudStateHandler.HideHUDForced();
        }
        /// <summary>
        /// Same command name as the parameterless HideHUD; this overload forwards one
        /// BattleHUDElement to the handler instead of forcing the whole HUD hidden.
        /// </summary>
        [CommandDescription("Hides a specific HUD element")]
        private void HideHUD(Client.Battle.UI.BattleHUDElement element)
        {
            _hudStateHandler.HideHUDElement(element);
        }
        [CommandDescription("Shows the hud")]
        private void ShowHUD()
        {
            _hudStateHandler.ShowHUDForced();
        }
        /// <summary>
        /// Single-element counterpart of ShowHUD, forwarding the chosen element to the handler.
        /// </summary>
        [CommandDescription("Shows a specific hud element")]
        private void ShowHUD(Client.Battle.UI.BattleHUDElement element)
        {
            _hudStateHandler.ShowHUDElement(element);
        }
        #endregion

        #region Commander

        [CommandDescription("Adds essence to the current wielder")]
        private void AddEssence(int amountToAdd = 99)
        {
            // Sends one request per essence type, five in total, each for the same amount to the
            // current commander. With the default, the commander gains 99 Regular, 99 Ancient, 99
            // Quantum, 99 Bilge and 99 Mod.
            _game.server.Commands.ProcessServerRequest(new AddEssenceToWalletCommand.Request(_facade.Commanders.Current.Id, EssenceType.Regular, amountToAdd));
            _game.server.Commands.ProcessServerRequest(new AddEssenceToWalletCommand.Request(_facade.Commanders.Current.Id, EssenceType.Ancient, amountToAdd));
            _game.server.Commands.ProcessServerRequest(new AddEssenceToWalletCommand.Request(_facade.Commanders.Current.Id, EssenceType.Quantum, amountToAdd));
            _game.server.Commands.ProcessServerRequest(new AddEssenceToWalletCommand.Request(_facade.Commanders.Current.Id, EssenceType.Bilge, amountToAdd));
            _game.server.Commands.ProcessServerRequest(new AddEssenceToWalletCommand.Request(_facade.Commanders.Current.Id, EssenceType.Mod, amountToAdd));
        }

        #endregion 
      
        #region Map Entities
        /// <summary>
        /// Places up to amount clay barriers, one per random empty hex. If fewer empty hexes exist,
        /// only that many are created.
        /// </summary>
        private void SpawnEarthBlocks(int amount = 10)
        {
            var hexes = GetRandomEmptyHexes(amount);
            foreach (var hex in hexes)
            {
                _game.server.Commands.ProcessServerRequest(new CreateBattleMapEntityCommand.Request((ushort)MapEntityDataId.ClayBarrier, hex, 1, BattleCommandOrigin.CommanderId));
            }
        }

        private void SpawnAcidClouds(int amount = 10)
        {
            var hexes = GetRandomEmptyHexes(amount);
            foreach (var hex in hexes)
            {
                _game.server.Commands.ProcessServerRequest(new CreateBattleMapEntityCommand.Request((ushort)MapEntityDataId.AcidCloud, hex, 1, BattleCommandOrigin.CommanderId));
            }
        }

        private void SpawnExplosiveBarrels(int amount = 10)
        {
            var hexes = GetRandomEmptyHexes(amount);
            foreach (var hex in hexes)
            {
                _game.server.Commands.ProcessServerRequest(new CreateBattleMapEntityCommand.Request((ushort)MapEntityDataId.ExplosiveBarrel, hex, 1, BattleCommandOrigin.CommanderId));
            }
        }

        private void SpawnPalisades(int amount = 10)
        {
            var hexes = GetRandomEmptyHexes(amount);
            foreach (var hex in hexes)
            {
                _game.server.Commands.ProcessServerRequest(new CreateBattleMapEntityCommand.Request((ushort)MapEntityDataId.Palisade, hex, 1, BattleCommandOrigin.CommanderId));
            }
        }

        /// <summary>
        /// Generic form of the spawn commands above, taking the raw map entity data id instead of a
        /// fixed MapEntityDataId.
        /// </summary>
        private void SpawnMapEntities(ushort id, int amount = 10)
        {
            var hexes = GetRandomEmptyHexes(amount);
            foreach (var hex in hexes)
            {
                _game.server.Commands.ProcessServerRequest(new CreateBattleMapEntityCommand.Request(id, hex, 1, BattleCommandOrigin.CommanderId));
            }
        }
        #endregion

        #region CommandWaiters

        [CommandDescription("Lists all currently active command waiters")]
        private string ListCommandWaiters()
        {
            // One identifier per line; an empty string when no waiters are active.
            return string.Join("\n", _commandWaiter.WaitDebugIdentifiers);
        }

        #endregion

        #region SaveState

        /// <summary>
        /// Numbered slot variants; the parameterless overloads below use the debugger's quicksave
        /// and quickload instead.
        /// </summary>
        private void SaveBattleState(uint saveSlotNumber)
        {
            _battleStateDebugger.Save(saveSlotNumber);
        }

        private void LoadBattleState(uint saveSlotNumber)
        {
            _battleStateDebugger.Load(saveSlotNumber);
        }

        private void SaveBattleState()
        {
            _battleStateDebugger.Quicksave();
        }

        private void LoadBattleState()
        {
            _battleStateDebugger.Quickload();
        }

        #endregion

        #region Misc

        [CommandDescription("Resyncs the battle state")]
        private void ResyncState()
        {
            // Forces a full resync through the menu system, passing the game, network location and
            // game mode it needs.
            _menuSystem.SyncBattleState(isForceResync: true, game: _game, networkLocation: _networkLocation, gameMode: _gameMode);
        }

        [CommandDescription("Enables automatic camera panning at given speeds")]
        private void AutoPan(float x = 0, float y = 0)
        {
            // Writes a static field, so the panning speed applies to the camera controller class
            // as a whole and stays until changed. Calling with no arguments writes a zero vector.
            Battle.BattleCameraController.FIXED_PANNING = new float2(x, y);
        }

        [CommandDescription("Enables automatic camera zooming at given speeds")]
        private void AutoZoom(float delta = 0)
        {
            _cameraDebugController.SetAutoZoom(delta);
        }

        /// <summary>
        /// The 0 to 1 range comes from the description; this method passes the value through
        /// without clamping.
        /// </summary>
        [CommandDescription("Set the camera zoom to given value between 0 and 1")]
        private void SetZoom(float time = 0.5f)
        {
            _cameraDebugController.SetZoom(time);
        }

        [CommandDescription("Snaps camera to a given position")]
        private void MoveCameraTo(int x, int y)
        {
            // Converts grid coordinates to a world position and snaps the camera there.
            _cameraController.SnapToPosition(_cartographyConverter.PointToWorld(new int2(x, y)));           
        }

        [CommandDescription("Prints the cameras current location")]
        private string MoveCameraTo()
        {
            var point = _cartographyConverter.WorldToPoint(_cameraController.Position);
            return $"The camera is located at {point.x} x {point.y}";
        }

        [CommandDescription("Moves the camera by given amount of tiles")]
        private void MoveCameraBy(int x, int y)
        {
            // Converts the world position to a grid point, offsets it, then converts back. For
            // example, with the camera at 4 x 7, MoveCameraBy(2, -1) snaps it to 6 x 6.
            var point = _cartographyConverter.WorldToPoint(_cameraController.Position);
            point.x += x;
            point.y += y;
            _cameraController.SnapToPosition(_cartographyConverter.PointToWorld(point));
        }

        #endregion

        #region Helpers
        private void KillTroops(IEnumerable<IBattleTroopState> troops)
        {
            foreach (var troop in troops)
            {
                // Damage equals max health times stack size, the full health of a stack at full
                // strength. For example, max health 12 and size 5 gives 60 damage. Each troop gets
                // its own request.
                _game.server.Commands.ProcessServerRequest(new Common.Battle.DamageBattleTroopCommand.Request(troop.Id, troop.Stats.MaxHealth.GetValue() * troop.Stats.Size, 
                    Common.Battle.DamageType.Regular, 
                    Common.Battle.BattleCommandOrigin.CommanderId, false));
            }
        }

        /// <summary>
        /// Scans every cell row by row, so results are ordered by y and then x. A cell counts only
        /// if it is walkable and has no troop or map entity, all judged by queries made with the
        /// current team's id.
        /// </summary>
        private IEnumerable<Vector2Int> GetEmptyHexes()
        {
            var hexes = new List<Vector2Int>();
            for (int y = 0; y < _facade.Level.Height; y++)
            {
                for (int x = 0; x < _facade.Level.Width; x++)
                {
                    var position = new Vector2Int(x, y);
                    if (_facade.Level.IsWalkable(_facade.Teams.Current.Id, position) &&
                        _facade.Troops.GetAtPoint(_facade.Teams.Current.Id, position) == null &&
                        _facade.MapEntities.GetAt(_facade.Teams.Current.Id, position) == null)
                    {
                        hexes.Add(position);
                    }
                }
            }
            return hexes;
        }
        private IEnumerable<Vector2Int> GetRandomEmptyHexes(int amount)
        {
            // ToList lets Shuffle reorder a concrete list. Take returns every hex when amount
            // exceeds the count and none when amount is zero or negative.
            var hex = GetEmptyHexes().ToList();
            hex.Shuffle();
            return hex.Take(amount);
        }
        #endregion

        /// <summary>
        /// Required by IInitializable; it does nothing because every dependency arrives through the
        /// [Inject] fields.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
