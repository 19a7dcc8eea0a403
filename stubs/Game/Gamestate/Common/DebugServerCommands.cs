// Stand-in for the server commands that the adventure and battle cheats send: resources, AI mode, commander position, the town portal, movement, experience, troops, deaths, random events, destroyed map entities, claims, the win condition and a team removed, troop damage, essence and battle map entities change the in-memory state and raise their events; the rest are recorded in the server's list of accepted requests.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Utilities.Criteria;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Economy
{
    public enum ResourceOrigin
    {
        GameAction
    }
}

namespace SongsOfConquest.Common.Ai.Adventure
{
    public interface IAdventureAi
    {
        void MakeDecision();
    }
}

namespace SongsOfConquest.Common.Battle
{
    // Formation slots of an army: a slot is taken when a troop stands in it.
    public static class BattleMapUtility
    {
        public const int FormationSlots = 7;

        public static bool[] GetFormationStatus(IEnumerable<ITroopState> troops)
        {
            var status = new bool[FormationSlots];
            foreach (var troop in troops)
            {
                if (troop.FormationIndex >= 0 && troop.FormationIndex < FormationSlots)
                {
                    status[troop.FormationIndex] = true;
                }
            }
            return status;
        }

        public static IEnumerable<int> GetAvailableFormations(bool[] status)
        {
            return Enumerable.Range(0, status.Length).Where(i => !status[i]);
        }
    }
}

namespace SongsOfConquest.Common.Gamestate
{
    public enum DestroyReason
    {
        SystemAction
    }

    public enum AddCommanderXPType
    {
        AddNewance
    }

    public enum TeleportSource
    {
        GameAction
    }

    // A request that the server accepts and records in its list of accepted requests.
    public abstract class RecordedRequest : IDebuggableCommandRequest
    {
        public string GetDebugInfo() => GetType().DeclaringType?.Name ?? GetType().Name;
    }

    // A response builder that carries out its request on the adventure state.
    public abstract class AdventureResponseBuilder<TRequest> : AbstractCommandResponseBuilder<TRequest>
    {
        [Inject] protected InMemoryAdventureFacade _facade;
    }

    public class AddResourceCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int TeamId;
            public ResourceType Type;
            public int Amount;
            public ResourceOrigin Origin;

            public Request(int teamId, ResourceType type, int amount, ResourceOrigin origin)
            {
                TeamId = teamId;
                Type = type;
                Amount = amount;
                Origin = origin;
            }

            public string GetDebugInfo() => $"Add {Amount} {Type} to team {TeamId}";
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private readonly IServerAdventureFacade _facade;

            public RequestValidator(IServerAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return _facade.Teams.Get(request.TeamId) != null && request.Amount >= 0 ? Succeed() : Fail(ValidationResult.NOT_ALLOWED);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryAdventureFacade _facade;

            public ResponseBuilder(InMemoryAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override void Build(Request request, int clientID)
            {
                _facade.Teams.Get(request.TeamId).Resources.GetResource(request.Type).Amount += request.Amount;
                _facade.CommandsState.RaiseResourceUpdated(request.TeamId);
            }
        }
    }

    public class WithdrawResourceCommand : ICommandContainer
    {
        public enum ExpenseType
        {
            Debug
        }

        public class Request : IDebuggableCommandRequest
        {
            public int TeamId;
            public ResourceType Type;
            public int Amount;
            public ExpenseType Expense;

            public Request(int teamId, ResourceType type, int amount, ExpenseType expense)
            {
                TeamId = teamId;
                Type = type;
                Amount = amount;
                Expense = expense;
            }

            public string GetDebugInfo() => $"Withdraw {Amount} {Type} from team {TeamId}";
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private readonly IServerAdventureFacade _facade;

            public RequestValidator(IServerAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var team = _facade.Teams.Get(request.TeamId);
                if (team == null || request.Amount < 0)
                {
                    return Fail(ValidationResult.NOT_ALLOWED);
                }
                return team.Resources.CanAffordResource(request.Type, request.Amount) ? Succeed() : Fail(ValidationResult.NOT_ENOUGH_RESOURCES);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryAdventureFacade _facade;

            public ResponseBuilder(InMemoryAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override void Build(Request request, int clientID)
            {
                _facade.Teams.Get(request.TeamId).Resources.GetResource(request.Type).Amount -= request.Amount;
                _facade.CommandsState.RaiseResourceUpdated(request.TeamId);
            }
        }
    }

