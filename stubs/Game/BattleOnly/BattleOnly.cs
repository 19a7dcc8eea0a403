// Stand-in for the game's battle-only layer: army definitions, saved army files, battle-only commanders, the army rules, the lobby's network teams and the host/join utility (an online battle is hosted as a listed game of the in-memory lobby server, waits there for its second player and its army, which the console line remote-army brings, and opens the battle of the two armies; joining by code enters a battle that another player hosts, which the console line remote-host-battle lists), all in memory.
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
        Async<List<BattleOnlyArmyDefinition>> LoadArmies();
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

        public Async<List<BattleOnlyArmyDefinition>> LoadArmies()
        {
            return Async<List<BattleOnlyArmyDefinition>>.MakePrecompleted(_armies.Values.ToList());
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
    // second player; when one joins, both sides meet (the versus step), and once it has declared its army the battle of the host's
    // army (the attacker) against it opens. Joining another's battle by its code takes the second side of that game, declares this
    // player's army, and once the server has it the battle of the host's army against it opens.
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
                    IGame game = TakeSide(created.value, 0);
                    game.server.Commands.OnResponseExecuted += response => OpenBattleOnceDeclared(response, menuSystem, game, mode, armies[0], onDeployment, onOutro);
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

        // This player sets up in the game and takes the side of that team.
        private IGame TakeSide(IGame game, int team)
        {
            game.client.Players.Setup(_socialManager.GetNickname(), 0);
            game.client.Teams.Join(team, "");
            return game;
        }

        // Once the other side's army is declared (while this game is still the current one), deployment and outro run and the battle opens.
        private void OpenBattleOnceDeclared(ICommandResponse response, IMenuSystem menuSystem, IGame game, BattleMode mode, BattleOnlyArmyDefinition hostArmy, Func<IGame, BattleMode, Async<BattleTroopPlacementDefinition[]>> onDeployment, Func<Async> onOutro)
        {
            if (response is SongsOfConquest.Client.View.Menu.ArmyCreator.Commands.ArmyCreatorDeclareArmyCommand.Response declared && _lavaNet.currentGame == game)
            {
                onDeployment(game, mode).Wait(placements => onOutro().Wait(() => OpenBattle(menuSystem, game, hostArmy, declared.ArmyReference)));
            }
        }

        // The battle scene opens with the host's army against the other player's, each side played by the client on its team.
        private static void OpenBattle(IMenuSystem menuSystem, IGame game, BattleOnlyArmyDefinition army, ArmyReference otherArmy)
        {
            var settings = new SongsOfConquest.Client.Battle.AsyncOperations.AOSetupBattle.Settings
            {
                AttackerArmy = new ArmyReference { Commander = army.Commander, Faction = army.Troops.FirstOrDefault().FactionIndex, Troops = army.Troops.ToArray() },
                DefenderArmy = otherArmy,
                AttackerAIMode = SongsOfConquest.Common.Ai.AiMode.Player,
                DefenderAIMode = SongsOfConquest.Common.Ai.AiMode.Player,
            };
            menuSystem.SceneLoader.StartAsyncOperation(x =>
            {
                x.Bind<SongsOfConquest.Client.Battle.AsyncOperations.AOSetupBattle.Settings>().FromInstance(settings).AsSingle();
                x.Bind<IGame>().FromInstance(game).AsSingle();
                x.Bind<SongsOfConquest.Common.NetworkLocation>().FromInstance(SongsOfConquest.Common.NetworkLocation.Online).AsSingle();
                x.BindInterfacesAndSelfTo<SongsOfConquest.Client.Battle.AsyncOperations.AOSetupBattle>().AsSingle();
            });
        }

        public void JoinBattle(IMenuSystem menuSystem, string gameCode, BattleOnlyArmyDefinition army, Action<BattleOnlyError> onError, Func<LoadPayload, Async> onLoad, Func<IGame, Async> onWaitingForPlayers, Func<VersusInfo, Async> onVersus, Func<IGame, BattleMode, Async<BattleTroopPlacementDefinition[]>> onDeployment, Func<Async> onOutro)
        {
            JoinedGameCode = gameCode;
            Armies = new[] { army };
            onLoad(new LoadPayload { battleMode = BattleMode.Online, isJoiningWithGameCode = true }).Wait(() => _lavaNet.ConnectOnline(_socialManager.userId, NetworkRegion.Default).Wait(connected =>
            {
                if (!connected.success)
                {
                    onError(BattleOnlyError.FailedToConnectOnline);
                    return;
                }
                BattleOnlyArmyDefinition hostArmy = RemoteBattleOnlyPlayer.HostedArmy(gameCode);
                _lavaNet.JoinOnlineLobby(gameCode).Wait(joined =>
                {
                    if (!joined.success || hostArmy == null)
                    {
                        onError(BattleOnlyError.FailedToJoinGame);
                        return;
                    }
                    IGame game = TakeSide(_lavaNet.currentGame, 1);
                    game.client.Commands.OnResponseExecuted += response => OpenBattleOnceDeclared(response, menuSystem, game, BattleMode.Online, hostArmy, onDeployment, onOutro);
                    onWaitingForPlayers(game);
                    onVersus(new VersusInfo
                    {
                        attacker = new VersusTeam { name = hostArmy.ArmyName, commander = hostArmy.Commander },
                        defender = new VersusTeam { name = _socialManager.GetNickname(), commander = army.Commander, isLocal = true },
                    });
                    game.client.Commands.SendRequest(new SongsOfConquest.Client.View.Menu.ArmyCreator.Commands.ArmyCreatorDeclareArmyCommand.Request(
                        new ArmyReference { Commander = army.Commander, Faction = army.Troops.FirstOrDefault().FactionIndex, Troops = army.Troops.ToArray() }));
                });
            }));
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

namespace Fennelia.Networking
{
    // The other player of a hosted online battle brings its army, or hosts a battle of its own for this player to join by its code (its choices, typed on the console for it).
    [QFSW.QC.CommandPrefix("remote-")]
    public static class RemoteBattleOnlyPlayer
    {
        private static readonly Dictionary<string, global::SongsOfConquest.Common.BattleOnly.BattleOnlyArmyDefinition> _hostedArmies = new Dictionary<string, global::SongsOfConquest.Common.BattleOnly.BattleOnlyArmyDefinition>();

        // The army of the battle another player hosts under that code, if it hosts one.
        public static global::SongsOfConquest.Common.BattleOnly.BattleOnlyArmyDefinition HostedArmy(string gameCode)
        {
            return gameCode != null && _hostedArmies.TryGetValue(gameCode, out var army) ? army : null;
        }

        [QFSW.QC.Command("host-battle")]
        [QFSW.QC.CommandDescription("Another player hosts an online battle for a friend, listed in the battle lobby with its army: a commander and one stack of a faction's unit")]
        private static string HostBattle(string commander, int faction, int unit, int size)
        {
            string code = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            Zenject.ProjectContext.Instance.Container.Resolve<LobbyServer>().Games.Add(new NetworkGameInfo { GameId = code, GameName = commander, IsInviteOnly = true, MaxPlayers = 2, Lobby = "OnlineBattle" });
            _hostedArmies[code] = new global::SongsOfConquest.Common.BattleOnly.BattleOnlyArmyDefinition
            {
                ArmyName = commander,
                Commander = new global::SongsOfConquest.Common.CommanderReference { Name = commander },
                Troops = new List<global::SongsOfConquest.Common.TroopReference> { new global::SongsOfConquest.Common.TroopReference(faction, unit, size, default) },
            };
            return "Hosting a battle with code " + code + ".";
        }

        [QFSW.QC.Command("army")]
        [QFSW.QC.CommandDescription("The other player of a hosted online battle takes the second side and declares its army: a commander and one stack of a faction's unit")]
        private static string Army(string commander, int faction, int unit, int size)
        {
            var game = Zenject.ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame as LocalGame;
            LocalClient remote = game?.Host?.Clients.LastOrDefault(x => x != game.client);
            if (remote == null)
            {
                return "No other player in the game.";
            }
            remote.Teams.Join(1, "");
            var army = new global::SongsOfConquest.Common.ArmyReference { Commander = new global::SongsOfConquest.Common.CommanderReference { Name = commander }, Faction = faction, Troops = new[] { new global::SongsOfConquest.Common.TroopReference(faction, unit, size, default) } };
            remote.Commands.SendRequest(new global::SongsOfConquest.Client.View.Menu.ArmyCreator.Commands.ArmyCreatorDeclareArmyCommand.Request(army));
            return "Client " + remote.ClientID + " declared its army.";
        }
    }
}
