using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Spells
{
    /// <summary>
    /// Page of one spell: its name, icon, description and essence cost.
    /// </summary>
    public class SpellCodexContent : CodexContentPage
    {
        [SerializeField] private UIImage _icon;

        public void SetDefinition(ISpellDefinition definition)
        {
            ClearSections();

            _header.Text = _localizationHandler.GetText(definition.NameKey);
            _description.Text = _localizationHandler.GetText(definition.DescriptionKey);
            _icon.Sprite = definition.Icon;

            // One line per essence, named with the same keys as the codex sections, e.g. "2 Order".
            string cost = string.Join("\n", definition.Cost.Select(x => $"{x.Amount} {_localizationHandler.GetText($"Units/Types/{x.Type}")}"));
            AddSection(_localizationHandler.GetText("Tutorial/Codex/Units/Cost"), cost);
        }
    }
}
