/*
 * Builds the artifact category of the codex. Available artifacts from the lookup are grouped into
 * one section per artifact slot, in the declaration order of the slot enum, and sorted by power
 * inside each section. The constructor builds the list once, and the base class rebuilds it on a
 * language change because each entry carries the already localized name. An entry keeps the
 * artifact definition itself as its identifier, and SetDefinition casts it back when a page is
 * drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Artifacts
{
    /// <summary>
    /// Codex category listing the available artifacts, one section per slot, weakest first. Each
    /// name is tinted with its power level colour.
    /// </summary>
    public class ArtifactCodexProvider : CodexContentProvider<ArtifactCodexContent>
    {
        [Serializable]
        public class Settings
        {
            public ArtifactCodexContent ContentPrefab;
        }

        private readonly IArtifactLookup _artifactLookup;

        public override string NameKey => "Tutorial/CodexCategory/Artifacts";

        public ArtifactCodexProvider(IArtifactLookup artifactLookup, ILocalizationHandler localizationHandler, DiContainer container, Settings settings)
            : base(localizationHandler, container, settings.ContentPrefab)
        {
            // Assigned before GenerateCategoryDefinitions runs, since AddCategoryDefinitions reads
            // it while the object is still being constructed.
            _artifactLookup = artifactLookup;

            GenerateCategoryDefinitions();
        }

        /// <summary>
        /// The entry names are already localized text, so a language change rebuilds them.
        /// </summary>
        protected override void AddCategoryDefinitions(List<CodexCategoryDefinition> categories)
        {
            List<IArtifactDataDefinition> artifacts = _artifactLookup.GetAll().Where(x => _artifactLookup.IsAvailable(x)).ToList();

            foreach (ArtifactSlot slot in Enum.GetValues(typeof(ArtifactSlot)))
            {
                // For a slot member named X the section key is Tutorial/Category/X.
                var category = new CodexCategoryDefinition { SectionNameKey = $"Tutorial/Category/{slot}" };
                // OrderBy is stable, so artifacts of equal Power keep the order GetAll gave them.
                foreach (IArtifactDataDefinition artifact in artifacts.Where(x => x.Slot == slot).OrderBy(x => x.Power))
                {
                    // The lookup takes the artifact type, which is made from the definition's
                    // numeric Id.
                    ArtifactTypes artifactType = (ArtifactTypes)artifact.Id;
                    category.ContentDefinitions.Add(new CodexCategoryContentDefinition
                    {
                        NameKey = _artifactLookup.GetLocalizedName(artifactType),
                        UniqueIdentifier = artifact,
                        HasContentColor = true,
                        ContentColor = _artifactLookup.GetPowerLevelColor(artifactType)
                    });
                }

                if (category.ContentDefinitions.Count > 0)
                {
                    categories.Add(category);
                }
            }
        }

        protected override void SetDefinition(ArtifactCodexContent content, object uniqueIdentifier)
        {
            content.SetDefinition((IArtifactDataDefinition)uniqueIdentifier);
        }
    }
}
