// Stand-in for the game's army factory: builds an army (a commander and troops) of a faction within a gold budget.
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Army
{
    public interface IArmyFactory
    {
        ArmyReference Create(int treasuryCapacity, int factionIndex = -1);
    }

    // Picks a commander of the faction and buys its purchasable troops in turn until the gold runs out.
    public class ArmyFactory : IArmyFactory
    {
        private readonly IFactionLookup _factionLookup;
        private readonly IWielderLookup _wielderLookup;
        private readonly System.Random _random;

        public ArmyFactory(IFactionLookup factionLookup, IWielderLookup wielderLookup, int seed = 0)
        {
            _factionLookup = factionLookup;
            _wielderLookup = wielderLookup;
            _random = new System.Random(seed);
        }

        public int MaxTroopStacks { get; set; } = 7;

        public ArmyReference Create(int treasuryCapacity, int factionIndex = -1)
        {
            if (factionIndex < 0)
            {
                List<FactionTypes> playable = _factionLookup.GetPlayableFactions().ToList();
                factionIndex = playable.Count == 0 ? 0 : (int)playable[_random.Next(playable.Count)];
            }
            List<ICommanderDefinition> commanders = _wielderLookup.GetByFaction(factionIndex).ToList();
            var army = new ArmyReference
            {
                Faction = factionIndex,
                Commander = commanders.Count == 0 ? CommanderReference.Random : commanders[_random.Next(commanders.Count)].GetReference(),
            };
            var kinds = _factionLookup.GetPurchasableUnitsAsReferences(factionIndex)
                .Select(x => (kind: x, price: _factionLookup.GetBaseTroopCost(x).GetAmount(ResourceType.Gold)))
                .Where(x => x.price > 0)
                .Take(MaxTroopStacks)
                .ToList();
            var sizes = new int[kinds.Count];
            int gold = treasuryCapacity;
            bool bought = true;
            while (bought)
            {
                bought = false;
                for (int i = 0; i < kinds.Count; i++)
                {
                    if (kinds[i].price <= gold)
                    {
                        gold -= kinds[i].price;
                        sizes[i]++;
                        bought = true;
                    }
                }
            }
            army.Troops = kinds.Select((x, i) => new TroopReference(x.kind, sizes[i])).Where(x => x.Size > 0).ToArray();
            return army;
        }
    }
}
