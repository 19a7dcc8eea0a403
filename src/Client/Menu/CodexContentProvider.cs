/*
 * Base for codex categories: a derived class fills the section list and turns an entry's
 * identifier into a page. The list is rebuilt in place, so the reference handed out by
 * GetCategoryDefinitions always shows the latest sections. At most one page exists per provider.
 * DrawContent destroys the previous page before instantiating the prefab through the container,
 * which lets the page receive its injections.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// A codex category whose entries are localized text: it lists them again on a language
    /// change, and draws one content page at a time from the prefab.
    /// </summary>
    public abstract class CodexContentProvider<TContent> : ICodexProvider, IInitializable, IDisposable where TContent : Component
    {
        private readonly ILocalizationHandler _localizationHandler;
        private readonly DiContainer _container;
        private readonly TContent _contentPrefab;

        private readonly List<CodexCategoryDefinition> _categoryDefinitions = new List<CodexCategoryDefinition>();
        private TContent _currentContent;

        /// <summary>
        /// The base constructor does not build the list, because the fields a derived
        /// AddCategoryDefinitions reads are assigned only after it returns. Derived constructors
        /// call GenerateCategoryDefinitions themselves.
        /// </summary>
        protected CodexContentProvider(ILocalizationHandler localizationHandler, DiContainer container, TContent contentPrefab)
        {
            _localizationHandler = localizationHandler;
            _container = container;
            _contentPrefab = contentPrefab;
        }

        public abstract string NameKey { get; }

        protected ILocalizationHandler Localization => _localizationHandler;

        public List<CodexCategoryDefinition> GetCategoryDefinitions()
        {
            return _categoryDefinitions;
        }

        protected void GenerateCategoryDefinitions()
        {
            _categoryDefinitions.Clear();
            AddCategoryDefinitions(_categoryDefinitions);
        }

        /// <summary>
        /// Adds the sections of the category; a section without entries is not added.
        /// </summary>
        protected abstract void AddCategoryDefinitions(List<CodexCategoryDefinition> categories);

        protected abstract void SetDefinition(TContent content, object uniqueIdentifier);

        public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
        {
            Clear();

            _currentContent = _container.InstantiatePrefab(_contentPrefab.gameObject, contentParent).GetComponent<TContent>();
            SetDefinition(_currentContent, contentDefinition.UniqueIdentifier);
        }

        public void Clear()
        {
            // Unity's overloaded comparison also treats a page already destroyed along with its
            // parent as null, so it is not destroyed twice.
            if (_currentContent != null)
            {
                UnityEngine.Object.Destroy(_currentContent.gameObject);
                _currentContent = null;
            }
        }

        /// <summary>
        /// Between Initialize and Dispose, every language change rebuilds the list.
        /// </summary>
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
