/*
 * Builds the buildings category of the codex from the map entity manifest, listing only building
 * blueprints that carry a faction component, grouped under their faction. Factions are walked by
 * index from zero to FactionCount minus one. A faction outside the debug content profile of the
 * client settings gets no section. Entries keep name keys, but their order inside a section
 * follows the localized names, so it depends on the current language and is redone when the base
 * class rebuilds on a language change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Buildings
{
    /// <summary>
    /// Codex category listing the faction buildings of the adventure map, one section per faction
    /// in faction index order, each sorted by localized name.
    /// </summary>
    public class BuildingCodexProvider : CodexContentProvider<BuildingCodexContent>
    {
        [Serializable]
        public class Settings
        {
            public BuildingCodexContent ContentPrefab;
        }

        private readonly IMapEntityManifest _mapEntityManifest;
        private readonly IFactionLookup _factionLookup;
        private readonly IClientSettings _clientSettings;

        public override string NameKey => "Tutorial/CodexCategory/Buildings";

        /// <summary>
        /// The installer hands over the research manifest along with the map entity manifest; a
        /// page reads a building's research from the building's own action providers, so the
        /// manifest is not kept.
        /// </summary>
        public BuildingCodexProvider(IMapEntityManifest mapEntityManifest, ResearchManifest researchManifest, IFactionLookup factionLookup, IClientSettings clientSettings, ILocalizationHandler localizationHandler, DiContainer container, Settings settings)
            : base(localizationHandler, container, settings.ContentPrefab)
        {
            // All three fields are set before GenerateCategoryDefinitions, which reads them while
            // the object is still being built.
            _mapEntityManifest = mapEntityManifest;
            _factionLookup = factionLookup;
            _clientSettings = clientSettings;

            GenerateCategoryDefinitions();
        }

        protected override void AddCategoryDefinitions(List<CodexCategoryDefinition> categories)
        {
            List<IMapEntityBlueprint> buildings = _mapEntityManifest.GetAllBlueprints(MapEntityCategory.Building)
                .Where(x => x.HasComponentBlueprint<FactionComponent>())
                .ToList();

            // A building whose faction index falls outside this range is never listed.
            for (int factionIndex = 0; factionIndex < _factionLookup.FactionCount; factionIndex++)
            {
                var faction = _factionLookup.GetFaction(factionIndex);
                if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(faction.ContentProfile))
                {
                    continue;
                }

                // The faction's name key is passed on unlocalized, as are the entry name keys
                // below.
                var category = new CodexCategoryDefinition { SectionNameKey = faction.NameKey };
                // Localization comes from the base class and is already set here, since the base
                // constructor ran before this one.
                foreach (IMapEntityBlueprint building in buildings
                             .Where(x => x.GetComponentBlueprint<FactionComponent>().Faction.FactionIndex == factionIndex)
                             .OrderBy(x => Localization.GetText(x.NameKey)))
                {
                    category.ContentDefinitions.Add(new CodexCategoryContentDefinition
                    {
                        NameKey = building.NameKey,
                        UniqueIdentifier = building
                    });
                }

                if (category.ContentDefinitions.Count > 0)
                {
                    categories.Add(category);
                }
            }
        }

        protected override void SetDefinition(BuildingCodexContent content, object uniqueIdentifier)
        {
            content.SetDefinition((IMapEntityBlueprint)uniqueIdentifier);
        }
    }
}
