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

    // One unit of a faction's roster, as the content defines it.
    public class UnitDefinition : IUnitDefinition
    {
        public string NameKey { get; set; }
        public string NameKeyNoPath { get; set; }
        public int FactionIndex { get; set; }
        public int UnitIndex { get; set; }
        public Cost Cost { get; set; }
        public TroopStats Stats { get; set; }
        public ContentProfileType ContentProfile { get; set; }

        public TooltipDescription GetTooltip(ILocalizationHandler localizationHandler)
        {
            return new TooltipDescription(localizationHandler.GetText(NameKey), string.Empty, FactionIndex);
        }
    }
}
