/*
 * Fills a codex page for one building blueprint. It sets the name and description through the
 * localization handler and the portrait sprite. It then adds a section for every research category
 * offered by the building's research-buying action providers.
 */
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Buildings
{
    /// <summary>
    /// Page of one building: name, portrait, description and the research it sells, one section
    /// per research category.
    /// </summary>
    public class BuildingCodexContent : CodexContentPage
    {
        [SerializeField] private UIImage _portrait;

        public void SetDefinition(IMapEntityBlueprint blueprint)
        {
            ClearSections();

            _header.Text = _localizationHandler.GetText(blueprint.NameKey);
            _description.Text = _localizationHandler.GetText(blueprint.DescriptionKey);
            _portrait.Sprite = blueprint.Portrait;

            // A building without action providers stops here and gets no research sections.
            if (!blueprint.TryGetComponentBlueprint(out ActionProviderComponent actionProviders))
            {
                return;
            }

            foreach (ResearchCategory category in actionProviders.ActionProviders.OfType<BuyResearchActionProvider>().SelectMany(x => x.Categories))
            {
                // The section body lists the category's stack names one per line, so stacks A and
                // B give "A\nB". A category with no stacks gets an empty body but is still added.
                string stacks = string.Join("\n", category.Stacks.Select(x => _localizationHandler.GetText(x.NameKey)));
                AddSection(_localizationHandler.GetText(category.LocalizationKey), stacks);
            }
        }
    }
}
