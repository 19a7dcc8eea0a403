// Stand-in for the game's economy data: resource types, resource amounts and costs made of entries.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Common.Economy
{
    public enum ResourceType
    {
        Gold,
        Coin = Gold,
        Wood,
        Stone,
        AncientAmber,
        Glimmerweave,
        GlimmerWeave = Glimmerweave,
        CelestialOre,
        CelestialOrb = CelestialOre,
        Rune,
        Ore,
    }

    public enum IncomeSourceType
    {
    }

    // One source of a team's income and what it yields.
    public class IncomeRegistryEntry
    {
        public IncomeSourceType IncomeSourceType;
        public Cost Income = new Cost();
    }

    // An amount of one resource.
    [Serializable]
    public class Resource
    {
        public ResourceType Type;
        public int Amount;
        public int MaxAmount = int.MaxValue;

        public Resource(ResourceType type, int amount)
        {
            Type = type;
            Amount = amount;
        }

        public int GetMaxAmount()
        {
            return MaxAmount;
        }

        public string GetLocalizationKey()
        {
            return "Resources/" + Type;
        }

        // The amount, then the resource's icon and localized name as asked.
        public string ToLocalizedString(ILocalizationHandler localization, bool withIcon = false, bool withName = true)
        {
            string text = Amount.ToString();
            if (withIcon)
            {
                text += " <sprite name=\"" + Type + "\">";
            }
            if (withName)
            {
                text += " " + localization.GetText(GetLocalizationKey());
            }
            return text;
        }

        public override string ToString()
        {
            return Amount + " " + Type;
        }
    }

    // A price: one entry per resource type.
    [Serializable]
    public class Cost
    {
        [Serializable]
        public struct CostEntry
        {
            public ResourceType Type;
            public int Amount;

            public CostEntry(ResourceType type, int amount)
            {
                Type = type;
                Amount = amount;
            }
        }

        public List<CostEntry> CostEntries = new List<CostEntry>();

        public Cost()
        {
        }

        public Cost(IEnumerable<CostEntry> entries)
        {
            CostEntries.AddRange(entries.Select(x => new CostEntry(x.Type, x.Amount)));
        }

        // Gold first, then the others in resource order.
        public IEnumerable<CostEntry> SortedCostEntries => CostEntries.OrderBy(x => x.Type);

        public int GetAmount(ResourceType type)
        {
            return CostEntries.Where(x => x.Type == type).Sum(x => x.Amount);
        }

        public void Add(ResourceType type, int amount)
        {
            int index = CostEntries.FindIndex(x => x.Type == type);
            if (index < 0)
            {
                CostEntries.Add(new CostEntry(type, amount));
            }
            else
            {
                CostEntries[index] = new CostEntry(type, CostEntries[index].Amount + amount);
            }
        }

        public void Multiply(float factor)
        {
            for (int i = 0; i < CostEntries.Count; i++)
            {
                CostEntries[i] = new CostEntry(CostEntries[i].Type, Mathf.RoundToInt(CostEntries[i].Amount * factor));
            }
        }

        public override string ToString()
        {
            return string.Join(", ", CostEntries.Select(x => x.Amount + " " + x.Type));
        }
    }
}
