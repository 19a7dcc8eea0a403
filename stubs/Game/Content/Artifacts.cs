// Stand-in for the game's artifacts: artifact definitions and their lookup, the artifacts in play, and inventories that move them between slots.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common
{
    // An artifact in play: its kind, owner and where it sits.
    public interface IArtifactState
    {
        int Id { get; }
        ArtifactTypes Type { get; }
        int OwnerId { get; set; }
        bool IsEquipped { get; }
        InventorySlot EquippedInSlot { get; set; }
        int PositionIndex { get; set; }
        int MarketSellerTeamId { get; set; }
        bool IsAssigned { get; }
        List<Bacterias.BacteriaReference> Bacterias { get; }
    }

    public class ArtifactState : IArtifactState
    {
        public ArtifactState(int id, ArtifactTypes type, int ownerId)
        {
            Id = id;
            Type = type;
            OwnerId = ownerId;
            EquippedInSlot = InventorySlot.Backpack;
            MarketSellerTeamId = -1;
        }

        public int Id { get; }
        public ArtifactTypes Type { get; }
        public int OwnerId { get; set; }
        public bool IsEquipped => EquippedInSlot != InventorySlot.Backpack;
        public InventorySlot EquippedInSlot { get; set; }
        public int PositionIndex { get; set; }
        public int MarketSellerTeamId { get; set; }
        public bool IsAssigned => OwnerId >= 0;
        public List<Bacterias.BacteriaReference> Bacterias { get; } = new List<Bacterias.BacteriaReference>();
    }
}

namespace SongsOfConquest.Common.Artifacts
{
    // The equip slots share their numbers with InventorySlot, as the inventory casts one to the other.
    public enum ArtifactSlot
    {
        Helm = 0,
        Chest = 10,
        BodyArmor,
        ArmorAgile,
        ArmorProtective,
        ArmorShadows,
        Boot,
        MainHand = 1,
        OffHand = 2,
        OneHanded = 16,
        TwoHanded,
        Sword,
        Mace,
        Shield,
        Ring,
        Ring1 = 4,
        Ring2 = 5,
        Ring3 = 6,
        RingFirst = 22,
        Relic,
    }

    public enum ArtifactTier
    {
    }

    public enum ArtifactCategory
    {
        None,
        Invalid,
    }

    [Serializable]
    public class ArtifactBacteriaRef
    {
        public BacteriaTypes BacteriaType;
        public BacteriaDuration Duration = new BacteriaDuration(BacteriaDurationType.Permanent, 0);
    }

    public interface IArtifactDataDefinition
    {
        int Id { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        int Power { get; }
        ArtifactCategory Category { get; }
        ArtifactSlot Slot { get; }
        Sprite Icon { get; }
        List<ArtifactBacteriaRef> Bacterias { get; }
        ArtifactActions.ArtifactAction Action { get; }
    }

    // A plain artifact definition: its values are set by whoever creates it.
    public class ArtifactDataDefinition : IArtifactDataDefinition
    {
        public ArtifactDataDefinition(int id, string nameKey, ArtifactSlot slot)
        {
            Id = id;
            NameKey = nameKey;
            Slot = slot;
        }

        public int Id { get; }
        public string NameKey { get; }
        public string DescriptionKey { get; set; }
        public int Power { get; set; }
        public ArtifactCategory Category { get; set; } = ArtifactCategory.None;
        public ArtifactSlot Slot { get; }
        public Sprite Icon { get; set; }
        public List<ArtifactBacteriaRef> Bacterias { get; } = new List<ArtifactBacteriaRef>();
        public ArtifactActions.ArtifactAction Action { get; set; }
        public Color PowerLevelColor { get; set; } = Color.white;
        public Cost MarketCost { get; set; } = new Cost();
        public Cost MarketSellValue { get; set; } = new Cost();
        public bool IsAvailable { get; set; } = true;
    }

    // An inclusive range of artifact power.
    public struct ArtifactPowerRange
    {
        public int Min;
        public int Max;

        public bool IsWithinRange(int power)
        {
            return power >= Min && power <= Max;
        }
    }

