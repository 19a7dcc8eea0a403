/*
 * Supplies the tutorial category of the codex. It filters the tutorial manifest for the current
 * input mode, gamepad type and platform, then groups the remaining entries into one section per
 * TutorialCategory value. When an entry is selected, it instantiates a content prefab through the
 * DI container for that entry. The entry object itself travels as the content definition's
 * UniqueIdentifier and is cast back in DrawContent. Only one content page exists at a time,
 * because DrawContent and Clear both destroy the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Codex category listing the tutorials marked for the codex, one section per tutorial
    /// category. The list follows the current input mode, gamepad and platform, so it is built
    /// again each time the tab opens.
    /// </summary>
    public class TutorialCodexProvider : ICodexProvider
    {
        [Serializable]
        public class Settings
        {
            public TutorialCodexContent ContentPrefab;
        }

        private readonly ITutorialManifest _tutorialManifest;
        private readonly IInputManager _inputManager;
        private readonly PlatformInformation _platformInformation;
        private readonly DiContainer _container;
        private readonly Settings _settings;

        /// <summary>
        /// The single page currently shown, or null; this provider creates it and destroys it in
        /// Clear.
        /// </summary>
        private TutorialCodexContent _currentContent;

        public string NameKey => "Tutorial/CodexCategory/Tutorials";

        public TutorialCodexProvider(ITutorialManifest tutorialManifest, IInputManager inputManager, PlatformInformation platformInformation, DiContainer container, Settings settings)
        {
            _tutorialManifest = tutorialManifest;
            _inputManager = inputManager;
            _platformInformation = platformInformation;
            _container = container;
            _settings = settings;
        }

        public List<CodexCategoryDefinition> GetCategoryDefinitions()
        {
            // Read once so the manifest query and the filter below use the same mode.
            InputMode inputMode = _inputManager.CurrentInputMode;
            // Tutorials made only for the other input mode are left out, as the tutorial manager
            // never shows them either.
            List<ITutorialEntry> entries = _tutorialManifest
                .GetAll(inputMode, _inputManager.CurrentGamepadType, _platformInformation.Platform)
                .Where(x => x.ShouldBeShownInCodex && x.ShowForInputModes.Contains(inputMode))
                .ToList();

            var categories = new List<CodexCategoryDefinition>();
            // Sections follow Enum.GetValues order, ascending by underlying value; an entry whose
            // category matches no enum value never appears.
            foreach (TutorialCategory category in Enum.GetValues(typeof(TutorialCategory)))
            {
                // The section title key is built from the enum member's name, so a member named X
                // gives Tutorial/Category/X.
                var definition = new CodexCategoryDefinition { SectionNameKey = $"Tutorial/Category/{category}" };
                foreach (ITutorialEntry entry in entries.Where(x => x.Category == category))
                {
                    definition.ContentDefinitions.Add(new CodexCategoryContentDefinition
                    {
                        NameKey = entry.Header,
                        UniqueIdentifier = entry
                    });
                }

                // Categories with no matching entries get no section.
                if (definition.ContentDefinitions.Count > 0)
                {
                    categories.Add(definition);
                }
            }

            return categories;
        }

        public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
        {
            // Destroys any previous page first, so a new page never stacks on an old one.
            Clear();

            // Instantiating through the container lets the prefab's components receive injections.
            _currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<TutorialCodexContent>();
            // UniqueIdentifier must hold the ITutorialEntry placed there by
            // GetCategoryDefinitions; any other object makes this cast throw an
            // InvalidCastException.
            _currentContent.SetEntry((ITutorialEntry)contentDefinition.UniqueIdentifier);
        }

        public void Clear()
        {
            if (_currentContent != null)
            {
                // Unity defers Destroy to the end of the frame, so the field is cleared at once to
                // keep the dying page from being reused.
                UnityEngine.Object.Destroy(_currentContent.gameObject);
                _currentContent = null;
            }
        }
    }
}
