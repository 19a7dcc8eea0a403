// Stand-in for the game's rewards and penalties: what a trigger or event grants or takes (resources, troops, bacterias), resolved to plain entries.
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.Rewards
{
    // One possible outcome of a reward: what it grants.
    public class RewardOption
    {
        public List<Resource> Resources = new List<Resource>();
        public List<TroopReference> Troops = new List<TroopReference>();
        public List<BacteriaDefinitionReference> Bacterias = new List<BacteriaDefinitionReference>();
    }

    // A reward: one of its options is granted, picked with the event's seed.
    public class RewardDefinition
    {
        public List<RewardOption> Options = new List<RewardOption>();
    }

    // A granted reward, as one line.
    public class RuntimeRewardDataContainer
    {
        public Resource Resource;
        public TroopReference? Troop;
        public BacteriaDefinitionReference Bacteria;

        public string GetLocalized(IBacteriaOwner owner, IJsonSerializer serializer, ILocalizationHandler localization, IFactionLookup factionLookup,
            IArmyFactory armyFactory, IBacteriaLookup bacteriaLookup, IArtifactLookup artifactLookup, ISkillLookup skillLookup, IClientAdventureFacade adventureFacade)
        {
            if (Resource != null)
            {
                return Resource.ToLocalizedString(localization);
            }
            if (Troop.HasValue)
            {
                TroopReference troop = Troop.Value;
                string name = factionLookup.GetUnit(troop)?.NameKey;
                return troop.Size + " " + (name == null ? troop.ToString() : localization.GetText(name));
            }
            if (Bacteria != null)
            {
                return bacteriaLookup.GetDetails(Bacteria.BacteriaType, Bacteria.DurationType, Bacteria.DurationLength).GetBacteriaDescription(localization);
            }
            return string.Empty;
        }
    }

    public static class RuntimeRewardUtilities
    {
        // The entries of the option the seed picks (one line per resource, troop and bacteria).
        public static List<RuntimeRewardDataContainer> GetRewardData(RewardDefinition reward, int seed, int optionIndex = -1)
        {
            var result = new List<RuntimeRewardDataContainer>();
            if (reward == null || reward.Options.Count == 0)
            {
                return result;
            }
            int index = optionIndex >= 0 ? optionIndex : new System.Random(seed).Next(reward.Options.Count);
            RewardOption option = reward.Options[index % reward.Options.Count];
            result.AddRange(option.Resources.Select(x => new RuntimeRewardDataContainer { Resource = x }));
            result.AddRange(option.Troops.Select(x => new RuntimeRewardDataContainer { Troop = x }));
            result.AddRange(option.Bacterias.Select(x => new RuntimeRewardDataContainer { Bacteria = x }));
            return result;
        }
    }
}

namespace SongsOfConquest.Common.Penalties
{
    // A penalty: the resources and troops it takes.
    public class PenaltyDefinition
    {
        public List<Resource> Resources = new List<Resource>();
        public List<TroopReference> Troops = new List<TroopReference>();
    }

    // A penalty taken, as one line.
    public class RuntimePenaltyDataContainer
    {
        public Resource Resource;
        public TroopReference? Troop;

        public string GetLocalized(ILocalizationHandler localization, IFactionLookup factionLookup, IClientAdventureFacade adventureFacade)
        {
            if (Resource != null)
            {
                return "-" + Resource.ToLocalizedString(localization);
            }
            if (Troop.HasValue)
            {
                TroopReference troop = Troop.Value;
                string name = factionLookup.GetUnit(troop)?.NameKey;
                return "-" + troop.Size + " " + (name == null ? troop.ToString() : localization.GetText(name));
            }
            return string.Empty;
        }
    }

    public static class RuntimePenaltyUtilities
    {
        public static List<RuntimePenaltyDataContainer> GetPenaltyData(PenaltyDefinition penalty, int seed)
        {
            var result = new List<RuntimePenaltyDataContainer>();
            if (penalty == null)
            {
                return result;
            }
            result.AddRange(penalty.Resources.Select(x => new RuntimePenaltyDataContainer { Resource = x }));
            result.AddRange(penalty.Troops.Select(x => new RuntimePenaltyDataContainer { Troop = x }));
            return result;
        }
    }
}
