// Stand-in for the adventure facade: one in-memory adventure state seen by the client and the server through the same object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryAdventureFacade : IClientAdventureFacade, IServerAdventureFacade
    {
        // Team ids from this one up are neutral teams.
        public const int FirstNeutralTeamId = 8;

        public InMemoryAdventureFacade(LevelStartInfo startInfo = null, IFactionLookup factionLookup = null, IWielderLookup wielderLookup = null, IArtifactFacade artifacts = null)
        {
            FactionLookup = factionLookup;
            WielderLookup = wielderLookup;
            Artifacts = artifacts;
            ColorManifest = new TeamColorManifest();
            TeamsState = new InMemoryTeams(this);
            CommandersState = new InMemoryCommanders(this);
            TroopsState = new InMemoryTroops(this);
            MapEntitiesState = new InMemoryMapEntities(this);
            LevelState = new InMemoryLevel(this, startInfo ?? new LevelStartInfo());
            ResearchState = new InMemoryResearch(this);
            CommandsState = new InMemoryAdventureCommands(this);
        }

        public AdventureState State { get; private set; } = new AdventureState();
        public IFactionLookup FactionLookup { get; set; }
        public IWielderLookup WielderLookup { get; set; }
        // The skills a commander may be offered when it gains a level.
        public Skills.ISkillLookup SkillLookup { get; set; }
        public TeamColorManifest ColorManifest { get; set; }

        public InMemoryTeams TeamsState { get; }
        public InMemoryCommanders CommandersState { get; }
        public InMemoryTroops TroopsState { get; }
        public InMemoryMapEntities MapEntitiesState { get; }
        public InMemoryLevel LevelState { get; }
        public InMemoryResearch ResearchState { get; }
        public InMemoryAdventureCommands CommandsState { get; }

        public ITeamsFacade Teams => TeamsState;
        public ICommandersFacade Commanders => CommandersState;
        public ITroopsFacade Troops => TroopsState;
        public IMapEntitiesFacade MapEntities => MapEntitiesState;
        public ILevelFacade Level => LevelState;
        public IResearchFacade Research => ResearchState;
        public IBacteriasFacade Bacterias => CommandersState;
        public IAdventureCommands Commands => CommandsState;
        public IArtifactFacade Artifacts { get; set; }
        public MapSettings MapSettings { get; set; }
        public int InstanceRandomSeed { get; set; }
        public Action<SetupReason> OnSetup { get; set; }
        public GameMode GameMode { get; private set; }
        public bool IsGameStarted { get; set; }
        public AdventureGameResult Result { get; set; }

        public int GetOwningTeam(int parentId, TroopParentType parentType)
        {
            return parentType == TroopParentType.Commander
                ? CommandersState.Find(parentId)?.TeamId ?? -1
                : MapEntitiesState.GetOwningTeamId(parentId);
        }

        public void SetGameMode(GameMode gameMode)
        {
            GameMode = gameMode;
        }

        public AdventureRoundData CreateRoundData(TurnStyle turnStyle)
        {
            State.TurnStyle = turnStyle;
            var round = new AdventureRoundData { RoundNumber = State.Round.RoundNumber, TurnStyle = turnStyle };
            var teams = State.Teams.Where(t => t.IsAlive && !t.IsNeutral).OrderBy(t => t.Id).ToList();
            bool simultaneous = turnStyle == TurnStyle.Simultaneous || turnStyle == TurnStyle.SimultaneousPerFaction
                || turnStyle == TurnStyle.BySimultaneousRoundOrder || turnStyle == TurnStyle.SOCStyleA;
            if (simultaneous)
            {
                var turn = new AdventureTurnData();
                turn.Teams.AddRange(teams.Select(t => new AdventureTurnTeamData { TeamId = t.Id }));
                round.Turns.Add(turn);
            }
            else
            {
                foreach (var team in teams)
                {
                    var turn = new AdventureTurnData();
                    turn.Teams.Add(new AdventureTurnTeamData { TeamId = team.Id });
                    round.Turns.Add(turn);
                }
            }
            return round;
        }

        public (ScoutingDetailLevel DetailLevel, string TextKey) CalculateScoutingDetailLevel(Vector2Int point, ITeamState scoutingTeam)
        {
            if (scoutingTeam == null || !LevelState.IsExplored(scoutingTeam.Id, point))
            {
                return (ScoutingDetailLevel.Unknown, "Adventure/Scouting/Unexplored");
            }
            bool seenUpClose = State.Commanders.Any(c => c.IsAlive && TeamsState.IsInPartnership(c.TeamId, scoutingTeam.Id)
                && Vector2Int.Distance(c.Position, point) <= c.StatsState.ViewRadius.GetValue());
            return seenUpClose
                ? (ScoutingDetailLevel.Full, "Adventure/Scouting/InView")
                : (ScoutingDetailLevel.Reduced, "Adventure/Scouting/Explored");
        }

        public ITroopState[] GetAllBattlingTroopsForCommander(int commanderId)
        {
            var commander = CommandersState.Find(commanderId);
            if (commander == null)
            {
                return new ITroopState[0];
            }
            var troops = TroopsState.GetForCommander(commanderId).ToList();
            if (commander.IsStoredInBuilding())
            {
                troops.AddRange(TroopsState.GetForMapEntity(commander.StoredBuildingId));
            }
            return troops.ToArray();
        }

        public IEnumerable<ITroopState> GetChildTroops(int parentId, TroopParentType parentType)
        {
            return TroopsState.GetChildren(parentId, parentType);
        }

        public int GetFirstEmptyFormationIndex(int parentId, TroopParentType parentType)
        {
            var used = TroopsState.GetChildren(parentId, parentType).Select(t => t.FormationIndex).ToHashSet();
            int slots = TroopsState.GetSlotCount(parentId, parentType);
            for (int i = 0; i < slots; i++)
            {
                if (!used.Contains(i))
                {
                    return i;
                }
            }
            return -1;
        }

        public int GetMaxTroopSize(TroopReference reference, TroopParentType parentType, int parentId)
        {
            return TroopsState.GetMaxTroopSize(reference);
        }

        // Nothing is held outside the state, so the state is ready to be handed over as it is.
        public void PrepareStateForHostMigration()
        {
            CommandsState.Record(nameof(PrepareStateForHostMigration));
        }

        public SerializedAdventureState Serialize()
        {
            var copy = Copy(State);
            return new SerializedAdventureState(copy, Describe(copy));
        }

        public void Deserialize(SerializedAdventureState state)
        {
            State = Copy(state.State);
        }

        private static AdventureState Copy(AdventureState source)
        {
            var copy = new AdventureState { NextId = source.NextId, TurnStyle = source.TurnStyle };
            foreach (var team in source.Teams)
            {
                var teamCopy = new TeamState(team.Id)
                {
                    Name = team.Name,
                    Color = team.Color,
                    FactionIndex = team.FactionIndex,
                    AiMode = team.AiMode,
                    AiDifficulty = team.AiDifficulty,
                    IsAlive = team.IsAlive,
                    IsNeutral = team.IsNeutral,
                    IsLocal = team.IsLocal,
                    ClientId = team.ClientId,
                    CommanderCountLimit = team.CommanderCountLimit,
                    CommanderLevelLimit = team.CommanderLevelLimit,
                    RoundWhenLostAbilityToPurchaseCommander = team.RoundWhenLostAbilityToPurchaseCommander,
                    PlayerSettings = team.PlayerSettings,
                    ResourcesState = (TeamResourcesState)team.ResourcesState.Copy(),
                    Bacterias = team.Bacterias.ToList()
                };
                teamCopy.Colors.Primary = team.Colors.Primary;
                foreach (var income in team.Income)
                {
                    teamCopy.Income[income.Key] = income.Value;
                }
                copy.Teams.Add(teamCopy);
            }
            copy.Partnerships.AddRange(source.Partnerships.Select(p => new PartnershipState(p.Id, p.TeamsInPartnership.ToArray())));
            foreach (var commander in source.Commanders)
            {
                var commanderCopy = new CommanderState(commander.Id, commander.Reference)
                {
                    TeamId = commander.TeamId,
                    TeamFactionIndex = commander.TeamFactionIndex,
                    Faction = commander.Faction,
                    Position = commander.Position,
                    MovesLeft = commander.MovesLeft,
                    IsAlive = commander.IsAlive,
                    UnspentSkillPoints = commander.UnspentSkillPoints,
                    StoredBuildingId = commander.StoredBuildingId,
                    TurnsEndedAsDead = commander.TurnsEndedAsDead,
                    DisablesWithdraw = commander.DisablesWithdraw,
                    IsEmpty = commander.IsEmpty,
                    Name = commander.Name,
                    ShortName = commander.ShortName,
                    RoundsUntilRevival = commander.RoundsUntilRevival,
                    ReviveCost = commander.ReviveCost,
                    Skills = commander.Skills.ToList(),
                    SkillChoices = commander.SkillChoices.ToList(),
                    SpellbookQuickbar = commander.SpellbookQuickbar.ToArray(),
                    Bacterias = commander.Bacterias.ToList()
                };
                commanderCopy.StatsState = commander.StatsState.Copy();
                foreach (var essence in commander.EssenceWallet.Amounts)
                {
                    commanderCopy.EssenceWallet.Add(essence.Key, essence.Value);
                }
                foreach (var income in commander.EssenceIncome)
                {
                    commanderCopy.EssenceIncome[income.Key] = income.Value;
                }
                commanderCopy.Ai.Role.SelectedRole = commander.Ai.Role.SelectedRole;
                copy.Commanders.Add(commanderCopy);
            }
            foreach (var troop in source.Troops)
            {
                var troopCopy = new TroopState(troop.Id, troop.Reference)
                {
                    TeamId = troop.TeamId,
                    ParentId = troop.ParentId,
                    ParentType = troop.ParentType,
                    FormationIndex = troop.FormationIndex,
                    Bacterias = troop.Bacterias.ToList()
                };
                troopCopy.Stats.Size = troop.Stats.Size;
                troopCopy.Stats.MaxTroopSize.Value = troop.Stats.MaxTroopSize.Value;
                copy.Troops.Add(troopCopy);
            }
            copy.Research.AddRange(source.Research.Select(r => new ResearchState { Id = r.Id, OwnerId = r.OwnerId, MapEntityId = r.MapEntityId, ResearchType = r.ResearchType, Bacterias = r.Bacterias.ToList() }));
            copy.Round = new AdventureRoundData
            {
                RoundNumber = source.Round.RoundNumber,
                TurnStyle = source.Round.TurnStyle,
                CurrentTurnIndex = source.Round.CurrentTurnIndex
            };
            foreach (var turn in source.Round.Turns)
            {
                var turnCopy = new AdventureTurnData();
                turnCopy.Teams.AddRange(turn.Teams.Select(t => new AdventureTurnTeamData { TeamId = t.TeamId, IsAlive = t.IsAlive, IsReadyToEndTurn = t.IsReadyToEndTurn, IsCurrentlyInBattle = t.IsCurrentlyInBattle }));
                copy.Round.Turns.Add(turnCopy);
            }
            return copy;
        }

        // A stable text form of the state, used for the checksum.
        private static string Describe(AdventureState state)
        {
            var text = new StringBuilder();
            text.Append("round ").Append(state.Round.RoundNumber).Append('/').Append(state.Round.CurrentTurnIndex).Append('\n');
            foreach (var team in state.Teams.OrderBy(t => t.Id))
            {
                text.Append("team ").Append(team.Id).Append(' ').Append(team.FactionIndex).Append(' ').Append(team.IsAlive);
                foreach (var resource in team.ResourcesState.GetAllResources().OrderBy(r => r.Type.ToString()))
                {
                    text.Append(' ').Append(resource.Type).Append('=').Append(resource.Amount);
                }
                text.Append('\n');
            }
            foreach (var commander in state.Commanders.OrderBy(c => c.Id))
            {
                text.Append("commander ").Append(commander.Id).Append(' ').Append(commander.TeamId).Append(' ').Append(commander.Position)
                    .Append(' ').Append(commander.MovesLeft).Append(' ').Append(commander.IsAlive).Append(' ').Append(commander.StatsState.Experience).Append('\n');
            }
            foreach (var troop in state.Troops.OrderBy(t => t.Id))
            {
                text.Append("troop ").Append(troop.Id).Append(' ').Append(troop.ParentType).Append(' ').Append(troop.ParentId)
                    .Append(' ').Append(troop.FormationIndex).Append(' ').Append(troop.Reference).Append(' ').Append(troop.Stats.Size).Append('\n');
            }
            return text.ToString();
        }
    }
}
