/*
 * Builds the unit codex: one category per faction listing its units, plus a detail view for a
 * chosen unit. Definitions are generated in the constructor. Once Initialize has subscribed, they
 * are rebuilt on every language change, because entry names hold already-localized text.
 * DrawContent instantiates the configured prefab through the container under the given parent,
 * replacing any earlier content, and Clear removes it.
 */
using System;
using System.Collections.Generic;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Menu;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Units
{

    public class UnitCodexProvider : ICodexProvider, IInitializable, IDisposable
    {
        /// <summary>
        /// The same list instance is cleared and refilled on each rebuild, so a caller holding the
        /// result of GetCategoryDefinitions sees the rebuilt contents.
        /// </summary>
        private List<CodexCategoryDefinition> _categoryDefinitions = new();
        public string NameKey => "Tutorial/CodexCategory/Units";

        private IFactionLookup _factionLookup;
        private DiContainer _container;
        private Settings _settings;
        private ILocalizationHandler _localizationHandler;
        private IGameConfig _gameConfig;
        private IClientSettings _clientSettings;
        
        public UnitCodexProvider(IFactionLookup factionLookup, DiContainer container, Settings settings, ILocalizationHandler localizationHandler, IGameConfig gameConfig, IClientSettings clientSettings)
        {
            _factionLookup = factionLookup;
            _container = container;
            _settings = settings;
            _localizationHandler = localizationHandler;
            _gameConfig = gameConfig;
            _clientSettings = clientSettings;

            GenerateCategoryDefinitions();
        }

        public List<CodexCategoryDefinition> GetCategoryDefinitions()
        {
            return _categoryDefinitions;
        }

        private UnitCodexContent _currentContent;

        public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
        {
            DestroyCurrentContent();
            
            // Instantiating through the container injects the new content's dependencies, and the
            // prefab needs a UnitCodexContent component.
            _currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<UnitCodexContent>();

            // UniqueIdentifier is a TroopReference created in GenerateCategoryDefinitions, so the
            // cast holds for entries from this provider.
            _currentContent.SetDefinition((TroopReference)contentDefinition.UniqueIdentifier);
        }

        public void Clear()
        {
            DestroyCurrentContent();
        }
        
        private void DestroyCurrentContent()
        {
            if (_currentContent != null)
            {
                GameObject.Destroy(_currentContent.gameObject);
                _currentContent = null;
            }
        }

        private void GenerateCategoryDefinitions()
        {
            bool CheckContentProfile(IUnitDefinition definition)
            {
                return _clientSettings.Debug.ContentProfile.IsIncludedInProfile(definition.ContentProfile);
            }

            _categoryDefinitions.Clear();
            void SetupForFaction(int factionIndex)
            {
                var faction = _factionLookup.GetFaction(factionIndex);
                var category = new CodexCategoryDefinition();
                category.SectionNameKey = faction.NameKey;
                for (var unitIndex = 0; unitIndex < faction.UnitCount; unitIndex++)
                {
                    var unitEntry = faction.GetUnit(unitIndex);
                    // A unit whose base form is outside the active debug content profile is
                    // dropped entirely, even if its upgrades would be included.
                    if (CheckContentProfile(unitEntry.Vanilla) == false)
                    {
                        continue;
                    }
                    // Names are joined with slashes in upgrade order. For example, base "Archer"
                    // with an included upgrade "Marksman" and an excluded super upgrade gives
                    // "Archer/Marksman".
                    var nameBuilder = $"{_localizationHandler.GetText($"{faction.LanguageKey}/{unitEntry.Vanilla.NameKeyNoPath}/Name")}";
                    if (unitEntry.Upgraded != null && 
                        CheckContentProfile(unitEntry.Upgraded))
                    {
                        nameBuilder = $"{nameBuilder}/{_localizationHandler.GetText($"{faction.LanguageKey}/{unitEntry.Upgraded.NameKeyNoPath}/Name")}";
                    }
                    if (unitEntry.SuperUpgraded != null && 
                        CheckContentProfile(unitEntry.SuperUpgraded))
                    {
                        nameBuilder = $"{nameBuilder}/{_localizationHandler.GetText($"{faction.LanguageKey}/{unitEntry.SuperUpgraded.NameKeyNoPath}/Name")}";
                    }
                    // Each entry points at the unit slot's base troop (TroopUpgradeType.None),
                    // while its name covers every included form.
                    var unitDefinition = new CodexCategoryContentDefinition()
                    {
                        NameKey = nameBuilder,
                        UniqueIdentifier = new TroopReference(factionIndex, unitIndex, TroopUpgradeType.None)
                    };
                    category.ContentDefinitions.Add(unitDefinition);
                }

                // Factions with no included units get no category.
                if (category.ContentDefinitions.Count > 0)
                {
                    _categoryDefinitions.Add(category);
                }
            }

            // Index 0 is skipped here and added last, only when the codex.showNeutralTroops config
            // value is true. The neutral category, if present, therefore follows all faction
            // categories.
            for (var factionIndex = 1; factionIndex < _factionLookup.FactionCount; factionIndex++)
            {
                SetupForFaction(factionIndex);
            }

            if (_gameConfig.TryGetValue<bool>("codex.showNeutralTroops"))
            {
                SetupForFaction(0); // Neutral troops
            }
        }

        public void Initialize()
        {
            _localizationHandler.OnLanguageChanged += HandleLanguageChanged;
        }

        /// <summary>
        /// A rebuild also re-reads the content profile and the config flag, not just the localized
        /// names.
        /// </summary>
        private void HandleLanguageChanged()
        {
            GenerateCategoryDefinitions();
        }

        public void Dispose()
        {
            _localizationHandler.OnLanguageChanged -= HandleLanguageChanged;
        }

        [Serializable]
        public class Settings
        {
            public UnitCodexContent ContentPrefab;
        }
    }
}
