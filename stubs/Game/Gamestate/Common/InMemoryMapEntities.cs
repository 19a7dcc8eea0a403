// Stand-in for the map entities part of the adventure facade: the entities on the map, who owns them and what they hold.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class InMemoryMapEntities : IMapEntitiesFacade
    {
        private readonly InMemoryAdventureFacade _facade;
        private readonly List<IMapEntity> _entities = new List<IMapEntity>();
        private readonly Dictionary<int, int> _owners = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _originalOwners = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _parents = new Dictionary<int, int>();

        public InMemoryMapEntities(InMemoryAdventureFacade facade)
        {
            _facade = facade;
        }

        public Dictionary<int, IMapEntityBlueprint> Blueprints { get; } = new Dictionary<int, IMapEntityBlueprint>();
        public Dictionary<int, MapEntityClaimState> SiegeStates { get; } = new Dictionary<int, MapEntityClaimState>();
        public Dictionary<int, int> RallyPointTowns { get; } = new Dictionary<int, int>();
        public Dictionary<int, List<TroopReference>> Garrisons { get; } = new Dictionary<int, List<TroopReference>>();
        public Dictionary<int, List<TroopReference>> Ballistas { get; } = new Dictionary<int, List<TroopReference>>();
        // Rounds a conversion or razing takes, and the rounds already spent on it, per entity.
        public Dictionary<int, int> RoundsToConvert { get; } = new Dictionary<int, int>();
        public Dictionary<int, int> RoundsToRaze { get; } = new Dictionary<int, int>();
        public Dictionary<int, int> RoundsSpent { get; } = new Dictionary<int, int>();
        public Dictionary<int, int> ConstructionCapacity { get; } = new Dictionary<int, int>();

        public IEnumerable<IMapEntity> All => _entities.ToArray();

        public IMapEntity Get(int mapEntityId)
        {
            return _entities.FirstOrDefault(e => e.Id == mapEntityId);
        }

        public bool Exists(int mapEntityId)
        {
            return Get(mapEntityId) != null;
        }

        public IMapEntity GetAt(int teamId, Vector2Int point)
        {
            return All.FirstOrDefault(e => e.IsEnabled && e.Position == point);
        }

        public IMapEntity[] GetAllOfType(MapEntityType type)
        {
            return GetAllOfType((ushort)type);
        }

        public IMapEntity[] GetAllOfType(ushort blueprintId)
        {
            return _entities.Where(e => e.BlueprintId == blueprintId).ToArray();
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntities(int teamId)
        {
            return All.Where(e => GetOwningTeamId(e.Id) == teamId).ToArray();
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesOfType(int teamId, ushort blueprintId)
        {
            return GetAllOwnedEntities(teamId).Where(e => e.BlueprintId == blueprintId).ToArray();
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesWithComponent<T>(int teamId) where T : class
        {
            return GetAllOwnedEntities(teamId).Where(e => e.HasComponent<T>()).ToArray();
        }

        public IEnumerable<IMapEntity> GetAllOwnedEntitiesWithinCategory(int teamId, MapEntityCategory category)
        {
            return GetAllOwnedEntities(teamId).Where(e => e.Category == category).ToArray();
        }

        public IEnumerable<IMapEntity> GetAllEntitiesWithComponent<T>() where T : class
        {
            return All.Where(e => e.HasComponent<T>()).ToArray();
        }

        public IEnumerable<IMapEntity> GetChildEntities(int mapEntityId)
        {
            return _entities.Where(e => GetParentId(e) == mapEntityId).ToArray();
        }

        // The parent set on the facade, else the one in the entity's child data, else -1.
        private int GetParentId(IMapEntity mapEntity)
        {
            if (_parents.TryGetValue(mapEntity.Id, out var parent))
            {
                return parent;
            }
            return mapEntity.GetComponentData<IsChildComponentOverridableData>()?.ParentEntityId ?? -1;
        }

        public IMapEntity GetParentEntity(IMapEntity mapEntity)
        {
            return mapEntity == null ? null : GetParentEntity(mapEntity.Id);
        }

        public IMapEntity GetParentEntity(int mapEntityId)
        {
            var entity = Get(mapEntityId);
            return entity == null ? null : Get(GetParentId(entity));
        }

        public void SetParent(int mapEntityId, int parentId)
        {
            _parents[mapEntityId] = parentId;
        }

        public T GetComponentOf<T>(IMapEntity mapEntity) where T : class
        {
            return mapEntity == null ? default : mapEntity.GetComponent<T>();
        }

        public IMapEntityBlueprint GetBlueprint(int blueprintId)
        {
            return Blueprints.TryGetValue(blueprintId, out var blueprint) ? blueprint : null;
        }

        public int GetOwningTeamId(int mapEntityId)
        {
            if (_owners.TryGetValue(mapEntityId, out var owner))
            {
                return owner;
            }
            var claimable = Get(mapEntityId)?.GetComponent<IClaimableComponent>();
            if (claimable != null && claimable.ClaimedTeamId >= 0)
            {
                return claimable.ClaimedTeamId;
            }
            var entity = Get(mapEntityId);
            int parentId = entity == null ? -1 : GetParentId(entity);
            return parentId >= 0 && parentId != mapEntityId ? GetOwningTeamId(parentId) : -1;
        }

        public int GetOriginalOwningTeamId(int mapEntityId)
        {
            if (_originalOwners.TryGetValue(mapEntityId, out var owner))
            {
                return owner;
            }
            var claimable = Get(mapEntityId)?.GetComponent<IClaimableComponent>();
            return claimable != null && claimable.OriginalOwnerTeamId >= 0 ? claimable.OriginalOwnerTeamId : GetOwningTeamId(mapEntityId);
        }

        public int GetOwningFactionId(int mapEntityId)
        {
            return _facade.TeamsState.Find(GetOwningTeamId(mapEntityId))?.FactionIndex ?? -1;
        }

        public bool IsOwnedByNeutralTeam(int mapEntityId)
        {
            var team = _facade.TeamsState.Find(GetOwningTeamId(mapEntityId));
            return team == null || team.IsNeutral;
        }

        // Gives the entity to a team (the first owner it ever had is kept as its original owner) and announces the claim.
        public void SetOwner(int mapEntityId, int teamId, int interactorId = -1, ClaimMapEntityAction action = ClaimMapEntityAction.Claim)
        {
            int previous = GetOwningTeamId(mapEntityId);
            if (!_originalOwners.ContainsKey(mapEntityId))
            {
                _originalOwners[mapEntityId] = teamId;
            }
            _owners[mapEntityId] = teamId;
            (Get(mapEntityId)?.GetComponent<IClaimableComponent>() as ClaimableComponent)?.SetClaimedTeam(teamId);
            _facade.CommandsState.RaiseMapEntityClaimed(new OnMapEntityClaimedPayload
            {
                MapEntityId = mapEntityId,
                InteractorId = interactorId,
                NewTeamId = teamId,
                PreviousOwnerTeamId = previous,
                Action = action
            });
        }

        public ICommanderState GetStoredCommander(int mapEntityId)
        {
            return _facade.State.Commanders.FirstOrDefault(c => c.StoredBuildingId == mapEntityId);
        }

        public ITroopState[] GetStoredTroops(int mapEntityId)
        {
            return _facade.TroopsState.GetForMapEntity(mapEntityId);
        }

        public ITroopState[] GetStoredTroops(IMapEntity mapEntity)
        {
            return GetStoredTroops(mapEntity.Id);
        }

        public IEnumerable<TroopReference> GetGarrison(int mapEntityId)
        {
            return Garrisons.TryGetValue(mapEntityId, out var garrison) ? garrison : new List<TroopReference>();
        }

        public IEnumerable<TroopReference> GetBallistas(int mapEntityId)
        {
            return Ballistas.TryGetValue(mapEntityId, out var ballistas) ? ballistas : new List<TroopReference>();
        }

        public int GetTotalRoundsToConvert(int mapEntityId)
        {
            return RoundsToConvert.TryGetValue(mapEntityId, out var rounds) ? rounds : 0;
        }

        public int GetTotalRoundsToRaze(int mapEntityId)
        {
            return RoundsToRaze.TryGetValue(mapEntityId, out var rounds) ? rounds : 0;
        }

        // -1 while the entity is not being converted.
        public int GetRoundsLeftUntilConvert(int mapEntityId)
        {
            return RoundsLeft(mapEntityId, MapEntityClaimState.Converting, GetTotalRoundsToConvert(mapEntityId));
        }

        public int GetRoundsLeftUntilRazed(int mapEntityId)
        {
            return RoundsLeft(mapEntityId, MapEntityClaimState.Razing, GetTotalRoundsToRaze(mapEntityId));
        }

        private int RoundsLeft(int mapEntityId, MapEntityClaimState state, int total)
        {
            if (!SiegeStates.TryGetValue(mapEntityId, out var current) || current != state)
            {
                return -1;
            }
            return System.Math.Max(0, total - (RoundsSpent.TryGetValue(mapEntityId, out var spent) ? spent : 0));
        }

        public void SetSiegeState(int mapEntityId, MapEntityClaimState state)
        {
            SiegeStates[mapEntityId] = state;
            RoundsSpent[mapEntityId] = 0;
            if (Get(mapEntityId)?.GetComponent<IClaimableComponent>() is ClaimableComponent claimable)
            {
                claimable.Status = state;
                claimable.RoundWhenStatusChanged = _facade.Teams.CurrentRound;
            }
        }

        public void SetPillaged(int mapEntityId, bool isPillaged)
        {
            if (Get(mapEntityId) is SongsOfConquest.Common.Entities.MapEntity entity)
            {
                entity.IsPillaged = isPillaged;
            }
        }

        // True when as many children of the entity are under construction as it may build at once.
        public bool IsConstructingAtMaxCapacity(int mapEntityId)
        {
            int capacity = ConstructionCapacity.TryGetValue(mapEntityId, out var value) ? value : 1;
            int constructing = GetChildEntities(mapEntityId).Count(e => e.TryGetComponent<IIsBuildSiteComponent>(out var site) && site.IsCurrentlyConstructing);
            return constructing >= capacity;
        }

        public IDetails GetTownDetails(IMapEntity mapEntity, int owningTeamId)
        {
            var details = new AdventureTownDetails
            {
                NameKey = mapEntity.NameKey,
                OwningTeamId = owningTeamId,
                ViewMode = owningTeamId == _facade.TeamsState.LocalTeamInControlId
                    ? AdventureTownDetails.TownViewMode.Owned
                    : _facade.TeamsState.IsInPartnership(owningTeamId, _facade.TeamsState.LocalTeamInControlId)
                        ? AdventureTownDetails.TownViewMode.Partner
                        : AdventureTownDetails.TownViewMode.Generic
            };
            return details;
        }

        public IDetails GetHostileTownDetails(IMapEntity mapEntity, ScoutingDetailLevel scoutingLevel, string scoutingReason = null, int idIfLocal = -1, bool canInteract = false)
        {
            var details = new AdventureHostileTownDetails { ScoutingLevel = scoutingLevel, ScoutingReason = scoutingReason };
            details.Description.NameKey = mapEntity.NameKey;
            details.Garrison.AddRange(GetGarrison(mapEntity.Id));
            return details;
        }

        public IMapEntity CreateState(MapEntityFormat format, int teamId)
        {
            var blueprint = GetBlueprint(format.BlueprintId);
            if (blueprint == null)
            {
                throw new System.InvalidOperationException($"Map entity blueprint {format.BlueprintId} is not registered.");
            }
            var entity = new SongsOfConquest.Common.Entities.MapEntity(_facade.State.TakeId(), blueprint, new Vector2Int(format.X, format.Y));
            // A claimable blueprint gives each of its entities a claim of its own.
            if (blueprint.TryGetComponentBlueprint(out ClaimableComponent claimable))
            {
                entity.AddComponent(claimable = claimable.Copy());
                // The map's placing names the team that holds it from the start.
                if (format.StartingTeam != null)
                {
                    claimable.StartingTeamInfo = format.StartingTeam;
                    claimable.IsClaimedFromStart = true;
                }
            }
            // A blueprint that recruits gives its entity a pool of those troops, stocked for this week.
            if (blueprint.TryGetComponentBlueprint(out RecruitmentPoolComponent pool))
            {
                AddRecruitment(entity, pool is TownRecruitmentPoolComponent ? new TownRecruitmentPoolComponent() : new RecruitmentPoolComponent(), pool.AllEntries);
            }
            // A blueprint that stores a defence gives its entity a storage of its own.
            if (blueprint.TryGetComponentBlueprint(out CommanderStorageComponent _))
            {
                entity.AddComponent(new CommanderStorageComponent());
            }
            if (blueprint.TryGetComponentBlueprint(out TroopStorageComponent _))
            {
                entity.AddComponent(new TroopStorageComponent());
            }
            if (blueprint.TryGetComponentBlueprint(out GarrisonComponent garrison))
            {
                entity.AddComponent(garrison);
            }
            if (blueprint.TryGetComponentBlueprint(out ArtifactMarketComponent market))
            {
                entity.AddComponent(new ArtifactMarketComponent { Stock = market.Stock });
            }
            // A blueprint with levels gives its entity a level from the first, one that can be broken a broken state.
            if (blueprint.TryGetComponentBlueprint(out LevelComponent levels))
            {
                entity.AddComponent(new EntityLevel { MaxLevel = levels.LevelUpgrades.Count + 1 });
            }
            if (blueprint.TryGetComponentBlueprint(out IncomeGeneratorComponent income))
            {
                entity.AddComponent(new EntityIncomeGenerator { Entity = entity, IncomePerLevel = income.IncomePerLevel });
            }
            if (blueprint.TryGetComponentBlueprint(out IsBrokenComponent _))
            {
                entity.AddComponent(new EntityIsBroken());
            }
            if (teamId >= 0)
            {
                _owners[entity.Id] = teamId;
                _originalOwners[entity.Id] = teamId;
                claimable?.SetOriginalOwnerTeamId(teamId);
                claimable?.SetClaimedTeam(teamId);
            }
            return entity;
        }

        // Gives the entity the pool, which recruits (a town's also earns) four of each troop this week.
        public static void AddRecruitment(IMapEntity entity, RecruitmentPoolComponent pool, params TroopReference[] troops)
        {
            pool.MapEntity = entity;
            pool.AllEntries = troops;
            if (pool is TownRecruitmentPoolComponent town)
            {
                town.AllIncomes = troops;
            }
            foreach (var troop in troops)
            {
                pool.Available[(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType)] = 4;
            }
            ((SongsOfConquest.Common.Entities.MapEntity)entity).AddComponent(pool);
        }

        // The states a map entity format places on the map: the entity itself, and a town's parts.
        public IEnumerable<IMapEntity> CreateAllStates(MapEntityFormat format)
        {
            IMapEntity entity = CreateState(format, -1);
            return entity.Category == MapEntityCategory.Town ? CreateTownParts(entity).Prepend(entity) : new[] { entity };
        }

        // A town takes three rounds to raze and five to convert, and has as its children (returned) a defence tower, a garrison on its tile,
        // and west of it a column of barracks, one for each troop it recruits.
        public IEnumerable<IMapEntity> CreateTownParts(IMapEntity town)
        {
            RoundsToRaze[town.Id] = 3;
            RoundsToConvert[town.Id] = 5;
            IMapEntity tower = CreateState(new MapEntityFormat((byte)town.Position.x, (byte)town.Position.y, EnginePlayer.AdventureContent.TowerId), -1);
            SetParent(tower.Id, town.Id);
            TroopReference[] troops = town.GetComponent<ITownRecruitmentPoolComponent>().AllIncomes;
            return troops.Select((troop, i) => CreateBarracks(town, town.Position.x - 1, town.Position.y - 1 + i, troop)).Prepend(tower).ToArray();
        }

        // A barracks of the parent at the point, its child whose recruitment pool produces the troop (returned).
        public IMapEntity CreateBarracks(IMapEntity parent, int x, int y, TroopReference troop)
        {
            IMapEntity barracks = CreateState(new MapEntityFormat((byte)x, (byte)y, EnginePlayer.AdventureContent.BarracksId), -1);
            AddRecruitment(barracks, new RecruitmentPoolComponent(), troop);
            SetParent(barracks.Id, parent.Id);
            return barracks;
        }

        public void AddState(IMapEntity mapEntity)
        {
            // A market newly placed puts its stock up for sale.
            if (_entities.RemoveAll(e => e.Id == mapEntity.Id) == 0 && mapEntity.TryGetComponent(out ArtifactMarketComponent market))
            {
                foreach (var type in market.Stock)
                {
                    var artifact = new ArtifactState(_facade.State.TakeId(), type, -1);
                    _facade.Artifacts.Add(artifact);
                    market.ArtifactsForSale.Add(artifact.Id);
                }
            }
            _entities.Add(mapEntity);
            _facade.CommandsState.RaiseMapEntityCreated(mapEntity.Id);
        }

        // The entity leaves the map.
        public void RemoveState(int mapEntityId)
        {
            if (_entities.RemoveAll(e => e.Id == mapEntityId) > 0)
            {
                _owners.Remove(mapEntityId);
                _facade.CommandsState.RaiseMapEntityDestroyed(mapEntityId);
            }
        }

        public void DisableState(int mapEntityId)
        {
            if (Get(mapEntityId) is SongsOfConquest.Common.Entities.MapEntity entity && entity.IsEnabled)
            {
                entity.IsEnabled = false;
                _facade.CommandsState.RaiseMapEntityDisabled(mapEntityId);
            }
        }
    }
}
