// Stand-in for the game's bacterias (lasting effects): their kinds, durations, modifiers, details and the bacteria lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Bacterias
{
    public enum BacteriaTypes
    {
        MoveCommanderBacteria,
        SeaOfGoldTileEffect,
    }

    public static class BacteriaTypesExtensions
    {
        public static string GetLocalizationNameKey(this BacteriaTypes type)
        {
            return "Bacterias/" + type + "/Name";
        }
    }

    public enum BacteriaDurationType
    {
        None,
        Permanent,
        BeforeDate,
    }

    public enum BacteriaOwnerType
    {
        Team,
        Commander,
        Troop,
        MapEntity,
    }

    public enum BacteriaModifierType
    {
        CommanderAttackPower,
        CommanderDefensePower,
        CommanderMovement,
        CommanderSpellDamagePower,
        CommanderView,
        TroopAttackOriginalValueModifier,
        TroopAttackPercentModifier,
        TroopAttackPerTroopChaosModifier,
        TroopDefenseOriginalValueModifier,
        TroopEssencePerTroopDestructionMod,
        TroopArcanaConversion,
        TroopChaosConversion,
        TroopCreationConversion,
        TroopDestructionConversion,
        TroopOrderConversion,
        EssenceArcanaPerTroopArcanaGainedMod,
        EssenceChaosPerTroopChaosGainedMod,
        EssenceCreationPerTroopCreationMod,
        EssenceDestructionPerTroopDestructionMod,
        EssenceOrderPerTroopOrderGainedMod,
        BattleModifierSummonModifier,
        GrowthSummonModifier,
        PuritySummonModifier,
        SpeedSummonModifier,
        WealthSummonModifier,
    }

    public enum BacteriaOwnerStatus
    {
        GarrisonOwner,
    }

    public enum BacteriaPropagationFilterType
    {
        Troop,
    }

    public enum BacteriaModifierApplicationType
    {
        Addition,
    }

    public enum GenericBacteriaCustomEffect
    {
        None,
        ApplyAbilityToTargetCount,
    }

    // How long a bacteria lasts.
    [Serializable]
    public class BacteriaDuration
    {
        public BacteriaDurationType Type;
        public int Duration;

        public BacteriaDuration(BacteriaDurationType type, int duration)
        {
            Type = type;
            Duration = duration;
        }

        public string GetLocalizedDuration(ILocalizationHandler loc)
        {
            return Type == BacteriaDurationType.BeforeDate ? loc.GetText("Bacterias/Duration/BeforeDate", Duration) : string.Empty;
        }
    }

    // A bacteria kind with a duration, as definitions list them.
    [Serializable]
    public class BacteriaDefinitionReference
    {
        public BacteriaTypes BacteriaType;
        public BacteriaDurationType DurationType;
        public int DurationLength;

        public BacteriaDuration GetDuration()
        {
            return new BacteriaDuration(DurationType, DurationLength);
        }
    }

    // A bacteria applied to an owner.
    [Serializable]
    public class BacteriaReference
    {
        public int Id;
        public BacteriaTypes BacteriaType;
        public BacteriaDuration Duration = new BacteriaDuration(BacteriaDurationType.Permanent, 0);
    }

    public class BacteriaPropagationFilter
    {
        public BacteriaPropagationFilterType FilterType;
        public TroopReference Troop;
        public int Status;
    }

    public class BacteriaModifier
    {
        public BacteriaModifierType Type;
        public int AmountToAdd;
    }

    public class BacteriaModifierData
    {
        public BacteriaModifierType Type;
        public BacteriaModifierApplicationType ApplicationType;
        public int AmountToAdd;
        public List<BacteriaPropagationFilter> Filters = new List<BacteriaPropagationFilter>();

        public TooltipDescription GetTooltip(ILocalizationHandler loc, IFactionLookup factionLookup)
        {
            return BacteriaModifierExtensions.GetTooltip(loc, factionLookup, Type, AmountToAdd, ApplicationType, Filters);
        }
    }

    public class BacteriaCustomEffectData
    {
        public GenericBacteriaCustomEffect CustomEffect;
        public int SecondaryCustomEffectValue;
    }

    // What a bacteria kind does: its modifiers, income and custom effect.
    public class BacteriaInformation
    {
        public BacteriaTypes Type;
        public List<BacteriaModifierData> ModifierData = new List<BacteriaModifierData>();
        public Income Income;
        public BacteriaCustomEffectData CustomEffectData = new BacteriaCustomEffectData();
    }

    public class BacteriaCasterInformation
    {
        public int ScalingLevel;
        public int SpellDamagePowerPercent;
    }

    // The tooltip of one bacteria: its name and duration.
    public class BacteriaDetails : IDetails
    {
        public BacteriaTypes Type;
        public BacteriaDuration Duration;
        public BacteriaCasterInformation Caster;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public string GetBacteriaDescription(ILocalizationHandler loc, bool includeName = true, bool includeDuration = true)
        {
            var parts = new List<string>();
            if (includeName)
            {
                parts.Add(loc.GetText(Type.GetLocalizationNameKey()));
            }
            parts.Add(loc.GetText("Bacterias/" + Type + "/Description"));
            if (includeDuration && Duration != null)
            {
                parts.Add(Duration.GetLocalizedDuration(loc));
            }
            return string.Join("\n", parts.Where(x => !string.IsNullOrEmpty(x)));
        }

        public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
        {
            drawer.AddText(GetBacteriaDescription(loc));
        }
    }

    public static class DetailUtilities
    {
        public static string GetBacteriaDescription(BacteriaDetails details, ILocalizationHandler loc, bool includeName = true, bool includeDuration = true)
        {
            return details.GetBacteriaDescription(loc, includeName, includeDuration);
        }

        public static string GetBacteriaDescriptions(IEnumerable<BacteriaDetails> details, ILocalizationHandler loc, bool includeName = true)
        {
            return string.Join("\n", details.Select(x => x.GetBacteriaDescription(loc, includeName)));
        }
    }

    public static class BacteriaModifierExtensions
    {
        public static TooltipDescription GetTooltip(this ILocalizationHandler loc, IFactionLookup factionLookup, BacteriaModifierType type, int amount,
            BacteriaModifierApplicationType applicationType, IEnumerable<BacteriaPropagationFilter> filters)
        {
            return new TooltipDescription(loc.GetText("Bacterias/Modifiers/" + type, amount));
        }

        // One line per modifier: its type and amount.
        public static List<string> GetModifierTracesFromModifiers(this List<BacteriaModifier> modifiers, ILocalizationHandler loc, IFactionLookup factionLookup,
            Func<int, BacteriaOwnerType, int, BacteriaReference> getBacteria)
        {
            return modifiers.Select(x => loc.GetText("Bacterias/Modifiers/" + x.Type, x.AmountToAdd)).ToList();
        }
    }

    public interface IBacteriaLookup
    {
        BacteriaInformation GetInformation(BacteriaTypes type);
        BacteriaDetails GetDetails(BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation caster = null);
        IEnumerable<BacteriaTypes> GetEnumStartingWith(string prefix);
    }

    // The bacteria kinds known to the game: empty until something adds to it.
    public class BacteriaLookup : IBacteriaLookup
    {
        private readonly Dictionary<BacteriaTypes, BacteriaInformation> _information = new Dictionary<BacteriaTypes, BacteriaInformation>();

        public void Add(BacteriaInformation information)
        {
            _information[information.Type] = information;
        }

        public BacteriaInformation GetInformation(BacteriaTypes type)
        {
            _information.TryGetValue(type, out BacteriaInformation information);
            return information ?? new BacteriaInformation { Type = type };
        }

        public BacteriaDetails GetDetails(BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation caster = null)
        {
            return new BacteriaDetails { Type = type, Duration = new BacteriaDuration(durationType, durationLength), Caster = caster };
        }

        public IEnumerable<BacteriaTypes> GetEnumStartingWith(string prefix)
        {
            return Enum.GetValues(typeof(BacteriaTypes)).Cast<BacteriaTypes>()
                .Where(x => x.ToString().StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace SongsOfConquest.Common
{
    // An owner type stands for the state interface of its owners.
    public static class BacteriaOwnerTypeExtensions
    {
        public static bool IsAssignableFrom(this Type type, Bacterias.BacteriaOwnerType ownerType)
        {
            switch (ownerType)
            {
                case Bacterias.BacteriaOwnerType.Team:
                    return type.IsAssignableFrom(typeof(Gamestate.ITeamState));
                case Bacterias.BacteriaOwnerType.Commander:
                    return type.IsAssignableFrom(typeof(Gamestate.ICommanderState));
                case Bacterias.BacteriaOwnerType.Troop:
                    return type.IsAssignableFrom(typeof(Gamestate.ITroopState));
                default:
                    return type.IsAssignableFrom(typeof(Entities.IMapEntity));
            }
        }
    }
}
