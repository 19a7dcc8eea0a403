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

    // Plain unit definition: its values are set by whoever creates it.
    public class UnitDefinition : IUnitDefinition
    {
        public UnitDefinition(int factionIndex, int unitIndex, string nameKeyNoPath, string languageKey)
        {
            FactionIndex = factionIndex;
            UnitIndex = unitIndex;
            NameKeyNoPath = nameKeyNoPath;
            NameKey = languageKey + "/" + nameKeyNoPath + "/Name";
        }

        public UnitDefinition(int factionIndex, int unitIndex, string nameKey, int goldCost)
        {
            FactionIndex = factionIndex;
            UnitIndex = unitIndex;
            NameKey = nameKey;
            NameKeyNoPath = nameKey.Substring(nameKey.LastIndexOf('/') + 1);
            Cost.Add(ResourceType.Gold, goldCost);
        }

        public string NameKey { get; }
        public string NameKeyNoPath { get; }
        public int FactionIndex { get; }
        public int UnitIndex { get; }
        public Cost Cost { get; set; } = new Cost();
        public TroopStats Stats { get; set; } = new TroopStats();

        public ContentProfileType ContentProfile { get; set; }

        public TooltipDescription GetTooltip(ILocalizationHandler localizationHandler)
        {
            return new TooltipDescription(localizationHandler.GetText(NameKey), string.Empty, FactionIndex);
        }
    }
}
