// Stand-in for the game's spells: spell definitions with their tiers, the spell kinds and targets, and the spell lookup.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common.Spells
{
    public enum SpellTypes
    {
        BurningFury,
        ChainLightning,
    }

    public enum SpellTargetType
    {
        None,
        Self,
        Global,
        Custom,
        Ally,
        Allies,
        Enemy,
        Enemies,
        EnemyAll,
        EnemySingle,
        Friendly,
        AdjacentEnemy,
        Adjacent8Enemy,
        Adjacent8EnemyLine,
        Local8EnemyUnbounded,
        AllWizards,
        Settlement,
        Troops,
        Retreat,
        TroopsInjuredFriendly,
        TroopsSelf,
        TroopsInjuredEnemy,
        TroopsEnemy,
        TroopsInjuredRangedEnemy,
        TroopsRangedEnemy,
        TroopsInjuredRangedFriendly,
        TroopsRangedFriendly,
        DefinedBacteriaType,
        SingleAlly,
        SingleAllyNoCommander,
        SingleEnemy,
        SingleEnemyNoCommander,
        RectangleLineAlliesOrEnemies,
        SelfCommander,
        AOE,
        AOEAlliesOrEnemiesCommanders,
        AOEEnemiesCommanders,
        EmptyTile,
        EnemyCommander,
        EnemyForwardSlash,
        EnemyReverseSlash,
        EnemyTargetCoordinates,
        EnemyVertically,
        FriendlyBandRange,
        FriendlyCommandant,
        FriendlyCommanderInRange,
        FriendlySingle,
        GroundAlly,
        GroundEnemy,
        MissionSpells,
        SelfCommanderOrFriendlyCommanderInRange,
        Hostile,
        HostileCommandant,
        RangedAlly,
        RangedEnemy,
        Target,
        Tile,
        TileOrItsInhabitant,
    }

    public enum SpellEffectType
    {
        None,
        Teleport,
    }

    public enum SpellTeleportDestination
    {
        Origin,
        Target,
    }

    // An essence price of a spell.
    public class EssenceCost
    {
        public EssenceType Type;
        public int Amount;

        public EssenceCost(EssenceType type, int amount)
        {
            Type = type;
            Amount = amount;
        }
    }

    public class SpellBacteria
    {
        public BacteriaTypes BacteriaType;
    }

    // One power level of a spell: what it targets and what it applies.
    public class SpellTier
    {
        public SpellTargetType Target;
        public SpellEffectType EffectType;
        public SpellTeleportDestination TeleportDestination;
        public BacteriaTypes TargetBacteriaType;
        public int BattleSpecialEffect;
        public List<SpellBacteria> Bacterias = new List<SpellBacteria>();
        public int AmountOfTargets = 1;
        public bool CastedInstantly;
        // The damage it deals to each troop it affects.
        public int Damage;

        public bool IsCastedInstantly()
        {
            return CastedInstantly;
        }
    }

    public interface ISpellDefinition
    {
        int Id { get; }
        string NameKey { get; }
        string DescriptionKey { get; }
        Sprite Icon { get; }
        List<EssenceCost> Cost { get; }
        List<SpellTier> Tiers { get; }
        int LowestAvailableTier { get; }
        SpellTier GetTier(int index);
        SpellTier GetHighestAvailableTier(ICommanderState commander);
    }

    // A plain spell definition: its values are set by whoever creates it.
    public class SpellDefinition : ISpellDefinition
    {
        public SpellDefinition(int id, string nameKey)
        {
            Id = id;
            NameKey = nameKey;
        }

        public int Id { get; }
        public string NameKey { get; }
        public string DescriptionKey { get; set; }
        public Sprite Icon { get; set; }
        public List<EssenceCost> Cost { get; } = new List<EssenceCost>();
        public List<SpellTier> Tiers { get; } = new List<SpellTier>();
        public int LowestAvailableTier { get; set; }

        public SpellTier GetTier(int index)
        {
            return Tiers[Mathf.Clamp(index, 0, Tiers.Count - 1)];
        }

        // Without spell-power rules here, the highest tier defined is the one available.
        public SpellTier GetHighestAvailableTier(ICommanderState commander)
        {
            return Tiers.LastOrDefault();
        }
    }

    public class SpellDetails : IDetails
    {
        public ISpellDefinition Definition;
        public int CurrentTier;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public string GetLocalizedTierDescription(int tier, Localization.ILocalizationHandler loc)
        {
            return loc.GetText("Spells/" + (SpellTypes)Definition.Id + "/Tier" + tier + "/Description");
        }

        public string GetLocalizedTierDurationDescription(int tier, Localization.ILocalizationHandler loc)
        {
            return loc.GetText("Spells/" + (SpellTypes)Definition.Id + "/Tier" + tier + "/Duration");
        }

        public void Draw(IDetailsDrawer drawer, Localization.ILocalizationHandler loc)
        {
            drawer.AddSpellHeader(loc.GetText(Definition.NameKey), CurrentTier.ToString());
            drawer.AddText(GetLocalizedTierDescription(CurrentTier, loc));
        }
    }

    public interface ISpellsLookup
    {
        List<ISpellDefinition> GetAllSpellDefinitions();
        ISpellDefinition GetSpellDefinition(SpellTypes type);
        ISpellDefinition GetSpellDefinition(int id);
        SpellDetails GetDetails(SpellTypes type, ICommanderState commander);
    }

    public interface ISpellManifest
    {
        List<ISpellDefinition> GetAll();
    }

    // The spells known to the game: empty until something adds to it.
    public class SpellManifest : ScriptableObject, ISpellManifest, ISpellsLookup
    {
        private readonly List<ISpellDefinition> _definitions = new List<ISpellDefinition>();

        public void Add(ISpellDefinition definition)
        {
            _definitions.Add(definition);
        }

        public List<ISpellDefinition> GetAll()
        {
            return _definitions.ToList();
        }

        public ISpellDefinition GetDefinition(ushort id)
        {
            return GetSpellDefinition(id);
        }

        public List<ISpellDefinition> GetAllSpellDefinitions()
        {
            return _definitions.ToList();
        }

        public ISpellDefinition GetSpellDefinition(SpellTypes type)
        {
            return GetSpellDefinition((int)type);
        }

        public ISpellDefinition GetSpellDefinition(int id)
        {
            return _definitions.FirstOrDefault(x => x.Id == id);
        }

        public SpellDetails GetDetails(SpellTypes type, ICommanderState commander)
        {
            ISpellDefinition definition = GetSpellDefinition(type);
            return new SpellDetails { Definition = definition, CurrentTier = definition == null ? 0 : definition.Tiers.Count };
        }
    }
}
