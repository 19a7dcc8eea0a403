// Stand-in for the game's battle-only layer: army definitions, saved army files, battle-only commanders, the army rules, the lobby's network teams and the host/join utility (an online battle is hosted as a listed game of the in-memory lobby server, and waits there for its second player), all in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Games.Teams;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.BattleOnly
{
    // A named army of the battlegrounds mode: a commander and its troops.
    [Serializable]
    public class BattleOnlyArmyDefinition
    {
        public string ArmyName;
        public CommanderReference Commander;
        public List<TroopReference> Troops = new List<TroopReference>();
    }

    public interface IBattleOnlyArmyFileSerializer
    {
        Async<bool> Exists(BattleOnlyArmyDefinition army, string armyName);
        Async SaveArmy(BattleOnlyArmyDefinition army);
    }

    // Saved armies by name; saving under a taken name replaces that army.
    public class BattleOnlyArmyFileSerializer : IBattleOnlyArmyFileSerializer
    {
        private readonly Dictionary<string, BattleOnlyArmyDefinition> _armies = new Dictionary<string, BattleOnlyArmyDefinition>();

        public IReadOnlyDictionary<string, BattleOnlyArmyDefinition> Armies => _armies;

        public Async<bool> Exists(BattleOnlyArmyDefinition army, string armyName)
        {
            return Async.MakePrecompleted(armyName != null && _armies.ContainsKey(armyName));
        }

        public Async SaveArmy(BattleOnlyArmyDefinition army)
        {
            _armies[army.ArmyName] = army;
            return Async.MakePrecompleted();
        }
    }

    public interface IBattleOnlyCommanderDefinition
    {
        ICommanderStats Stats { get; }
        List<SkillReference> Skills { get; }
    }

    // A commander as the battlegrounds mode fields it: its stats and skills are set by whoever creates it.
    public class BattleOnlyCommanderDefinition : IBattleOnlyCommanderDefinition
    {
        public CommanderReference Reference;
        public ICommanderStats Stats { get; set; } = new CommanderStats();
        public List<SkillReference> Skills { get; set; } = new List<SkillReference>();
    }

    public interface IBattleOnlyCommanderLookup
    {
        IBattleOnlyCommanderDefinition Get(CommanderReference commander);
    }

    // The battle-only commanders known to the game: empty until something adds to them.
    public class BattleOnlyCommanderLookup : IBattleOnlyCommanderLookup
    {
        private readonly List<BattleOnlyCommanderDefinition> _definitions = new List<BattleOnlyCommanderDefinition>();

        public void Add(BattleOnlyCommanderDefinition definition)
        {
            _definitions.Add(definition);
        }

        public IBattleOnlyCommanderDefinition Get(CommanderReference commander)
        {
            return _definitions.FirstOrDefault(x => Equals(x.Reference, commander));
        }
    }

    // An army is valid when every troop is a unit the factions know and has a positive size.
    public static class BattlegroundsArmyValidator
    {
        public static bool IsValidTroops(List<TroopReference> troops, IFactionLookup factionLookup)
        {
            return troops.All(x => x.Size > 0 && factionLookup.GetUnit(x) != null);
        }
    }

    public interface ICommonBattleOnlyLobbyFacade
    {
        Team GetNetworkTeam(int teamId);
    }

    // The battle-only lobby: its teams are the game's network teams.
    public class BattleOnlyLobbyFacade : ICommonBattleOnlyLobbyFacade
    {
        private readonly IGame _game;

        public BattleOnlyLobbyFacade(IGame game)
        {
            _game = game;
        }

        public Team GetNetworkTeam(int teamId)
        {
            return _game.client.Teams.All.FirstOrDefault(x => x.TeamID == teamId);
        }
    }

    // Keeps the invite code and the battle hosted or joined. An online battle is hosted as a new listed game, which waits for a
    // second player; when one joins, both sides meet (the versus step). What follows (deployment, the battle) is not carried out here.
    public class BattleOnlyUtility : IBattleOnlyUtility
    {
        private readonly ILavaNetManager _lavaNet;
        private readonly SongsOfConquest.SocialPlatforms.ISocialManager _socialManager;
        private string _inviteCode;

        public BattleOnlyUtility(ILavaNetManager lavaNet, SongsOfConquest.SocialPlatforms.ISocialManager socialManager)
        {
            _lavaNet = lavaNet;
            _socialManager = socialManager;
        }

        public BattleMode? HostedMode { get; private set; }
        public BattleOnlyArmyDefinition[] Armies { get; private set; }
        public string JoinedGameCode { get; private set; }

        public void SetInviteCode(string gameCode)
        {
            _inviteCode = gameCode;
        }

        public bool HasInviteCode()
        {
            return !string.IsNullOrEmpty(_inviteCode);
        }

        public string GetInviteCode()
        {
            return _inviteCode;
        }

        public void ClearInviteCode()
        {
            _inviteCode = null;
        }

        public void StartBattle(IMenuSystem menuSystem, BattleMode mode, BattleOnlyArmyDefinition[] armies, Action<BattleOnlyError> onError, Func<LoadPayload, Async> onLoad, Func<IGame, Async> onWaitingForPlayers, Func<VersusInfo, Async> onVersus, Func<IGame, BattleMode, Async<BattleTroopPlacementDefinition[]>> onDeployment, Func<Async> onOutro)
        {
            HostedMode = mode;
            Armies = armies;
            if (mode != BattleMode.Online)
            {
                return;
            }
            onLoad(new LoadPayload { battleMode = mode }).Wait(() => _lavaNet.ConnectOnline(_socialManager.userId, NetworkRegion.Default).Wait(connected =>
            {
                if (!connected.success)
                {
                    onError(BattleOnlyError.FailedToConnectOnline);
                    return;
                }
                _lavaNet.CreateOnlineGame(0).Wait(created =>
                {
                    if (!created.success)
                    {
                        onError(BattleOnlyError.FailedToCreateGame);
                        return;
                    }
                    IGame game = created.value;
                    game.client.Players.Setup(_socialManager.GetNickname(), 0);
                    game.client.Players.OnPlayerConnected += player =>
                    {
                        if (player.ClientID != game.client.ClientID && _lavaNet.currentGame == game)
                        {
                            onVersus(new VersusInfo
                            {
                                attacker = new VersusTeam { name = _socialManager.GetNickname(), commander = armies[0].Commander, isLocal = true },
                                defender = new VersusTeam { name = player.Name },
                            });
                        }
                    };
                    onWaitingForPlayers(game);
                });
            }));
        }

        public void JoinBattle(IMenuSystem menuSystem, string gameCode, BattleOnlyArmyDefinition army, Action<BattleOnlyError> onError, Func<LoadPayload, Async> onLoad, Func<IGame, Async> onWaitingForPlayers, Func<VersusInfo, Async> onVersus, Func<IGame, BattleMode, Async<BattleTroopPlacementDefinition[]>> onDeployment, Func<Async> onOutro)
        {
            JoinedGameCode = gameCode;
            Armies = new[] { army };
        }

        public void DisbandCurrentGame()
        {
            if (HostedMode == BattleMode.Online)
            {
                _lavaNet.LeaveOnlineLobby();
            }
            HostedMode = null;
            JoinedGameCode = null;
            Armies = null;
        }
    }
}
