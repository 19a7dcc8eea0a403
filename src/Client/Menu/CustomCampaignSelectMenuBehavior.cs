/*
 * Builds the custom campaign entries once, in Initialize, from the campaign manifest, and wires
 * the back button. The manifest and the state handler are optional injections. Without a manifest,
 * or without an entry prefab in the settings, the list stays empty while the back button still
 * works. Clicking an entry hands the state handler, which may be null, the menu system and the
 * campaign to CampaignSelectMenu.HandleCampaignClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    // The list of custom campaigns: one entry per custom campaign of the manifest; its button
    // starts the campaign, and the back button returns to the campaign menu.
    public class CustomCampaignSelectMenuBehavior : IInitializable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public CustomCampaignEntry EntryPrefab;
            public Transform EntryParent;
            public UIButton BackButton;
        }

        private readonly Settings _settings;
        private readonly DiContainer _container;
        private readonly IMenuSystem _menuSystem;
        private readonly ILocalizationHandler _localization;
        private readonly ICampaignManifest _manifest;
        private readonly ICampaignStateHandler _stateHandler;
        private readonly List<CustomCampaignEntry> _entries = new List<CustomCampaignEntry>();

        public CustomCampaignSelectMenuBehavior(Settings settings, DiContainer container, IMenuSystem menuSystem, ILocalizationHandler localization,
            [InjectOptional] ICampaignManifest manifest, [InjectOptional] ICampaignStateHandler stateHandler)
        {
            _settings = settings;
            _container = container;
            _menuSystem = menuSystem;
            _localization = localization;
            _manifest = manifest;
            _stateHandler = stateHandler;
        }

        /// <summary>
        /// Read-only view of the entries made in Initialize; it is empty before Initialize runs.
        /// </summary>
        public IReadOnlyList<CustomCampaignEntry> Entries => _entries;

        public void Initialize()
        {
            if (_settings.BackButton != null)
            {
                _settings.BackButton.OnClicked += HandleBack;
            }

            if (_manifest == null || _settings.EntryPrefab == null)
            {
                return;
            }

            // Identifiers whose campaign lookup gives null are skipped, as are campaigns of any
            // type other than Custom.
            foreach (ICampaignDefinition campaign in _manifest.GetAllCampaignIdentifiers().Select(_manifest.GetCampaign)
                         .Where(campaign => campaign != null && campaign.Type == CampaignType.Custom))
            {
                CustomCampaignEntry entry = _container.InstantiatePrefab(_settings.EntryPrefab.gameObject, _settings.EntryParent)
                    .GetComponent<CustomCampaignEntry>();
                // Title and Description hold localization keys. The entry fields get the localized
                // text, fixed at the language in use when this runs.
                entry.title = _localization.GetText(campaign.Title);
                entry.description = _localization.GetText(campaign.Description);
                entry.button = _localization.GetText("Campaign/Custom/Button");
                // Each lambda captures its own copy, so every entry starts the campaign it was
                // made for.
                ICampaignDefinition chosen = campaign;
                entry.onClicked = () => CampaignSelectMenu.HandleCampaignClicked(_stateHandler, _menuSystem, chosen);
                _entries.Add(entry);
            }
        }

        public void Dispose()
        {
            if (_settings.BackButton != null)
            {
                _settings.BackButton.OnClicked -= HandleBack;
            }

            _entries.Clear();
        }

        private void HandleBack()
        {
            _menuSystem.SceneLoader.Load(MainMenuSceneType.Campaign);
        }
    }
}