    public class SetAiModeCommand : ICommandContainer
    {
        public enum Realm
        {
            Adventure,
            Tactician
        }

        public class Request : IDebuggableCommandRequest
        {
            public int TeamId;
            public AiMode Mode;
            public AiDifficulty Difficulty;
            public Realm TargetRealm;

            public Request(int teamId, AiMode mode, AiDifficulty difficulty = default, Realm realm = Realm.Adventure)
            {
                TeamId = teamId;
                Mode = mode;
                Difficulty = difficulty;
                TargetRealm = realm;
            }

            public string GetDebugInfo() => $"Team {TeamId} AI {Mode}";
        }

        // The adventure realm sets the adventure team's mode, the tactician realm the battle team's.
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly DiContainer _container;

            public ResponseBuilder(DiContainer container)
            {
                _container = container;
            }

            protected override void Build(Request request, int clientID)
            {
                var team = request.TargetRealm == Realm.Tactician
                    ? _container.TryResolve<SongsOfConquest.Server.Battle.IServerBattleFacade>()?.Teams.Get(request.TeamId)
                    : _container.TryResolve<IServerAdventureFacade>()?.Teams.Get(request.TeamId);
                if (team != null)
                {
                    team.AiMode = request.Mode;
                }
            }
        }
    }

    public class CreateArtifactCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public ArtifactTypes Type;
            public int CommanderId;

            public Request(ArtifactTypes type, int commanderId)
            {
                Type = type;
                CommanderId = commanderId;
            }
        }