    public class ArtifactDetails : IDetails
    {
        public enum EquipInstruction
        {
            None,
            CanEquip,
            CanUnequip,
            CanUseDuringAdventure,
            UsedDuringAdventure,
        }

        public IArtifactDataDefinition Definition;
        public object CommandProcessor;
        public bool CanSell;
        public bool IsPurchase;
        public bool IsEquipped;
        public bool HasMultipleEquipped;
        public bool ShownInArtifactMarket;
        public bool ShownInGamepadAdventureTooltip;
        public string TeamName;
        public Cost Cost;
        public Sprite Icon;
        public EquipInstruction EquipInteraction;

        public ArtifactSlot Slot => Definition?.Slot ?? ArtifactSlot.Relic;

        public string NameKey => Definition?.NameKey;
        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            if (Definition == null)
            {
                return;
            }
            drawer.AddHeader(loc.GetText(Definition.NameKey));
            drawer.AddText(loc.GetText(Definition.DescriptionKey ?? string.Empty));
        }
    }

    public interface IArtifactLookup
    {
        IEnumerable<IArtifactDataDefinition> GetAll();
        IArtifactDataDefinition GetDefinition(ArtifactTypes type);
        ArtifactDetails GetDetails(ArtifactTypes type, object commandProcessor = null);
        Sprite GetIcon(ArtifactTypes type);
        Color GetPowerLevelColor(ArtifactTypes type);
        string GetLocalizedName(ArtifactTypes type);
        string GetLocalizedDescription(ArtifactTypes type);
        ArtifactSlot GetSlot(ArtifactTypes type);
        bool IsAvailable(IArtifactDataDefinition definition);
        ArtifactPowerRange GetTierRange(ArtifactTier tier);
        ArtifactTypes GetRandomFallback(List<IArtifactDataDefinition> artifacts, ArtifactCategory category, ArtifactPowerRange range, System.Random rng);
    }

    // The artifacts known to the game: empty until something adds to it.
    public class ArtifactLookup : IArtifactLookup
    {
        private readonly List<ArtifactDataDefinition> _definitions = new List<ArtifactDataDefinition>();
        private readonly ILocalizationHandler _localization;

        public ArtifactLookup(ILocalizationHandler localization)
        {
            _localization = localization;
        }

        public Dictionary<ArtifactTier, ArtifactPowerRange> TierRanges { get; } = new Dictionary<ArtifactTier, ArtifactPowerRange>();

        public void Add(ArtifactDataDefinition definition)
        {
            _definitions.Add(definition);
        }

        public IEnumerable<IArtifactDataDefinition> GetAll()
        {
            return _definitions;
        }

        public IArtifactDataDefinition GetDefinition(ArtifactTypes type)
        {
            return Find(type);
        }

        public ArtifactDetails GetDetails(ArtifactTypes type, object commandProcessor = null)
        {
            return new ArtifactDetails { Definition = Find(type), CommandProcessor = commandProcessor };
        }

        public Sprite GetIcon(ArtifactTypes type)
        {
            return Find(type)?.Icon;
        }

        public Color GetPowerLevelColor(ArtifactTypes type)
        {
            return Find(type)?.PowerLevelColor ?? Color.white;
        }

        public string GetLocalizedName(ArtifactTypes type)
        {
            return _localization.GetText(Find(type)?.NameKey ?? "Artifacts/" + type + "/Name");
        }

        public string GetLocalizedDescription(ArtifactTypes type)
        {
            return _localization.GetText(Find(type)?.DescriptionKey ?? "Artifacts/" + type + "/Description");
        }

        public ArtifactSlot GetSlot(ArtifactTypes type)
        {
            return Find(type)?.Slot ?? ArtifactSlot.Relic;
        }

        public bool IsAvailable(IArtifactDataDefinition definition)
        {
            return (definition as ArtifactDataDefinition)?.IsAvailable ?? true;
        }

        // A tier without a range set covers every power.
        public ArtifactPowerRange GetTierRange(ArtifactTier tier)
        {
            return TierRanges.TryGetValue(tier, out ArtifactPowerRange range) ? range : new ArtifactPowerRange { Min = int.MinValue, Max = int.MaxValue };
        }

