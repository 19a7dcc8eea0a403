using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Unit;
using Zenject;

namespace SongsOfConquest.Client.Menu.Units
{
    /// <summary>
    /// Page of one unit line: a block per tier that the content profile includes, with the tier's
    /// description and its cost.
    /// </summary>
    public class UnitCodexContent : CodexContentPage
    {
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IClientSettings _clientSettings;

        /// <summary>
        /// The reference names the line by faction and unit index; its upgrade type is ignored,
        /// since every tier of the line is shown.
        /// </summary>
        public void SetDefinition(TroopReference reference)
        {
            ClearSections();

            var faction = _factionLookup.GetFaction(reference.FactionIndex);
            var unitEntry = faction.GetUnit(reference.UnitIndex);

            _header.Text = _localizationHandler.GetText(unitEntry.Vanilla.NameKey);
            _description.Text = _localizationHandler.GetText(faction.NameKey);

            foreach (IUnitDefinition unit in new IUnitDefinition[] { unitEntry.Vanilla, unitEntry.Upgraded, unitEntry.SuperUpgraded })
            {
                if (unit == null || !_clientSettings.Debug.ContentProfile.IsIncludedInProfile(unit.ContentProfile))
                {
                    continue;
                }

                AddSection(_localizationHandler.GetText(unit.NameKey).ColorOrange(), unit.GetTooltip(_localizationHandler).Text);

                // One line per resource, e.g. "100 Gold\n2 Wood".
                string cost = string.Join("\n", unit.Cost.SortedCostEntries.Select(x => new Resource(x.Type, x.Amount).ToLocalizedString(_localizationHandler)));
                AddSection(_localizationHandler.GetText("Tutorial/Codex/Units/Cost"), cost);
            }
        }
    }
}
