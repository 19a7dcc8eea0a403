// Stand-in for the commanders and troops parts of the adventure facade: lookups over the in-memory commanders and troop stacks.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Server.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryCommanders : ICommandersFacade, IBacteriasFacade
    {
        private readonly InMemoryAdventureFacade _facade;

        public InMemoryCommanders(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        private AdventureState State => _facade.State;

        public ICommanderState[] All => State.Commanders.Cast<ICommanderState>().ToArray();

        public CommanderState Find(int commanderId)
        {
            return State.Commanders.FirstOrDefault(c => c.Id == commanderId);
        }

        public ICommanderState Get(int commanderId)
        {
            return Find(commanderId);
        }

        public ICommanderState[] GetForTeam(int teamId)
        {
            return GetForTeam(teamId, false);
        }

        public ICommanderState[] GetForTeam(int teamId, bool onlyAlive, bool includeStored = true)
        {
            return State.Commanders.Where(c => c.TeamId == teamId && (c.IsAlive || !onlyAlive) && (includeStored || !c.IsStoredInBuilding()))
                .Cast<ICommanderState>().ToArray();
        }

        public ICommanderState GetAtPoint(int teamId, Vector2Int point)
        {
            return State.Commanders.FirstOrDefault(c => c.IsAlive && !c.IsStoredInBuilding() && c.Position == point);
        }

        public bool ExistsAtPoint(int teamId, Vector2Int point)
        {
            return GetAtPoint(teamId, point) != null;
        }

        // The number of troops the commander leads, over all its stacks.
        public int GetArmyValue(int commanderId)
        {
            return _facade.TroopsState.GetForCommander(commanderId).Sum(t => t.Stats.Size);
        }

        public ICommanderDefinition GetDefinition(ICommanderState commander)
        {
            return commander == null || _facade.WielderLookup == null ? null : _facade.WielderLookup.Get(commander.Reference);
        }

        public ICommanderDefinition GetDefinition(int commanderId)
        {
            return GetDefinition(Find(commanderId));
        }

        public IDetails GetDetails(int commanderId, bool includeActions = false)
        {
            var commander = Find(commanderId);
            if (commander == null)
            {
                return null;
            }
            return new AdventureCommanderDetails
            {
                NameKey = GetName(commanderId),
                Level = commander.Level,
                TeamId = commander.TeamId,
                TroopCount = GetArmyValue(commanderId)
            };
        }

        public IDetails GetHostileDetails(int commanderId, ScoutingDetailLevel scoutingLevel, string scoutingReason, int selectedCommanderId)
        {
            var details = (AdventureCommanderDetails)GetDetails(commanderId);
            if (details != null)
            {
                details.IsHostile = true;
                details.ScoutingLevel = scoutingLevel;
            }
            return details;
        }

        public string GetName(int commanderId)
        {
            var commander = Find(commanderId);
            if (commander == null)
            {
                return string.Empty;
            }
            return commander.Name ?? GetDefinition(commander)?.NameKey ?? string.Empty;
        }

        public string GetShortName(int commanderId)
        {
            return Find(commanderId)?.ShortName ?? GetName(commanderId);
        }

        public int GetReviveCost(int commanderId)
        {
            return Find(commanderId)?.ReviveCost ?? 0;
        }

        public int GetRoundsUntilRevival(int commanderId)
        {
            return Find(commanderId)?.RoundsUntilRevival ?? 0;
        }

        public int GetTotalEssenceIncome(int commanderId, EssenceType type)
        {
            var commander = Find(commanderId);
            return commander != null && commander.EssenceIncome.TryGetValue(type, out var income) ? income : 0;
        }

        public SongsOfConquest.Common.GameActions.IGameAction[] GetAvailableActions(int commanderId)
        {
            return Find(commanderId)?.Actions.ToArray() ?? new SongsOfConquest.Common.GameActions.IGameAction[0];
        }

        public void Add(ICommanderState commander)
        {
            var state = commander as CommanderState ?? new CommanderState(commander.Id, commander.Reference)
            {
                TeamId = commander.TeamId,
                Position = commander.Position,
                MovesLeft = commander.MovesLeft,
                IsAlive = commander.IsAlive
            };
            State.Commanders.RemoveAll(c => c.Id == state.Id);
            State.Commanders.Add(state);
            if (state.Id >= State.NextId)
            {
                State.NextId = state.Id + 1;
            }
            _facade.CommandsState.RaiseCommanderAdded(state);
        }

        // A commander as the game fields it at the start: of its definition's faction, with twenty moves, its fighting stats and a command of three, the wait action,
        // essence that its troops bring each day, and (as the team's n-th commander) a stack of its faction's n-th unit and the n-th artifact.
        public CommanderPayload CreateStartingCommanderInFull(CommanderReference reference, CommanderSpawnPoint spawnPoint, IAiAdventureDifficultySettings difficultySettings, bool isRandomReference)
        {
            int faction = _facade.WielderLookup?.Get(reference)?.FactionIndex ?? _facade.TeamsState.Find(spawnPoint.TeamId)?.FactionIndex ?? 0;
            int index = State.Commanders.Count(c => c.TeamId == spawnPoint.TeamId);
            var commander = new CommanderState(State.TakeId(), reference)
            {
                TeamId = spawnPoint.TeamId,
                TeamFactionIndex = faction,
                Faction = faction,
                Name = _facade.WielderLookup?.Get(reference)?.NameKey,
                Position = spawnPoint.Position,
                MovesLeft = 20,
            };
            commander.StatsState.Movement = new StatValue(20);
            commander.StatsState.Offense = new StatValue(3);
            commander.StatsState.Defense = new StatValue(2);
            commander.StatsState.Command = new StatValue(3);
            commander.Actions.Add(new SongsOfConquest.Common.GameActions.GameAction { NameKey = "GameActions/Wait", ActionHUDIndex = 0 });
            commander.EssenceIncome[EssenceType.Order] = 1 + index;
            var payload = new CommanderPayload { commander = commander };
            payload.troops.Add(_facade.TroopsState.New(new TroopReference(faction, index, TroopUpgradeType.None), 10 + index, commander.Id, TroopParentType.Commander, commander.TeamId, 0));
            payload.artifacts.Add(new ArtifactState(State.TakeId(), (ArtifactTypes)index, commander.Id));
            return payload;
        }

        private readonly Dictionary<int, BacteriaHolder> _mapEntityBacterias = new Dictionary<int, BacteriaHolder>();

        public IBacteriaOwner GetOwner(int ownerId, BacteriaOwnerType ownerType)
        {
            switch (ownerType)
            {
                case BacteriaOwnerType.Team:
                    return _facade.TeamsState.Find(ownerId);
                case BacteriaOwnerType.Troop:
                    return _facade.TroopsState.Find(ownerId);
                case BacteriaOwnerType.MapEntity:
                    if (!_mapEntityBacterias.TryGetValue(ownerId, out var holder))
                    {
                        holder = new BacteriaHolder();
                        _mapEntityBacterias[ownerId] = holder;
                    }
                    return holder;
                default:
                    return Find(ownerId);
            }
        }
    }

    public class InMemoryTroops : ITroopsFacade
    {
        // Formation slots of a parent that has no command stat of its own.
        public int FormationSlots { get; set; } = 7;

        private readonly InMemoryAdventureFacade _facade;

        public InMemoryTroops(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        private AdventureState State => _facade.State;

        public TroopState Find(int troopId)
        {
            return State.Troops.FirstOrDefault(t => t.Id == troopId);
        }

        public ITroopState Get(int troopId)
        {
            return Find(troopId);
        }

        public IEnumerable<TroopState> GetChildren(int parentId, TroopParentType parentType)
        {
            return State.Troops.Where(t => t.ParentId == parentId && t.ParentType == parentType).OrderBy(t => t.FormationIndex);
        }

        public int GetSlotCount(int parentId, TroopParentType parentType)
        {
            if (parentType == TroopParentType.Commander)
            {
                int command = _facade.CommandersState.Find(parentId)?.StatsState.Command.GetValue() ?? 0;
                return command > 0 ? command : FormationSlots;
            }
            return FormationSlots;
        }

        public int GetMaxTroopSize(TroopReference reference)
        {
            return GetUnitDefinition(reference)?.Stats.MaxTroopSize.GetValue() ?? reference.Size;
        }

        public ITroopState[] GetForCommander(int commanderId)
        {
            return GetChildren(commanderId, TroopParentType.Commander).Cast<ITroopState>().ToArray();
        }

        public ITroopState[] GetForMapEntity(int mapEntityId)
        {
            return State.Troops.Where(t => t.ParentId == mapEntityId && t.ParentType != TroopParentType.Commander)
                .OrderBy(t => t.FormationIndex).Cast<ITroopState>().ToArray();
        }

        public AdventureTroopDetails GetDetails(int troopId)
        {
            var troop = Find(troopId);
            return troop == null ? null : MakeDetails(troop.Reference, troop.Stats.Size, troop.Stats.MaxTroopSize.GetValue());
        }

        public AdventureTroopDetails GetDetails(TroopReference reference)
        {
            return MakeDetails(reference, reference.Size, GetMaxTroopSize(reference));
        }

        public AdventureTroopDetails GetDetails(TroopReference reference, int maxTroopSize)
        {
            return MakeDetails(reference, reference.Size, maxTroopSize);
        }

        public AdventureTroopDetails GetDetails(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType, int maxTroopSize)
        {
            return MakeDetails(new TroopReference(factionIndex, unitIndex, size, upgradeType), size, maxTroopSize);
        }

        public AdventureTroopDetails MakeDetails(TroopReference reference, int size, int maxTroopSize)
        {
            return new AdventureTroopDetails
            {
                Reference = reference,
                NameKey = GetUnitDefinition(reference)?.NameKey ?? reference.ToString(),
                Size = size,
                MaxTroopSize = maxTroopSize
            };
        }

        public ShallowTroopInventory GetShallowTroopInventory(int parentId, TroopParentType parentType, TroopReference[] addedTroops)
        {
            var stacks = GetChildren(parentId, parentType).Select(t => new TroopReference(t.Reference, t.Stats.Size)).ToList();
            foreach (var added in addedTroops ?? new TroopReference[0])
            {
                if (!stacks.Any(s => s.IsSameKind(added)))
                {
                    stacks.Add(added);
                }
            }
            return new ShallowTroopInventory { HasRoom = stacks.Count <= GetSlotCount(parentId, parentType) };
        }

        public Cost GetTotalPurchaseCost(TroopReference reference, IRecruitmentPoolComponent recruitmentPool, ITeamState purchaser, int amount)
        {
            var unitCost = GetUnitDefinition(reference)?.Cost;
            var total = unitCost == null ? new Cost() : new Cost(unitCost.CostEntries);
            total.Multiply(amount);
            return total;
        }

        public IUnitDefinition GetUnitDefinition(TroopReference reference)
        {
            return _facade.FactionLookup?.GetUnit(reference);
        }

        public void Add(ITroopState troop)
        {
            var state = troop as TroopState;
            if (state == null)
            {
                state = new TroopState(troop.Id, troop.Reference) { TeamId = troop.TeamId, ParentId = troop.ParentId, ParentType = troop.ParentType, FormationIndex = troop.FormationIndex };
                state.Stats.Size = troop.Stats.Size;
                state.Stats.MaxTroopSize.Value = troop.Stats.MaxTroopSize.GetValue();
            }
            State.Troops.RemoveAll(t => t.Id == state.Id);
            State.Troops.Add(state);
            if (state.Id >= State.NextId)
            {
                State.NextId = state.Id + 1;
            }
        }

        // Creates a stack under a parent in its first free formation slot (or the given one).
        public TroopState Create(TroopReference reference, int size, int parentId, TroopParentType parentType, int formationIndex = -1)
        {
            var troop = New(reference, size, parentId, parentType, _facade.GetOwningTeam(parentId, parentType),
                formationIndex >= 0 ? formationIndex : _facade.GetFirstEmptyFormationIndex(parentId, parentType));
            State.Troops.Add(troop);
            return troop;
        }

        // A stack of the team's under a parent at a formation slot, not yet in the state.
        public TroopState New(TroopReference reference, int size, int parentId, TroopParentType parentType, int teamId, int formationIndex)
        {
            var troop = new TroopState(State.TakeId(), new TroopReference(reference, size))
            {
                ParentId = parentId,
                ParentType = parentType,
                TeamId = teamId,
                FormationIndex = formationIndex
            };
            troop.Stats.Size = size;
            troop.Stats.MaxTroopSize.Value = GetMaxTroopSize(reference);
            return troop;
        }
    }
}