        // Any fitting artifact of the category, else any artifact at all.
        public ArtifactTypes GetRandomFallback(List<IArtifactDataDefinition> artifacts, ArtifactCategory category, ArtifactPowerRange range, System.Random rng)
        {
            List<IArtifactDataDefinition> fitting = artifacts.Where(x => category == ArtifactCategory.None || x.Category == category).ToList();
            if (fitting.Count == 0)
            {
                fitting = artifacts;
            }
            return fitting.Count == 0 ? default : (ArtifactTypes)fitting[rng.Next(fitting.Count)].Id;
        }

        private ArtifactDataDefinition Find(ArtifactTypes type)
        {
            return _definitions.FirstOrDefault(x => x.Id == (int)type);
        }
    }

    public interface IArtifactFacade
    {
        IArtifactState Get(int artifactId);
        void Add(IArtifactState artifact);
        void Remove(int artifactId);
        IArtifactState[] GetForOwner(int ownerId);
        IArtifactState[] GetForOwner(int ownerId, InventorySlot slot);
        IArtifactState[] GetEquippedArtifactsFromSlot(ArtifactSlot slot, int ownerId);
        IArtifactDataDefinition GetDataFor(IArtifactState state);
        Cost GetArtifactMarketBuyCost(IArtifactState artifact, ICommanderState buyer);
        Cost GetArtifactMarketSellValue(ArtifactTypes type);
        event Action<int, bool> OnArtifactChanged;
    }

    // The artifacts in play, kept in a list.
    public class ArtifactFacade : IArtifactFacade
    {
        private readonly List<IArtifactState> _artifacts = new List<IArtifactState>();
        private readonly IArtifactLookup _lookup;

        public ArtifactFacade(IArtifactLookup lookup)
        {
            _lookup = lookup;
        }

        public IArtifactState Get(int artifactId)
        {
            return _artifacts.FirstOrDefault(x => x.Id == artifactId);
        }

        public void Add(IArtifactState artifact)
        {
            _artifacts.Add(artifact);
            RaiseArtifactChanged(artifact.Id, true);
        }

        // The artifact leaves play.
        public void Remove(int artifactId)
        {
            _artifacts.RemoveAll(x => x.Id == artifactId);
        }

        public IArtifactState[] GetForOwner(int ownerId)
        {
            return _artifacts.Where(x => x.OwnerId == ownerId).ToArray();
        }

        public IArtifactState[] GetForOwner(int ownerId, InventorySlot slot)
        {
            return GetForOwner(ownerId).Where(x => x.EquippedInSlot == slot).ToArray();
        }

        public IArtifactState[] GetEquippedArtifactsFromSlot(ArtifactSlot slot, int ownerId)
        {
            return GetForOwner(ownerId).Where(x => x.IsEquipped && _lookup.GetSlot(x.Type) == slot).ToArray();
        }

        public IArtifactDataDefinition GetDataFor(IArtifactState state)
        {
            return _lookup.GetDefinition(state.Type);
        }

        // Market prices are the ones the artifact's definition sets.
        public Cost GetArtifactMarketBuyCost(IArtifactState artifact, ICommanderState buyer)
        {
            return new Cost((_lookup.GetDefinition(artifact.Type) as ArtifactDataDefinition)?.MarketCost?.CostEntries ?? new List<Cost.CostEntry>());
        }

        public Cost GetArtifactMarketSellValue(ArtifactTypes type)
        {
            return new Cost((_lookup.GetDefinition(type) as ArtifactDataDefinition)?.MarketSellValue?.CostEntries ?? new List<Cost.CostEntry>());
        }

        public event Action<int, bool> OnArtifactChanged;

        // Tells listeners that an artifact changed (isNew when it just came into play).
        public void RaiseArtifactChanged(int artifactId, bool isNew)
        {
            OnArtifactChanged?.Invoke(artifactId, isNew);
        }
    }

    public struct ArtifactMove
    {
        public int artifactId;
        public InventorySlot slot;
        public int positionIndex;
        public int newOwnerCommanderId;
    }

    public class ArtifactInventoryResult
    {
        public bool success;
        public List<ArtifactMove> changes = new List<ArtifactMove>();
    }

