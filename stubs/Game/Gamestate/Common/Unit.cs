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
}