        // The new artifact goes into the commander's backpack.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.Artifacts.Add(new ArtifactState(_facade.State.TakeId(), request.Type, request.CommanderId));
            }
        }
    }

    public class AddAdventureBacteriaCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int OwnerId;
            public Type OwnerType;
            public BacteriaTypes Bacteria;
            public BacteriaDuration Duration;
            public int Power;
            public object Payload;

            public Request(int ownerId, Type ownerType, BacteriaTypes bacteria, BacteriaDuration duration, int power, object payload)
            {
                OwnerId = ownerId;
                OwnerType = ownerType;
                Bacteria = bacteria;
                Duration = duration;
                Power = power;
                Payload = payload;
            }
        }

        // A movement bacteria gives the commander a day's movement more to spend; the other kinds are recorded.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.CommandersState.Find(request.OwnerId);
                if (request.Bacteria == BacteriaTypes.MoveCommanderBacteria && commander != null)
                {
                    commander.MovesLeft += commander.StatsState.Movement.GetValue();
                }
            }
        }
    }

    public class AddCommanderXPCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;
            public int Experience;
            public AddCommanderXPType Type;
            public XpSource Source;

            public Request(int commanderId, int experience, AddCommanderXPType type, XpSource source)
            {
                CommanderId = commanderId;
                Experience = experience;
                Type = type;
                Source = source;
            }
        }

        // The commander gains the experience (and the levels it reaches).
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.CommandersState.Find(request.CommanderId);
                if (commander != null)
                {
                    _facade.CommandsState.GainExperience(commander, request.Experience, request.Source);
                }
            }
        }
    }

    public class AddSkillCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;
            public SkillReference Skill;
            public bool Free;

            public Request(int commanderId, SkillReference skill, bool free)
            {
                CommanderId = commanderId;
                Skill = skill;
                Free = free;
            }
        }

        // The commander takes the skill.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.CommandersState.Find(request.CommanderId);
                if (commander != null)
                {
                    _facade.CommandsState.AddSkill(commander, request.Skill);
                }
            }
        }
    }

    public class AddRecruitmentPoolCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public List<TroopReference> Troops;
            public int MapEntityId;

            public Request(List<TroopReference> troops, int mapEntityId)
            {
                Troops = troops;
                MapEntityId = mapEntityId;
            }
        }
    }

    public class AddTroopCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int ParentId;
            public TroopParentType ParentType;
            public int FactionIndex;
            public int UnitIndex;
            public int Count;
            public TroopUpgradeType Upgrade;
            public int Slot;

            public Request(int parentId, TroopParentType parentType, int factionIndex, int unitIndex, int count, TroopUpgradeType upgrade, int slot)
            {
                ParentId = parentId;
                ParentType = parentType;
                FactionIndex = factionIndex;
                UnitIndex = unitIndex;
                Count = count;
                Upgrade = upgrade;
                Slot = slot;
            }

            public Request(ICommanderState commander, int factionIndex, int unitIndex, int count, TroopUpgradeType upgrade, int slot)
                : this(commander.Id, TroopParentType.Commander, factionIndex, unitIndex, count, upgrade, slot)
            {
            }
        }

        // The troops join the commander or building.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var reference = new TroopReference(request.FactionIndex, request.UnitIndex, request.Upgrade);
                if (request.Count > 0)
                {
                    _facade.CommandsState.AddTroop(request.ParentId, request.ParentType, reference, request.Count, request.Slot);
                }
            }
        }
    }

    public class RemoveTroopCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int TroopId;

            public Request(int troopId)
            {
                TroopId = troopId;
            }
        }

        // The stack leaves its commander or building.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.CommandsState.RemoveTroop(request.TroopId);
            }
        }
    }

    public class RemoveCommanderCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;
            public bool RemoveTroops;
            public bool RemoveArtifacts;

            public Request(int commanderId, bool removeTroops, bool removeArtifacts)
            {
                CommanderId = commanderId;
                RemoveTroops = removeTroops;
                RemoveArtifacts = removeArtifacts;
            }
        }

        // The commander leaves the game, with its troops and artifacts if asked.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                if (request.RemoveTroops)
                {
                    _facade.State.Troops.RemoveAll(t => t.ParentType == TroopParentType.Commander && t.ParentId == request.CommanderId);
                }
                if (request.RemoveArtifacts)
                {
                    foreach (var artifact in _facade.Artifacts.GetForOwner(request.CommanderId))
                    {
                        _facade.Artifacts.Remove(artifact.Id);
                    }
                }
                _facade.CommandsState.RemoveCommander(request.CommanderId);
            }
        }
    }

    public class KillCommanderCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;

            public Request(int commanderId)
            {
                CommanderId = commanderId;
            }
        }

        // The commander falls.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.CommandsState.KillCommander(request.CommanderId);
            }
        }
    }

    public class DestroyMapEntityCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int MapEntityId;
            public DestroyReason Reason;

            public Request(int mapEntityId, DestroyReason reason)
            {
                MapEntityId = mapEntityId;
                Reason = reason;
            }
        }

        // The entity is taken off the map.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.MapEntitiesState.RemoveState(request.MapEntityId);
            }
        }
    }

    public class WinConditionCompletedCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int PartnershipId;
            public AdventureWinCondition Condition;

            public Request(int partnershipId, AdventureWinCondition condition)
            {
                PartnershipId = partnershipId;
                Condition = condition;
            }
        }

        // The partnership has won the game.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.CommandsState.CompleteWinCondition(new AdventureGameResult { WinningPartnershipId = request.PartnershipId });
            }
        }
    }

    public class UpdateRoundDataCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int TeamId;
            public UpdateRoundDataAction Action;

            public Request(int teamId, UpdateRoundDataAction action)
            {
                TeamId = teamId;
                Action = action;
            }
        }

        // A team removed from the round data has lost; the other actions are the turn's own (recorded).
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                if (request.Action == UpdateRoundDataAction.RemoveTeam)
                {
                    _facade.CommandsState.RemoveTeam(request.TeamId);
                }
            }
        }
    }

    public class ClaimMapEntityCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;
            public int MapEntityId;
            public ClaimMapEntityAction Action;

            public Request(int commanderId, int mapEntityId, ClaimMapEntityAction action)
            {
                CommanderId = commanderId;
                MapEntityId = mapEntityId;
                Action = action;
            }
        }

        // A claim gives the entity to the commander's team; the other actions lay siege to it.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.CommandersState.Find(request.CommanderId);
                // An entity without a claim (a gate, a market) cannot be claimed.
                if (commander == null || _facade.MapEntities.Get(request.MapEntityId)?.GetComponent<IClaimableComponent>() == null)
                {
                    return;
                }
                switch (request.Action)
                {
                    case ClaimMapEntityAction.Claim:
                        _facade.MapEntitiesState.SetOwner(request.MapEntityId, commander.TeamId, commander.Id);
                        break;
                    case ClaimMapEntityAction.Occupy:
                        _facade.CommandsState.SiegeOccupy(commander.Id, request.MapEntityId);
                        break;
                    case ClaimMapEntityAction.Raze:
                        _facade.CommandsState.SiegeRaze(commander.Id, request.MapEntityId);
                        break;
                }
            }
        }
    }

    public class TeleportCommanderCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;
            public TeleportSource Source;
            public Vector2Int Location;
        }

        // The commander stands on the tile at once.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.CommandsState.Teleport(request.CommanderId, request.Location);
            }
        }
    }

    public class CommanderTownPortalCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public int CommanderId;

            public Request(int commanderId)
            {
                CommanderId = commanderId;
            }
        }

        // The commander goes through a town portal to its team's town, as the town portal spell takes it.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.CommandersState.Find(request.CommanderId);
                if (commander != null)
                {
                    _facade.CommandsState.TownPortal(commander);
                }
            }
        }
    }

    public class RandomEventCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public RandomEventReference Event;
            public int TeamId;
            public int Seed;

            public Request(RandomEventReference randomEvent, int teamId, int seed)
            {
                Event = randomEvent;
                TeamId = teamId;
                Seed = seed;
            }
        }

        // The event befalls the team: it gains the resources of the reward option that the seed picks and loses those of the penalty; an event the game does not hold fails.
        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryAdventureFacade _facade;
            private readonly IRandomEventsManager _randomEvents;

            public ResponseBuilder(InMemoryAdventureFacade facade, IRandomEventsManager randomEvents)
            {
                _facade = facade;
                _randomEvents = randomEvents;
            }

            protected override void Build(Request request, int clientID)
            {
                var definition = _randomEvents.GetEvent(request.Event, _facade.LevelState.Map);
                if (definition == null)
                {
                    throw new ArgumentException($"No random event named {request.Event?.UniqueName}");
                }
                var resources = _facade.Teams.Get(request.TeamId).Resources;
                foreach (var reward in SongsOfConquest.Common.Rewards.RuntimeRewardUtilities.GetRewardData(definition.Reward, request.Seed).Where(x => x.Resource != null))
                {
                    resources.GetResource(reward.Resource.Type).Amount += reward.Resource.Amount;
                }
                foreach (var penalty in definition.Penalty.Resources)
                {
                    resources.GetResource(penalty.Type).Amount = Math.Max(0, resources.GetResource(penalty.Type).Amount - penalty.Amount);
                }
                _facade.CommandsState.RaiseResourceUpdated(request.TeamId);
                _facade.CommandsState.RaiseRandomEvent(new RandomEventResult { EventReference = request.Event, TeamId = request.TeamId, RecipientId = request.TeamId, RecipientType = BacteriaOwnerType.Team, EventSeed = request.Seed });
            }
        }
    }

    public class GameCriteriaVariableCommand : ICommandContainer
    {
        public class Request : RecordedRequest
        {
            public string Name;
            public GameCriteriaVariableType Type;
            public string Key;
            public GameCriteriaVariableOperator Operator;
            public int Value;

            public Request(string name, GameCriteriaVariableType type, string key, GameCriteriaVariableOperator op, int value)
            {
                Name = name;
                Type = type;
                Key = key;
                Operator = op;
                Value = value;
            }
        }
    }

    // Commands gathered while a trigger runs, sent together afterwards.
    public class TriggeredCommandsContainer
    {
        public List<ICommandRequest> Requests { get; } = new List<ICommandRequest>();

        public void Execute(IServerCommandProcessor processor)
        {
            foreach (var request in Requests)
            {
                processor.ProcessServerRequest(request);
            }
        }
    }

    // Teleports a commander to the map entity of that name.
    public static class TeleportTriggerData
    {
        public static bool TryTeleport(ICommonAdventureFacade facade, TriggeredCommandsContainer commands, ICommanderState commander, TeleportSource source, string name, bool checkWalkable, out string result, out Vector2Int tile)
        {
            var target = facade.MapEntities.All.FirstOrDefault(e => e.NameKey == name || e.NameKey.Split('/').Last() == name);
            if (target == null)
            {
                result = $"No map entity named {name}";
                tile = default;
                return false;
            }
            tile = target.Position;
            commands.Requests.Add(new TeleportCommanderCommand.Request { CommanderId = commander.Id, Source = source, Location = tile });
            result = $"Teleporting to {name}";
            return true;
        }
    }
}