    public interface IArtifactInventory
    {
        ArtifactInventoryResult TryPickup(int ownerId, int artifactId, bool equip);
        ArtifactInventoryResult TryMove(int ownerId, int artifactId, InventorySlot slot, int positionIndex);
        ArtifactInventoryResult TryGive(int ownerId, int artifactId, InventorySlot slot, int positionIndex);
        List<int> GetFreeBackpackPositionIndexes(int ownerId);
    }

    // Moves artifacts between owners and slots: one artifact per equip slot, a backpack of numbered positions.
    public class ArtifactInventory : IArtifactInventory
    {
        private readonly IArtifactFacade _artifacts;

        public ArtifactInventory(IArtifactFacade artifacts, IArtifactLookup lookup, object settings)
        {
            _artifacts = artifacts;
        }

        public int BackpackSize { get; set; } = 20;

        public ArtifactInventoryResult TryPickup(int ownerId, int artifactId, bool equip)
        {
            List<int> free = GetFreeBackpackPositionIndexes(ownerId);
            return free.Count == 0 ? new ArtifactInventoryResult() : TryGive(ownerId, artifactId, InventorySlot.Backpack, free[0]);
        }

        public ArtifactInventoryResult TryMove(int ownerId, int artifactId, InventorySlot slot, int positionIndex)
        {
            return TryGive(ownerId, artifactId, slot, positionIndex);
        }

        // Puts the artifact there; an artifact already there swaps to where the moved one came from.
        public ArtifactInventoryResult TryGive(int ownerId, int artifactId, InventorySlot slot, int positionIndex)
        {
            var result = new ArtifactInventoryResult();
            IArtifactState artifact = _artifacts.Get(artifactId);
            if (artifact == null)
            {
                return result;
            }
            IArtifactState occupant = _artifacts.GetForOwner(ownerId, slot)
                .FirstOrDefault(x => x.Id != artifactId && (slot != InventorySlot.Backpack || x.PositionIndex == positionIndex));
            if (occupant != null)
            {
                occupant.OwnerId = artifact.OwnerId;
                occupant.EquippedInSlot = artifact.EquippedInSlot;
                occupant.PositionIndex = artifact.PositionIndex;
                result.changes.Add(Move(occupant, ownerId));
            }
            int previousOwner = artifact.OwnerId;
            artifact.OwnerId = ownerId;
            artifact.EquippedInSlot = slot;
            artifact.PositionIndex = positionIndex;
            result.changes.Add(Move(artifact, previousOwner));
            result.success = true;
            return result;
        }

        // The move as listeners see it; the new owner is set only when the artifact changed hands.
        private static ArtifactMove Move(IArtifactState artifact, int previousOwner)
        {
            return new ArtifactMove
            {
                artifactId = artifact.Id,
                slot = artifact.EquippedInSlot,
                positionIndex = artifact.PositionIndex,
                newOwnerCommanderId = artifact.OwnerId != previousOwner ? artifact.OwnerId : -1,
            };
        }

        public List<int> GetFreeBackpackPositionIndexes(int ownerId)
        {
            HashSet<int> used = new HashSet<int>(_artifacts.GetForOwner(ownerId, InventorySlot.Backpack).Select(x => x.PositionIndex));
            return Enumerable.Range(0, BackpackSize).Where(x => !used.Contains(x)).ToList();
        }
    }
}

namespace SongsOfConquest.Common.ArtifactActions
{
    public enum ArtifactActionType
    {
        None,
        TreasureHunt,
    }

    public struct ArtifactActionResult
    {
        public bool success;
        public int errorKey;
    }

    // What using an artifact does; the execution is given by whoever defines the action.
    public class ArtifactAction
    {
        public ArtifactActionType Type;
        public string SoundKey;
        public Func<Fennelia.Networking.Commands.IClientCommandProcessor, IArtifactState, ICommanderState, ArtifactActionResult> Execute;

        public ArtifactActionResult TryExecute(Fennelia.Networking.Commands.IClientCommandProcessor commandProcessor, IArtifactState artifact, ICommanderState commander)
        {
            return Execute == null ? new ArtifactActionResult() : Execute(commandProcessor, artifact, commander);
        }
    }
}
