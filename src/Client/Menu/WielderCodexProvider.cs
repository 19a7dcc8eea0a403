/*
 * Builds the wielder category for the shared CodexContentProvider base. For each faction allowed
 * by the debug content profile, it lists that faction's wielders. When one is picked, the base
 * instantiates the content page and hands it the wielder through SetDefinition. The category list
 * is generated once, in the constructor, after the lookups it reads are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Codex category listing the wielders, one section per faction in faction index order, each
    /// sorted by localized name.
    /// </summary>
    public class WielderCodexProvider : CodexContentProvider<WielderCodexContent>
    {
        [Serializable]
        public class Settings
        {
            public WielderCodexContent ContentPrefab;
        }

        private readonly IWielderLookup _wielderLookup;
        private readonly IFactionLookup _factionLookup;
        private readonly IClientSettings _clientSettings;

        public override string NameKey => "Tutorial/CodexCategory/Wielders";

        public WielderCodexProvider(IWielderLookup wielderLookup, IFactionLookup factionLookup, IClientSettings clientSettings, ILocalizationHandler localizationHandler, DiContainer container, Settings settings)
            : base(localizationHandler, container, settings.ContentPrefab)
        {
            _wielderLookup = wielderLookup;
            _factionLookup = factionLookup;
            _clientSettings = clientSettings;

            // Called last so that the three lookups above are already set when
            // AddCategoryDefinitions reads them.
            GenerateCategoryDefinitions();
        }

        /// <summary>
        /// Rebuilt on language change, because the entries are sorted by their localized names.
        /// </summary>
        protected override void AddCategoryDefinitions(List<CodexCategoryDefinition> categories)
        {
            for (int factionIndex = 0; factionIndex < _factionLookup.FactionCount; factionIndex++)
            {
                var faction = _factionLookup.GetFaction(factionIndex);
                // Factions whose content profile is outside the debug setting's profile are
                // skipped entirely, along with all their wielders.
                if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(faction.ContentProfile))
                {
                    continue;
                }

                var category = new CodexCategoryDefinition { SectionNameKey = faction.NameKey };
                // Sorting uses text in the current language, so the order differs between
                // languages; OrderBy is stable, so equal names keep lookup order.
                foreach (ICommanderDefinition wielder in _wielderLookup.GetByFaction(factionIndex).OrderBy(x => Localization.GetText(x.NameKey)))
                {
                    category.ContentDefinitions.Add(new CodexCategoryContentDefinition
                    {
                        NameKey = wielder.NameKey,
                        UniqueIdentifier = wielder
                    });
                }

                // Factions without wielders, such as the neutral one, get no section.
                if (category.ContentDefinitions.Count > 0)
                {
                    categories.Add(category);
                }
            }
        }

        protected override void SetDefinition(WielderCodexContent content, object uniqueIdentifier)
        {
            // The identifier is the ICommanderDefinition stored in AddCategoryDefinitions; the
            // cast throws for any other object.
            content.SetDefinition((ICommanderDefinition)uniqueIdentifier);
        }
    }
}