namespace SongsOfConquest.Common.Entities.Battle
{
    public enum MapEntityDataId : ushort
    {
        ClayBarrier = 1,
        AcidCloud,
        ExplosiveBarrel,
        Palisade
    }
}

namespace SongsOfConquest.Common.Battle
{
    using SongsOfConquest.Client.Battle;
    using SongsOfConquest.Common.Entities.Battle;

    // Damage dealt to a troop outside an attack: units fall as in an attack, the battle ends when a side has none left.
    public class DamageBattleTroopCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int TroopId;
            public int Damage;
            public DamageType Type;
            public BattleCommandOrigin Origin;
            public bool IsCritical;

            public Request(int troopId, int damage, DamageType type, BattleCommandOrigin origin, bool isCritical)
            {
                TroopId = troopId;
                Damage = damage;
                Type = type;
                Origin = origin;
                IsCritical = isCritical;
            }

            public string GetDebugInfo() => $"Damage troop {TroopId} by {Damage}";
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private readonly InMemoryBattle _battle;

            public RequestValidator(InMemoryBattle battle)
            {
                _battle = battle;
            }

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                return _battle.Get(request.TroopId)?.GetIsAlive() == true && request.Damage > 0 ? Succeed() : Fail(ValidationResult.NOT_ALLOWED);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryBattle _battle;

