// Stand-in for the unit definition contract: what the game reads from the definition of a troop's unit.
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Gamestate.Unit
{
    public interface IUnitDefinition
    {
        string NameKey { get; }
        string NameKeyNoPath { get; }
        int FactionIndex { get; }
        int UnitIndex { get; }
        Cost Cost { get; }
        TroopStats Stats { get; }
        ContentProfileType ContentProfile { get; }
        TooltipDescription GetTooltip(ILocalizationHandler localizationHandler);
    }
    // A unit's definition as the content would give it: the values set by whoever adds the unit.
    public class UnitDefinition : IUnitDefinition
    {
        public UnitDefinition(int factionIndex, int unitIndex, string nameKey, int goldCost)
        {
            FactionIndex = factionIndex;
            UnitIndex = unitIndex;
            NameKey = nameKey;
            Cost.Add(ResourceType.Gold, goldCost);
        }

        public string NameKey { get; }
        public string NameKeyNoPath => NameKey.Substring(NameKey.LastIndexOf('/') + 1);
        public int FactionIndex { get; }
        public int UnitIndex { get; }
        public Cost Cost { get; } = new Cost();
        public TroopStats Stats { get; } = new TroopStats();
        public ContentProfileType ContentProfile { get; set; }

        public TooltipDescription GetTooltip(ILocalizationHandler localizationHandler)
        {
            return new TooltipDescription(localizationHandler.GetText(NameKey), string.Empty, FactionIndex);
        }
    }
}
