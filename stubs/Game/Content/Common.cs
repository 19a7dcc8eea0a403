// Stand-in for the game's common content data: references to troops, commanders and armies, definition lookups and campaign state.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using UnityEngine;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Enums and reference structs describe troops, commanders and armies, while WielderLookup and
    /// FactionLookup keep their definitions in plain lists that start empty, are filled only
    /// through Add and AddFaction, and are searched by linear scans on identifier or index.
    /// </summary>
    public enum TroopParentType
    {
        Commander,
        Town,
        Building,
        MapEntity,
        Faction,
        // The purchase sub-menu's name for a map entity that buys troops into its garrison.
        Purchasable = MapEntity,
        MergedRef,
        TroopManager,
    }

    // A troop's upgrade: None for a unit not upgraded (the first row of a town's purchase page), Regular for its first upgrade (the row under it,
    // one up), Renowned for the next.
    public enum TroopUpgradeType
    {
        None = 0,
        Base = 0,
        Basic = 0,
        Default = 0,
        Warrior = 0,
        Regular = 1,
        Upgrade = 1,
        Veteran = 1,
        II = 1,
        Renowned = 2,
        Upgrade2 = 2,
        Champion = 2,
        Special = 3,
        UpreinforcedArmor = 4,
    }

    public enum TroopReplacementMaterialType
    {
        None,
        AlwaysBase,
        Defeated,
        Eyes,
        Fog,
        Health,
        Ignore,
        MapEntity,
    }

    public enum SkillTypes
    {
        Command,
        Newcomer,
        TroopSize,
    }

    public enum CommanderPortraitType
    {
        Standard,
        Small,
        Large,
        Full,
        HalfBody,
        Avatar,
        PortraitUndamaged,
        RedPortrait,
        Nightmare,
        Default,
    }

    public enum ContextIdentifier
    {
        MAIN_MENU,
        AdventureScene,
        Debug,
    }

    public enum InventorySlot
    {
        Head,
        MainHand,
        OffHand,
        Belt,
        Ring1,
        Ring2,
        Ring3,
        Backpack,
        consumables,
    }

    // Where the game runs and what this side of it is.
    public enum NetworkLocation
    {
        MainMenu,
        Local,
        Offline,
        OfflineSingleClient,
        Hotseat,
        HotseatLanHost,
        Online,
        OnlineGameList,
        OnlineClient,
        Host,
        Client,
        NetworkClient,
        Server,
        MultiplayerServer,
        IngameMultiplayer,
        Remote,
        RemoteMultiplayerGuest,
        Room,
        Photon,
        AI,
    }

    public enum ClaimMapEntityAction
    {
        Claim,
        Occupy,
        SetOccupied,
        Convert,
        Raze,
        Loot,
        Break,
    }

    // A troop kind (faction, unit, upgrade) and a stack size.
    [Serializable]
    public struct TroopReference : IEquatable<TroopReference>
    {
        public int FactionIndex;
        public int UnitIndex;
        public int Size;
        public TroopUpgradeType UpgradeType;

        public TroopReference(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
            : this(factionIndex, unitIndex, 1, upgradeType)
        {
        }

        public TroopReference(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType)
        {
            FactionIndex = factionIndex;
            UnitIndex = unitIndex;
            Size = size;
            UpgradeType = upgradeType;
        }

        public TroopReference(TroopReference kind, int size)
            : this(kind.FactionIndex, kind.UnitIndex, size, kind.UpgradeType)
        {
        }

        public bool IsSameKind(TroopReference other)
        {
            return FactionIndex == other.FactionIndex && UnitIndex == other.UnitIndex && UpgradeType == other.UpgradeType;
        }

        public bool Equals(TroopReference other)
        {
            return IsSameKind(other) && Size == other.Size;
        }

        public override bool Equals(object obj)
        {
            return obj is TroopReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(FactionIndex, UnitIndex, Size, UpgradeType);
        }

        public static bool operator ==(TroopReference a, TroopReference b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TroopReference a, TroopReference b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return $"{FactionIndex}:{UnitIndex}:{UpgradeType} x{Size}";
        }
    }

    // Which commander (wielder) a team fields: a definition id, or a random pick.
    [Serializable]
    public class CommanderReference : IEquatable<CommanderReference>
    {
        public static readonly CommanderReference Random = new CommanderReference(true);

        public string Name;
        public bool IsRandom;

        public CommanderReference()
        {
        }

        private CommanderReference(bool random)
        {
            IsRandom = random;
        }

        public CommanderReference(string name)
        {
            Name = name;
        }

        public CommanderReference(ICommanderDefinition definition)
            : this(definition.Identifier)
        {
        }

        public bool Equals(CommanderReference other)
        {
            return other is not null && other.IsRandom == IsRandom && other.Name == Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CommanderReference);
        }

        // References compare by the commander they name, as a copy of the random pick is the random pick.
        public static bool operator ==(CommanderReference a, CommanderReference b) => a?.Equals(b) ?? b is null;
        public static bool operator !=(CommanderReference a, CommanderReference b) => !(a == b);

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, IsRandom);
        }

        public override string ToString()
        {
            return IsRandom ? "Random" : Name;
        }
    }

    // Which faction a team plays.
    [Serializable]
    public class FactionReference
    {
    }

    // A commander and the troops that go into a battle with it.
    [Serializable]
    public class ArmyReference
    {
        public CommanderReference Commander;
        public int Faction;
        public TroopReference[] Troops = new TroopReference[0];
    }

    public enum CommanderUsageType
    {
        None,
        Nomad,
        SiegeBallista,
        SiegeCatapult,
        SiegeBallonCatapult,
    }

    public enum CommanderCustomAudio
    {
        Eject,
        Store,
    }

    public interface ICommanderDefinition
    {
        string Identifier { get; }
        int FactionIndex { get; }
        string NameKey { get; }
        string ShortNameKey { get; }
        string DescriptionKey { get; }
        CommanderUsageType Usage { get; }
        ICommanderStats Stats { get; }
        TroopReference[] Units { get; }
        SkillReference[] Skills { get; }
        BacteriaDefinitionReference[] Specializations { get; }
        Vector2 PortraitPivotOffset { get; }
        Async<Sprite> LoadPortrait(CommanderPortraitType type);
        Async<Sprite> LoadFullBodySketch();
        Async<GameObject> InstantiatePrefab();
        AudioClip LoadCustomAudio(CommanderCustomAudio audio);
        CommanderReference GetReference();
        TooltipDescription GetTooltip(ILocalizationHandler localization, bool includeDescription);
        string GetRaceAndTitle(ILocalizationHandler localization);
        string TryGetCommanderText(string key, ILocalizationHandler localization);
    }

    // Plain wielder definition: its values are set by whoever creates it.
    public class CommanderDefinition : ICommanderDefinition
    {
        public CommanderDefinition(string identifier, int factionIndex, string nameKey)
        {
            Identifier = identifier;
            FactionIndex = factionIndex;
            NameKey = nameKey;
        }

        public string Identifier { get; }
        public int FactionIndex { get; }
        public string NameKey { get; }
        public string ShortNameKey { get; set; }
        public string DescriptionKey { get; set; }
        public string TitleKey { get; set; }
        public CommanderUsageType Usage { get; set; }
        public ICommanderStats Stats { get; set; } = new CommanderStats();
        public TroopReference[] Units { get; set; } = new TroopReference[0];
        public SkillReference[] Skills { get; set; } = new SkillReference[0];
        public BacteriaDefinitionReference[] Specializations { get; set; } = new BacteriaDefinitionReference[0];
        public Vector2 PortraitPivotOffset { get; set; }
        public GameObject Prefab { get; set; }
        public Sprite FullBodySketch { get; set; }
        public Dictionary<CommanderPortraitType, Sprite> Portraits { get; } = new Dictionary<CommanderPortraitType, Sprite>();
        public Dictionary<CommanderCustomAudio, AudioClip> CustomAudio { get; } = new Dictionary<CommanderCustomAudio, AudioClip>();
        public Dictionary<string, string> CommanderTexts { get; } = new Dictionary<string, string>();

        public Async<Sprite> LoadPortrait(CommanderPortraitType type)
        {
            Portraits.TryGetValue(type, out Sprite sprite);
            return Async.MakePrecompleted(sprite);
        }

        public Async<Sprite> LoadFullBodySketch()
        {
            return Async.MakePrecompleted(FullBodySketch);
        }

        // A new instance of the prefab, or an empty object named after the wielder when there is none.
        public Async<GameObject> InstantiatePrefab()
        {
            GameObject instance = Prefab != null ? UnityEngine.Object.Instantiate(Prefab) : new GameObject(Identifier);
            return Async.MakePrecompleted(instance);
        }

        public AudioClip LoadCustomAudio(CommanderCustomAudio audio)
        {
            CustomAudio.TryGetValue(audio, out AudioClip clip);
            return clip;
        }

        public CommanderReference GetReference()
        {
            return new CommanderReference(Identifier);
        }

        public TooltipDescription GetTooltip(ILocalizationHandler localization, bool includeDescription)
        {
            string text = localization.GetText(NameKey);
            if (includeDescription && !string.IsNullOrEmpty(DescriptionKey))
            {
                text += "\n" + localization.GetText(DescriptionKey);
            }
            return new TooltipDescription(text);
        }

        public string GetRaceAndTitle(ILocalizationHandler localization)
        {
            return string.IsNullOrEmpty(TitleKey) ? string.Empty : localization.GetText(TitleKey);
        }

        // The wielder's own line for that key, else the key's text.
        public string TryGetCommanderText(string key, ILocalizationHandler localization)
        {
            return CommanderTexts.TryGetValue(key, out string own) ? localization.GetText(own) : localization.GetText(key);
        }
    }

    public interface IWielderLookup
    {
        ICommanderDefinition Get(CommanderReference reference);
        IEnumerable<ICommanderDefinition> GetByFaction(int factionIndex);
        ICommanderDefinition GetByName(string identifier);
        bool HasByName(string identifier);
        CommanderDetails GetDetails(CommanderReference reference, bool showSpecializations, List<BacteriaDetails> specializationDetails);
    }

    // The wielder definitions known to the game: empty until something adds to it.
    public class WielderLookup : IWielderLookup
    {
        private readonly List<ICommanderDefinition> _definitions = new List<ICommanderDefinition>();

        public void Add(ICommanderDefinition definition)
        {
            _definitions.Add(definition);
        }

        public ICommanderDefinition Get(CommanderReference reference)
        {
            return reference == null ? null : GetByName(reference.Name);
        }

        public IEnumerable<ICommanderDefinition> GetByFaction(int factionIndex)
        {
            return _definitions.Where(x => x.FactionIndex == factionIndex);
        }

        public ICommanderDefinition GetByName(string identifier)
        {
            return _definitions.FirstOrDefault(x => x.Identifier == identifier);
        }

        public bool HasByName(string identifier)
        {
            return GetByName(identifier) != null;
        }

        public CommanderDetails GetDetails(CommanderReference reference, bool showSpecializations, List<BacteriaDetails> specializationDetails)
        {
            var details = new CommanderDetails();
            details.Description.NameKey = Get(reference)?.NameKey;
            return details;
        }
    }

    // One unit of a faction in its three upgrade levels, and how it is raised.
    public class FactionUnitEntry
    {
        public IUnitDefinition Vanilla;
        public IUnitDefinition Upgraded;
        public IUnitDefinition SuperUpgraded;
        public UnitVisualDefinition Visuals;
        public bool IsPurchasable = true;
        public List<BuildingThatProducesUnit> ProducedBy = new List<BuildingThatProducesUnit>();
        public List<(EssenceType, int)> Essences = new List<(EssenceType, int)>();

        public IUnitDefinition Get(TroopUpgradeType upgradeType)
        {
            switch (upgradeType)
            {
                case TroopUpgradeType.None:
                    return Vanilla;
                case TroopUpgradeType.Regular:
                    return Upgraded;
                case TroopUpgradeType.Renowned:
                    return SuperUpgraded;
                default:
                    return null;
            }
        }
    }

    public interface IFactionDefinition
    {
        int FactionIndex { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        string LanguageKey { get; }
        ContentProfileType ContentProfile { get; }
        int UnitCount { get; }
        FactionUnitEntry GetUnit(int unitIndex);
        TooltipDescription GetTooltip(ILocalizationHandler localization);
    }

    // A faction: its index (the numeric value of its faction type), names and units.
    public class FactionDefinition : IFactionDefinition
    {
        public FactionDefinition(int factionIndex, string nameKey)
        {
            FactionIndex = factionIndex;
            NameKey = nameKey;
        }

        public int FactionIndex { get; }
        public string NameKey { get; }
        public string BaseNameKey { get; set; }
        public string DescriptionKey { get; set; }
        public string LanguageKey { get; set; }
        public ContentProfileType ContentProfile { get; set; }
        public bool IsPlayable { get; set; } = true;
        public IVisualFactionDefinition Visuals { get; set; }
        public List<FactionUnitEntry> Units { get; } = new List<FactionUnitEntry>();

        public int UnitCount => Units.Count;

        public FactionUnitEntry GetUnit(int unitIndex)
        {
            return unitIndex >= 0 && unitIndex < Units.Count ? Units[unitIndex] : null;
        }

        public TooltipDescription GetTooltip(ILocalizationHandler localization)
        {
            return new TooltipDescription(localization.GetText(NameKey), string.IsNullOrEmpty(DescriptionKey) ? string.Empty : localization.GetText(DescriptionKey), FactionIndex);
        }
    }

    public class UnitVisualDefinition
    {
        public GameObject Prefab;
        public GameObject AdventurePrefab;
    }

    public class BuildingThatProducesUnit
    {
        public int BuildingType;
        public int RequiredLevel;
    }

    public class TroopDetails : IDetails
    {
        public TroopReference Troop;
        public IUnitDefinition Unit;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddHeader(Unit == null ? Troop.ToString() : loc.GetText(Unit.NameKey));
            if (Troop.Size > 0)
            {
                drawer.AddText(Troop.Size.ToString());
            }
        }
    }

    public interface IFactionLookup
    {
        int FactionCount { get; }
        IFactionDefinition GetFaction(int factionIndex);
        IEnumerable<FactionTypes> GetPlayableFactions();
        string GetBaseFactionNameKey(int factionIndex);
        int GetUnitCount(int factionIndex);
        IUnitDefinition GetUnit(TroopReference troop);
        IUnitDefinition GetUnit(int factionIndex, int unitIndex);
        IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType);
        IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, out bool isUnavailable);
        UnitVisualDefinition GetUnitVisualDefinition(TroopReference troop);
        UnitVisualDefinition GetUnitVisualDefinition(int factionIndex, int unitIndex);
        UnitVisualDefinition GetUnitVisualDefinition(IUnitDefinition unit);
        IVisualFactionDefinition GetFactionVisualDefinition(int factionIndex);
        IVisualFactionDefinition GetFactionVisualDefinition(IFactionDefinition faction);
        int GetTroopValue(TroopReference troop);
        int GetTroopValue(TroopReference troop, int size);
        TroopDetails GetTroopDetails(TroopReference troop, int size);
        IEnumerable<TroopReference> GetPurchasableUnitsAsReferences(int factionIndex);
        IEnumerable<BuildingThatProducesUnit> GetBuildingsThatProduceUnit(TroopReference troop);
        Cost GetBaseTroopCost(TroopReference troop);
        Cost GetBaseTroopUpgradeCost(TroopReference troop, int amount, TroopUpgradeType targetUpgrade);
        Cost GetBaseTroopUpgradeCostInPool(TroopReference troop, TroopUpgradeType targetUpgrade);
        List<(EssenceType, int)> GetEssencesForTroops(TroopReference troop);
    }

    // The factions and their units known to the game: empty until something adds to them.
    public class FactionLookup : IFactionLookup
    {
        private readonly List<FactionDefinition> _factions = new List<FactionDefinition>();

        public int FactionCount => _factions.Count;

        public void AddFaction(FactionDefinition faction)
        {
            _factions.Add(faction);
        }

        public IFactionDefinition GetFaction(int factionIndex)
        {
            return Find(factionIndex);
        }

        public IEnumerable<FactionTypes> GetPlayableFactions()
        {
            return _factions.Where(x => x.IsPlayable).Select(x => (FactionTypes)x.FactionIndex);
        }

        public string GetBaseFactionNameKey(int factionIndex)
        {
            FactionDefinition faction = Find(factionIndex);
            return faction?.BaseNameKey ?? faction?.NameKey ?? "Factions/" + (FactionTypes)factionIndex;
        }

        public int GetUnitCount(int factionIndex)
        {
            return GetFaction(factionIndex)?.UnitCount ?? 0;
        }

        public IUnitDefinition GetUnit(TroopReference troop)
        {
            return GetUnit(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType);
        }

        public IUnitDefinition GetUnit(int factionIndex, int unitIndex)
        {
            return GetUnit(factionIndex, unitIndex, TroopUpgradeType.None);
        }

        public IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            return Entry(factionIndex, unitIndex)?.Get(upgradeType);
        }

        public IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, out bool isUnavailable)
        {
            IUnitDefinition unit = GetUnit(factionIndex, unitIndex, upgradeType);
            isUnavailable = unit == null;
            return unit;
        }

        public UnitVisualDefinition GetUnitVisualDefinition(TroopReference troop)
        {
            return Entry(troop.FactionIndex, troop.UnitIndex)?.Visuals;
        }

        public UnitVisualDefinition GetUnitVisualDefinition(int factionIndex, int unitIndex)
        {
            return Entry(factionIndex, unitIndex)?.Visuals;
        }

        public UnitVisualDefinition GetUnitVisualDefinition(IUnitDefinition unit)
        {
            return _factions.SelectMany(x => x.Units).FirstOrDefault(x => x.Vanilla == unit || x.Upgraded == unit || x.SuperUpgraded == unit)?.Visuals;
        }

        public IVisualFactionDefinition GetFactionVisualDefinition(int factionIndex)
        {
            return Find(factionIndex)?.Visuals;
        }

        public IVisualFactionDefinition GetFactionVisualDefinition(IFactionDefinition faction)
        {
            return faction == null ? null : Find(faction.FactionIndex)?.Visuals;
        }

        public int GetTroopValue(TroopReference troop)
        {
            return GetTroopValue(troop, troop.Size);
        }

        // A troop's value is what its units cost in gold.
        public int GetTroopValue(TroopReference troop, int size)
        {
            return (GetUnit(troop)?.Cost?.GetAmount(ResourceType.Gold) ?? 0) * size;
        }

        public TroopDetails GetTroopDetails(TroopReference troop, int size)
        {
            return new TroopDetails { Troop = size < 0 ? troop : new TroopReference(troop, size), Unit = GetUnit(troop) };
        }

        public IEnumerable<TroopReference> GetPurchasableUnitsAsReferences(int factionIndex)
        {
            IFactionDefinition faction = GetFaction(factionIndex);
            if (faction == null)
            {
                return Enumerable.Empty<TroopReference>();
            }
            return Enumerable.Range(0, faction.UnitCount).Select(index => (unit: faction.GetUnit(index), index)).Where(x => x.unit.IsPurchasable)
                .Select(x => new TroopReference(factionIndex, x.index, TroopUpgradeType.None));
        }

        public IEnumerable<BuildingThatProducesUnit> GetBuildingsThatProduceUnit(TroopReference troop)
        {
            return Entry(troop.FactionIndex, troop.UnitIndex)?.ProducedBy ?? new List<BuildingThatProducesUnit>();
        }

        public Cost GetBaseTroopCost(TroopReference troop)
        {
            return new Cost(GetUnit(troop)?.Cost?.CostEntries ?? new List<Cost.CostEntry>());
        }

        // The difference between the target upgrade's cost and the current one, for that many units.
        public Cost GetBaseTroopUpgradeCost(TroopReference troop, int amount, TroopUpgradeType targetUpgrade)
        {
            Cost current = GetBaseTroopCost(troop);
            Cost target = GetBaseTroopCost(new TroopReference(troop.FactionIndex, troop.UnitIndex, targetUpgrade));
            var cost = new Cost();
            foreach (ResourceType type in target.CostEntries.Select(x => x.Type).Union(current.CostEntries.Select(x => x.Type)))
            {
                cost.Add(type, Math.Max(0, target.GetAmount(type) - current.GetAmount(type)) * amount);
            }
            return cost;
        }

        public Cost GetBaseTroopUpgradeCostInPool(TroopReference troop, TroopUpgradeType targetUpgrade)
        {
            return GetBaseTroopUpgradeCost(troop, troop.Size, targetUpgrade);
        }

        public List<(EssenceType, int)> GetEssencesForTroops(TroopReference troop)
        {
            return Entry(troop.FactionIndex, troop.UnitIndex)?.Essences.ToList() ?? new List<(EssenceType, int)>();
        }

        private FactionUnitEntry Entry(int factionIndex, int unitIndex)
        {
            return GetFaction(factionIndex)?.GetUnit(unitIndex);
        }

        private FactionDefinition Find(int factionIndex)
        {
            return _factions.FirstOrDefault(x => x.FactionIndex == factionIndex);
        }
    }

    public interface ITroopLookup
    {
        Async<UISpriteAnimator> InstantiateUISprite(TroopReference troop, Transform parent, bool isUI,
            TroopReplacementMaterialType materialType = TroopReplacementMaterialType.None);
    }

    // Makes troop portraits from the unit's visual prefab, found through the faction lookup.
    public class TroopLookup : ITroopLookup
    {
        private readonly IFactionLookup _factionLookup;

        public TroopLookup(IFactionLookup factionLookup)
        {
            _factionLookup = factionLookup;
        }

        // A copy of the unit's prefab under the parent, with its sprite animator (added when the prefab has none).
        public Async<UISpriteAnimator> InstantiateUISprite(TroopReference troop, Transform parent, bool isUI,
            TroopReplacementMaterialType materialType = TroopReplacementMaterialType.None)
        {
            GameObject prefab = _factionLookup.GetUnitVisualDefinition(troop)?.Prefab;
            GameObject instance = prefab != null ? UnityEngine.Object.Instantiate(prefab, parent) : new GameObject(troop.ToString());
            if (prefab == null)
            {
                instance.transform.SetParent(parent, false);
            }
            UISpriteAnimator animator = instance.GetComponentInChildren<UISpriteAnimator>() ?? instance.AddComponent<UISpriteAnimator>();
            return Async.MakePrecompleted(animator);
        }
    }

    // Named by the client in a using alias only.
    public interface ILogger
    {
    }

    [Serializable]
    public class SaveGameMetadata
    {
    }

}
