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
    public class WielderCodexProvider : ICodexProvider, IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public WielderCodexContent ContentPrefab;
        }

        private readonly IWielderLookup _wielderLookup;
        private readonly IFactionLookup _factionLookup;
        private readonly IClientSettings _clientSettings;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly DiContainer _container;
        private readonly Settings _settings;

        private readonly List<CodexCategoryDefinition> _categoryDefinitions = new List<CodexCategoryDefinition>();
        private WielderCodexContent _currentContent;

        public string NameKey => "Tutorial/CodexCategory/Wielders";

        public WielderCodexProvider(IWielderLookup wielderLookup, IFactionLookup factionLookup, IClientSettings clientSettings, ILocalizationHandler localizationHandler, DiContainer container, Settings settings)
        {
            _wielderLookup = wielderLookup;
            _factionLookup = factionLookup;
            _clientSettings = clientSettings;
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
        /// Rebuilt on language change, because the entries are sorted by their localized names.
        /// </summary>
        private void GenerateCategoryDefinitions()
        {
            _categoryDefinitions.Clear();

            for (int factionIndex = 0; factionIndex < _factionLookup.FactionCount; factionIndex++)
            {
                var faction = _factionLookup.GetFaction(factionIndex);
                if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(faction.ContentProfile))
                {
                    continue;
                }

                var category = new CodexCategoryDefinition { SectionNameKey = faction.NameKey };
                foreach (ICommanderDefinition wielder in _wielderLookup.GetByFaction(factionIndex).OrderBy(x => _localizationHandler.GetText(x.NameKey)))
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
                    _categoryDefinitions.Add(category);
                }
            }
        }

        public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
        {
            Clear();

            _currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<WielderCodexContent>();
            _currentContent.SetDefinition((ICommanderDefinition)contentDefinition.UniqueIdentifier);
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