            public ResponseBuilder(InMemoryBattle battle)
            {
                _battle = battle;
            }

            protected override void Build(Request request, int clientID)
            {
                _battle.Damage(-1, request.TroopId, request.Damage, AttackTrigger.Normal, request.Type);
            }
        }
    }

    public class DamageBattleMapEntityCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int MapEntityId;
            public int Damage;
            public BattleCommandOrigin Origin;
            public DamageType Type;
            public bool IsCritical;

            public Request(int mapEntityId, int damage, BattleCommandOrigin origin, DamageType type, bool isCritical)
            {
                MapEntityId = mapEntityId;
                Damage = damage;
                Origin = origin;
                Type = type;
                IsCritical = isCritical;
            }

            public string GetDebugInfo() => $"Damage map entity {MapEntityId} by {Damage}";
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryClientBattle _battle;

            public ResponseBuilder(InMemoryClientBattle battle)
            {
                _battle = battle;
            }

            protected override void Build(Request request, int clientID)
            {
                _battle.DamageMapEntity(-1, request.MapEntityId, request.Damage);
            }
        }
    }

    // Places a battle map entity of that data id on the tile.
    public class CreateBattleMapEntityCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public ushort DataId;
            public Vector2Int Point;
            public int TeamId;
            public BattleCommandOrigin Origin;

            public Request(ushort dataId, Vector2Int point, int teamId, BattleCommandOrigin origin)
            {
                DataId = dataId;
                Point = point;
                TeamId = teamId;
                Origin = origin;
            }

            public string GetDebugInfo() => $"Create {(MapEntityDataId)DataId} at {Point}";
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryClientBattle _battle;

            public ResponseBuilder(InMemoryClientBattle battle)
            {
                _battle = battle;
            }

            protected override void Build(Request request, int clientID)
            {
                var blueprint = new MapEntityBlueprint(request.DataId, $"MapEntities/{(MapEntityDataId)request.DataId}/Name", MapEntityCategory.Building);
                _battle.AddMapEntity(new MapEntity(_battle.NextMapEntityId, blueprint, request.Point));
            }
        }
    }

    public class AddEssenceToWalletCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int CommanderId;
            public EssenceType Type;
            public int Amount;

            public Request(int commanderId, EssenceType type, int amount)
            {
                CommanderId = commanderId;
                Type = type;
                Amount = amount;
            }

            public string GetDebugInfo() => $"Add {Amount} {Type} to commander {CommanderId}";
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryClientBattle _battle;

            public ResponseBuilder(InMemoryClientBattle battle)
            {
                _battle = battle;
            }

            protected override void Build(Request request, int clientID)
            {
                _battle.AddEssence(request.CommanderId, request.Type, request.Amount);
            }
        }
    }
}
