/*
 * Builds one codex category on screen. SetCategory writes the localized section title and spawns
 * one pooled button per content definition, in list order. Each button's click is forwarded
 * through OnClicked with the button and its definition. Click handlers added at spawn are removed
 * when the pool reports a despawn. A language change refreshes only the title, from the stored
 * category. Zenject must run Initialize to create the pool before SetCategory or Buttons is used.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Represents a single category section within the Codex UI. Displays a section title and
    /// a vertical list of clickable content buttons.
    /// </summary>
    public class CodexCategorySection : MonoBehaviour
    {
        [SerializeField]
        private UITextMesh _categoryText;
        [SerializeField]
        private CodexContentButton _buttonPrefab;
        [SerializeField]
        private Transform _buttonParent;

        [Inject]
        private DiContainer _container;
        [Inject]
        private ILocalizationHandler _localizationHandler;

        private SimpleGameObjectPool<CodexContentButton> _contentButtonPool;

        /// <summary>
        /// Kept so HandleLanguageChanged can re-read SectionNameKey; it stays null until
        /// SetCategory runs.
        /// </summary>
        private CodexCategoryDefinition _category;

        public Action<CodexContentButton, CodexCategoryContentDefinition> OnClicked { get; set; }

        public List<CodexContentButton> Buttons => _contentButtonPool.ActiveEntries;

        /// <summary>
        /// Populates this section from a CodexCategoryDefinition, spawning one button per content item.
        /// </summary>
        public void SetCategory(CodexCategoryDefinition category)
        {
            _category = category;
            _categoryText.Text = _localizationHandler.GetText(_category.SectionNameKey);

            // Removes the previous category's buttons before the new ones are spawned.
            _contentButtonPool.DespawnAll();

            foreach (var contentDefinition in category.ContentDefinitions)
            {
                CodexContentButton button = _contentButtonPool.Spawn();
                // Moving each button to the end makes the child order follow the
                // ContentDefinitions order.
                button.transform.SetAsLastSibling();
                button.Set(contentDefinition);
                // Paired with the removal in HandleButtonDespawned, so a button that is spawned
                // again does not forward one click twice.
                button.OnClicked += HandleButtonClicked;
            }
        }

        [Inject]
        public void Initialize()
        {
            _contentButtonPool = new SimpleGameObjectPool<CodexContentButton>(_buttonPrefab, _buttonParent, _container);
            _contentButtonPool.OnDespawned += HandleButtonDespawned;
            _localizationHandler.OnLanguageChanged += HandleLanguageChanged;
        }

        private void HandleLanguageChanged()
        {
            if (_category != null)
            {
                _categoryText.Text = _localizationHandler.GetText(_category.SectionNameKey);
            }
        }

        private void HandleButtonDespawned(CodexContentButton button)
        {
            button.OnClicked -= HandleButtonClicked;
        }

        private void OnDestroy()
        {
            if (_contentButtonPool != null)
            {
                // Despawning while still subscribed to OnDespawned lets each button's click
                // handler be removed before the pool is dropped.
                _contentButtonPool.DespawnAll();
                _contentButtonPool.OnDespawned -= HandleButtonDespawned;
                _contentButtonPool = null;
            }
            if (_localizationHandler != null)
            {
                _localizationHandler.OnLanguageChanged -= HandleLanguageChanged;
            }
        }

        private void HandleButtonClicked(CodexContentButton button, CodexCategoryContentDefinition contentDefinition)
        {
            OnClicked?.Invoke(button, contentDefinition);
        }
    }
}
