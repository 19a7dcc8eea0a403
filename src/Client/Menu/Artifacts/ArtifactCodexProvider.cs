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
    public class ArtifactCodexProvider : ICodexProvider, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public ArtifactCodexContent ContentPrefab;
        }

        private readonly IArtifactLookup _artifactLookup;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly DiContainer _container;
        private readonly Settings _settings;

        private readonly List<CodexCategoryDefinition> _categoryDefinitions = new List<CodexCategoryDefinition>();
        private ArtifactCodexContent _currentContent;

        public string NameKey => "Tutorial/CodexCategory/Artifacts";

        public ArtifactCodexProvider(IArtifactLookup artifactLookup, ILocalizationHandler localizationHandler, DiContainer container, Settings settings)
        {
            _artifactLookup = artifactLookup;
            _localizationHandler = localizationHandler;
            _container = container;
            _settings = settings;

            GenerateCategoryDefinitions();
        }

        public List<CodexCategoryDefinition> GetCategoryDefinitions()
        {
            return _categoryDefinitions;
        }

        /// <summary>
        /// The entry names are already localized text, so a language change rebuilds them.
        /// </summary>
        private void GenerateCategoryDefinitions()
        {
            _categoryDefinitions.Clear();

            List<IArtifactDataDefinition> artifacts = _artifactLookup.GetAll().Where(x => _artifactLookup.IsAvailable(x)).ToList();

            foreach (ArtifactSlot slot in Enum.GetValues(typeof(ArtifactSlot)))
            {
                var category = new CodexCategoryDefinition { SectionNameKey = $"Tutorial/Category/{slot}" };
                foreach (IArtifactDataDefinition artifact in artifacts.Where(x => x.Slot == slot).OrderBy(x => x.Power))
                {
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
                    _categoryDefinitions.Add(category);
                }
            }
        }

        public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
        {
            Clear();

            _currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<ArtifactCodexContent>();
            _currentContent.SetDefinition((IArtifactDataDefinition)contentDefinition.UniqueIdentifier);
        }

        public void Clear()
        {
            if (_currentContent != null)
            {
                UnityEngine.Object.Destroy(_currentContent.gameObject);
                _currentContent = null;
            }
        }

        public void Initialize()
        {
            _localizationHandler.OnLanguageChanged += GenerateCategoryDefinitions;
        }

        public void Dispose()
        {
            _localizationHandler.OnLanguageChanged -= GenerateCategoryDefinitions;
        }
    }
}
