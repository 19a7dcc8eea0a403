// Stand-in for the game's adventure-map entity components: component interfaces, component blueprints and their overridable data.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.GameActions;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public enum MapEntityCategory
    {
        Building,
        AreaExpert,
        Town,
        Castle,
        City,
        CampaignCity,
        Settlement,
        Unique,
        BuildSite,
        BuildingSite,
        ConstructionSiteKind,
        Control,
        Residential,
        Watchtower,
        Camps,
        Commander,
        Garrisonable,
    }

    public enum BattleSide
    {
        Attacker,
        Defender,
        CommanderOne,
        CommanderTwo,
    }

    public enum StoryActorType
    {
        Wielder,
        Troop,
        Prisoner,
    }

    // Used as an index into the prisoner prefabs.
    public enum StoryActorPrisonerType
    {
    }

    public enum StartingTeamType
    {
    }

    public static class MapEntityCategoryExtensions
    {
        public static bool IsTownOrSettlement(this MapEntityCategory category)
        {
            return category == MapEntityCategory.Town || category == MapEntityCategory.Castle || category == MapEntityCategory.City
                || category == MapEntityCategory.CampaignCity || category == MapEntityCategory.Settlement;
        }
    }

    public static class StartingTeamTypeExtensions
    {
        public static int GetTeamId(this StartingTeamType team)
        {
            return (int)team;
        }
    }

    [Serializable]
    public class StartingTeamInfo
    {
        public StartingTeamType Team;
    }

    public enum ArtworkDirection
    {
        Left,
    }

    public enum CameraFocusPointType
    {
    }

    public enum TroopSpawnPointType
    {
        Normal,
        Tower,
    }

    public enum XpSource
    {
        Unknown,
        Tutoring,
        Battle,
    }

    public enum MagicGateStatus
    {
        Locked,
        Discovered,
    }

    public enum MarketplaceType
    {
        Market,
    }

    // One side of a deployment: the team and the troops it brings.
    public class DeploymentTeam
    {
        public int Id;
        public int FactionIndex;
        public int ColorIndex;
        public Color Color;
        public ScoutingDetailLevel ScoutingDetail;
        public ICommonTroopState[] Troops = new ICommonTroopState[0];
    }

    // An entity's place in a saved map: its position and blueprint, and the team that holds it from the start (none when null).
    [Serializable]
    public struct MapEntityFormat
    {
        public byte X;
        public byte Y;
        public int BlueprintId;
        public StartingTeamInfo StartingTeam;

        public MapEntityFormat(byte x, byte y, int blueprintId)
        {
            X = x;
            Y = y;
            BlueprintId = blueprintId;
            StartingTeam = null;
        }

        public void PopulateOverridableData(IObjectSerializer serializer, object data)
        {
            serializer.Populate(this, data);
        }
    }

    public interface IRecruitmentPoolComponent
    {
        IMapEntity MapEntity { get; }
        bool IsNeutral { get; }
        float UnitCostMultiplier { get; }
        TroopReference[] AllEntries { get; }
        TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex);
        bool GetIsProducing(TroopReference troop);
        int GetAvailableTroops(TroopReference troop);
        int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);
    }

    public interface ITownRecruitmentPoolComponent : IRecruitmentPoolComponent
    {
        TroopReference[] AllIncomes { get; }
    }

    // A town's recruitment pool: the troops it recruits, the ones it gains each week and how many of each are available, as set by the map.
    public class TownRecruitmentPoolComponent : RecruitmentPoolComponent, ITownRecruitmentPoolComponent
    {
        public TroopReference[] AllIncomes { get; set; } = new TroopReference[0];

        public override bool GetIsProducing(TroopReference troop)
        {
            return Array.Exists(AllIncomes, x => x.FactionIndex == troop.FactionIndex && x.UnitIndex == troop.UnitIndex);
        }
    }

    // A dwelling's recruitment pool: the troops it recruits and how many of each are available, as set by the map.
    public class RecruitmentPoolComponent : IRecruitmentPoolComponent
    {
        public IMapEntity MapEntity { get; set; }
        public bool IsNeutral { get; set; }
        public float UnitCostMultiplier { get; set; } = 1f;
        public TroopReference[] AllEntries { get; set; } = new TroopReference[0];
        public Dictionary<(int, int, TroopUpgradeType), int> Available { get; } = new Dictionary<(int, int, TroopUpgradeType), int>();

        public TroopUpgradeType GetTroopUpgradeType(int factionIndex, int unitIndex)
        {
            foreach (TroopReference troop in AllEntries)
            {
                if (troop.FactionIndex == factionIndex && troop.UnitIndex == unitIndex)
                {
                    return troop.UpgradeType;
                }
            }
            return TroopUpgradeType.None;
        }

        public virtual bool GetIsProducing(TroopReference troop)
        {
            return Array.Exists(AllEntries, x => x.FactionIndex == troop.FactionIndex && x.UnitIndex == troop.UnitIndex);
        }

        public int GetAvailableTroops(TroopReference troop)
        {
            return GetAvailableTroops(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType);
        }

        public int GetAvailableTroops(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            return Available.TryGetValue((factionIndex, unitIndex, upgradeType), out int amount) ? amount : 0;
        }
    }

    public interface IRallyPointRecruitmentPoolComponent : IRecruitmentPoolComponent
    {
        event Action<ITownRecruitmentPoolComponent> OnSelectedTownUpdated;
        void SetTownSelection(ITownRecruitmentPoolComponent town);
    }

    public interface IClaimableComponent
    {
        MapEntityClaimState Status { get; }
        int ClaimedTeamId { get; }
        int TeamId { get; }
        int OriginalOwnerTeamId { get; }
        int RoundWhenStatusChanged { get; }
        string SoundKey { get; }
        StartingTeamInfo StartingTeamInfo { get; }
        bool IsClaimedFromStart { get; }
        event Action<int> OnClaimedTeamSet;
        void SetClaimedTeam(int teamId);
        void SetOriginalOwnerTeamId(int teamId);
        void SetIntendedOwnerTeamId(int teamId);
        Income GetIncomeReward(int factionIndex, int level);
        BacteriaDefinitionReference GetBacteriaReward(int factionIndex, int level);
    }

    // An entity's claim: the team holding it, its siege state, and the income and effect that occupying it gives.
    // Held by a blueprint, it is the template that each entity made from the blueprint copies.
    public class ClaimableComponent : IClaimableComponent
    {
        public MapEntityClaimState Status { get; set; }
        public int ClaimedTeamId { get; private set; } = -1;
        public int TeamId { get; private set; } = -1;
        public int OriginalOwnerTeamId { get; private set; } = -1;
        public int RoundWhenStatusChanged { get; set; }
        public string SoundKey { get; set; }
        public StartingTeamInfo StartingTeamInfo { get; set; }
        public bool IsClaimedFromStart { get; set; }
        public Income IncomeReward { get; set; } = new Income();
        public BacteriaDefinitionReference BacteriaReward { get; set; } = new BacteriaDefinitionReference();
        public event Action<int> OnClaimedTeamSet;

        // A team's claim puts the entity in the claimed state.
        public void SetClaimedTeam(int teamId)
        {
            ClaimedTeamId = teamId;
            Status = MapEntityClaimState.Claimed;
            OnClaimedTeamSet?.Invoke(teamId);
        }

        public void SetOriginalOwnerTeamId(int teamId)
        {
            OriginalOwnerTeamId = teamId;
        }

        public void SetIntendedOwnerTeamId(int teamId)
        {
            TeamId = teamId;
        }

        public Income GetIncomeReward(int factionIndex, int level)
        {
            return IncomeReward;
        }

        public BacteriaDefinitionReference GetBacteriaReward(int factionIndex, int level)
        {
            return BacteriaReward;
        }

        public ClaimableComponent Copy()
        {
            return (ClaimableComponent)MemberwiseClone();
        }
    }

    public interface ITroopStorageComponent
    {
        bool HasStoredTroops { get; }
        int MaxSlots { get; }
        int UnlockedSlots { get; }
        event Action<int> OnTroopAdded;
        event Action<int> OnTroopRemoved;
    }

    public interface ICommanderStorageComponent
    {
        bool HasStoredCommander { get; }
        event Action<int> OnCommanderChange;
    }

    // A town's defending troops, as the game tells it which troops it holds.
    public class TroopStorageComponent : ITroopStorageComponent
    {
        private readonly HashSet<int> _troopIds = new HashSet<int>();

        public bool HasStoredTroops => _troopIds.Count > 0;
        public int MaxSlots { get; set; } = 7;
        public int UnlockedSlots { get; set; } = 7;
        public event Action<int> OnTroopAdded;
        public event Action<int> OnTroopRemoved;

        public void SetTroops(IEnumerable<int> troopIds)
        {
            var now = new HashSet<int>(troopIds);
            foreach (int id in _troopIds.Except(now).ToList())
            {
                _troopIds.Remove(id);
                OnTroopRemoved?.Invoke(id);
            }
            foreach (int id in now.Where(_troopIds.Add).ToList())
            {
                OnTroopAdded?.Invoke(id);
            }
        }
    }

    // A town's room for a defending commander, as the game tells it which commander is stored (-1 for none).
    public class CommanderStorageComponent : ICommanderStorageComponent
    {
        public int StoredCommanderId { get; private set; } = -1;
        public bool HasStoredCommander => StoredCommanderId >= 0;
        public event Action<int> OnCommanderChange;

        public void SetStoredCommander(int commanderId)
        {
            StoredCommanderId = commanderId;
            OnCommanderChange?.Invoke(commanderId);
        }
    }

    public interface IStoryActorComponent
    {
        StoryActorType Type { get; }
        CommanderReference Wielder { get; }
        TroopReference Troop { get; }
        StoryActorPrisonerType PrisonerType { get; }
        StartingTeamType Team { get; }
        ArtworkDirection ArtworkDirection { get; }
        AdventureSpecialEffectType EffectShow { get; }
        AdventureSpecialEffectType EffectHide { get; }
        Action<AdventureSpecialEffectType> OnVisibleChanged { get; set; }
        bool GetIsVisible();
    }

    public interface ITeamComponent
    {
        int TeamId { get; }
    }

    public interface IMarketplaceComponent
    {
        int GetTeamCount();
    }

    public interface IAmbientAudioComponent
    {
        string AudioKey { get; }
        event Action OnAudioKeyChanged;
    }

    public interface IIsBuildSiteComponent
    {
        int Size { get; }
        bool IsCurrentlyConstructing { get; }
        bool IsHidden { get; }
        ushort EntityBeingConstructed { get; }
        bool IsActive();
    }

    // A plot where the owner of the town around it can raise a building; nothing stands on it yet.
    public class IsBuildSiteComponent : IIsBuildSiteComponent
    {
        public int Size { get; set; } = 1;
        public bool IsCurrentlyConstructing { get; set; }
        public bool IsHidden { get; set; }
        public ushort EntityBeingConstructed { get; set; }

        public bool IsActive() => !IsHidden;
    }

    public class TroopIncome
    {
        public TroopReference Reference;
    }

    public class Income
    {
        public Resource[] Resources = new Resource[0];
        public TroopIncome[] Troops = new TroopIncome[0];
    }

    public interface IIncomeGeneratorComponent
    {
        Income GetCurrentIncome();
    }

    public interface IGarrisonComponent
    {
    }

    public interface ITroopDwellingComponent
    {
        bool IsPillaged { get; }
        bool HasResearchOverride { get; }
    }

    public interface IArtifactMarketComponent
    {
        IEnumerable<int> ArtifactsForSale { get; }
    }

    // A market's stock: the ids of the artifacts it has for sale, and (on a blueprint) the kinds it puts up for sale when it is placed on the map.
    public class ArtifactMarketComponent : IArtifactMarketComponent
    {
        public List<int> ArtifactsForSale { get; set; } = new List<int>();
        public List<ArtifactTypes> Stock { get; set; } = new List<ArtifactTypes>();
        IEnumerable<int> IArtifactMarketComponent.ArtifactsForSale => ArtifactsForSale;
    }

    public interface IIsBrokenComponent
    {
        bool IsBroken { get; }
        Action OnChanged { get; set; }
    }

    // An entity's runtime broken state: SetIsBroken keeps it and announces the change.
    public class EntityIsBroken : IIsBrokenComponent
    {
        public bool IsBroken { get; private set; }
        public Action OnChanged { get; set; }

        public void SetIsBroken(bool isBroken)
        {
            IsBroken = isBroken;
            OnChanged?.Invoke();
        }
    }

    public interface IGhostComponentOverridableData
    {
        bool DestroyInstantly { get; }
        void Create(Zenject.DiContainer context, Vector2Int position, object entityData);
    }

    // A building a town starts with on one of its build sites.
    [Serializable]
    public class BuildSiteReference
    {
        public int Building = -1;
        public int Size;
        public bool Upgraded;

        public bool IsEmpty => Building < 0;
    }

    public interface IHasBuildSitesComponent
    {
        List<BuildSiteReference> InitialBuildings { get; }
    }

    public interface IRandomArtifactPickupComponent
    {
        SongsOfConquest.Common.Artifacts.ArtifactTier Tier { get; }
        SongsOfConquest.Common.Artifacts.ArtifactCategory Category { get; }
        void SetArtifact(ArtifactTypes artifact);
    }

    public interface IBeaconComponent
    {
        bool AllowTeleportation { get; }
        Vector2Int[] GetTargetPositions(int teamId);
    }

    public interface IMagicGateCommonComponent
    {
        MagicGateStatus GetStatus();
    }

    public enum WorldPopupKind
    {
        Choice,
        Confirm,
        CustomMessage,
        Hint,
        Teleport,
    }

    // A map object that raises a world popup when a commander reaches it (the game's world actions, as content): its texts, the answers it
    // offers with the experience each gives, its price, and a teleporter's destinations.
    public class WorldPopupComponent
    {
        public WorldPopupKind Kind;
        public string Header;
        public string Body;
        public List<string> Answers = new List<string>();
        public List<int> Experience = new List<int>();
        public Cost Cost = new Cost();
        public List<Vector2Int> Destinations = new List<Vector2Int>();
    }

    // A magic gate: locked until a commander reaches it and discovers it.
    public class MagicGateComponent : IMagicGateCommonComponent
    {
        public MagicGateStatus Status { get; set; }

        public MagicGateStatus GetStatus() => Status;
    }

    public interface IFactionComponent
    {
        FactionDefinition Faction { get; }
    }

    public interface ITownWallGateComponent
    {
    }

    public interface IInteractableComponent
    {
        bool IsEnabled { get; }
    }

    public interface ITeleportComponent
    {
    }

    // One wall piece of a town's walls.
    public class WallEntity
    {
        public int OwningTeamId;
        public int ParentEntityId;
        public Vector2Int Position;
        public ushort BlueprintId;
        public bool RequireWalkableTerrain;
        public int StartingLevel = -1;
    }

    public interface IWallsComponent
    {
        int Level { get; }
        IEnumerable<WallEntity> GetWallEntities();
    }

    public interface IIsChildComponent
    {
        int ParentEntityId { get; }
    }

    public interface IConvertTownTable
    {
        IEnumerable<MapEntityType> GetLargeResearchBuildings(int factionIndex);
    }

    // The large research buildings of each faction, set by whoever fills the table.
    public class ConvertTownTable : IConvertTownTable
    {
        public Dictionary<int, List<MapEntityType>> LargeResearchBuildings { get; } = new Dictionary<int, List<MapEntityType>>();

        public IEnumerable<MapEntityType> GetLargeResearchBuildings(int factionIndex)
        {
            return LargeResearchBuildings.TryGetValue(factionIndex, out List<MapEntityType> buildings) ? buildings : new List<MapEntityType>();
        }
    }

    public class IncomeGeneratorLevelDefinition
    {
        public int Level;
        public Income Definition = new Income();

        public override string ToString()
        {
            return string.Join(", ", Definition.Resources.Select(r => "+" + r.Amount + " " + r.Type));
        }
    }

    public abstract class ActionProvider
    {
    }

    public class BuyResearchActionProvider : ActionProvider
    {
        public List<ResearchCategory> Categories = new List<ResearchCategory>();
    }

    // The buildings that a build site offers to raise on it (by blueprint id).
    public class BuildOnBuildSiteActionProvider : ActionProvider
    {
        public List<int> Buildings = new List<int>();
    }

    [Serializable]
    public class ActionProviderComponent
    {
        public List<ActionProvider> ActionProviders = new List<ActionProvider>();
    }

    [Serializable]
    public class LevelComponent
    {
        public List<int> LevelUpgrades = new List<int>();
    }

    [Serializable]
    public class LevelComponentOverridableData
    {
        public int Level = 1;
    }

    [Serializable]
    public class IsBrokenComponent
    {
        public object CreateOverridableData()
        {
            return new IsBrokenComponentOverridableData();
        }
    }

    [Serializable]
    public class IsBrokenComponentOverridableData
    {
        public bool IsBroken;
    }

    [Serializable]
    public class GarrisonComponent : IGarrisonComponent
    {
    }

    [Serializable]
    public class SelectableComponent
    {
        public string SelectSoundKey;
        public string DeselectSoundKey;
    }

    [Serializable]
    public class DwellingBasedOnFactionComponent
    {
    }

    [Serializable]
    public class DwellingBasedOnFactionComponentOverridableData
    {
        public bool HasResearch;
    }

    [Serializable]
    public class StoryActorComponent
    {
        public object CreateOverridableData()
        {
            return new StoryActorComponentOverridableData();
        }
    }

    [Serializable]
    public class StoryActorComponentOverridableData
    {
        public string Name;
        public StoryActorType Type;
        public CommanderReference Wielder;
        public TroopReference Troop;
        public StoryActorPrisonerType PrisonerType;
        public StartingTeamInfo Team = new StartingTeamInfo();
        public ArtworkDirection ArtworkDirection;
    }

    [Serializable]
    public class FactionComponent
    {
        public FactionDefinition Faction;
    }

    [Serializable]
    public class IncomeGeneratorComponent
    {
        public List<IncomeGeneratorLevelDefinition> IncomePerLevel = new List<IncomeGeneratorLevelDefinition>();
    }

    // An entity's income: the blueprint's income of the highest level that the entity has reached.
    public class EntityIncomeGenerator : IIncomeGeneratorComponent
    {
        public IMapEntity Entity;
        public List<IncomeGeneratorLevelDefinition> IncomePerLevel;

        public Income GetCurrentIncome()
        {
            int level = Entity.TryGetComponent(out ILevelComponent levels) ? levels.Level : 1;
            return IncomePerLevel.Where(x => x.Level <= level).OrderBy(x => x.Level).LastOrDefault()?.Definition ?? new Income();
        }
    }

    [Serializable]
    public class IsBuildingComponent
    {
        public int Size;
    }

    [Serializable]
    public class InteractableComponentOverridableData
    {
        public Vector2Int[] LocalInteractionPoints = new Vector2Int[0];
    }

    [Serializable]
    public class IsChildComponentOverridableData
    {
        public int ParentEntityId = -1;
    }

    [Serializable]
    public class ClaimableComponentOverridableData
    {
        public int ClaimedTeamId = -1;
        public int OriginalOwnerTeamId = -1;
    }
}
