/*
 * Builds the skills section of the codex, one category per SkillVariant value holding that
 * variant's skills, and draws the chosen skill's page. Categories are built in the constructor and
 * rebuilt on each language change, because section titles are stored as localized text.
 * DrawContent keeps a single content instance, destroying the previous one before instantiating
 * the next through the container so it receives injection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Skills
{
	public class SkillCodexProvider : ICodexProvider, IInitializable, IDisposable
	{
		private ISkillLookup _skillLookup;
		private DiContainer _container;
		public string NameKey => "Tutorial/CodexCategory/Skills";

		[Serializable]
		public class Settings
		{
			public SkillCodexContent ContentPrefab;
		}

		private Settings _settings;
		private List<CodexCategoryDefinition> _categoryDefinitions = new List<CodexCategoryDefinition>();
		private ILocalizationHandler _localizationHandler;
		private SkillCodexContent _currentContent;
		public SkillCodexProvider(ISkillLookup skillLookup, DiContainer container, Settings settings, ILocalizationHandler localizationHandler)
		{
			_skillLookup = skillLookup;
			_container = container;
			_settings = settings;
			_localizationHandler = localizationHandler;

			GenerateCategoryDefinitions();
		}

		public List<CodexCategoryDefinition> GetCategoryDefinitions()
		{
			return _categoryDefinitions;
		}

		public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
		{
			DestroyCurrentContent();

			_currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<SkillCodexContent>();
			// The cast needs UniqueIdentifier to be an ISkillDefinition, which AddCategory always
			// stores.
			_currentContent.SetDefinition((ISkillDefinition)contentDefinition.UniqueIdentifier);
		}

		public void Clear()
		{
			DestroyCurrentContent();
		}

		private void DestroyCurrentContent()
		{
			if (_currentContent != null)
			{
				UnityEngine.Object.Destroy(_currentContent.gameObject);
				_currentContent = null;
			}
		}

		private void GenerateCategoryDefinitions()
		{
			_categoryDefinitions.Clear();

			// Categories follow the declaration order of the SkillVariant values.
			SkillVariant[] variants = (SkillVariant[])Enum.GetValues(typeof(SkillVariant));

			foreach (var variant in variants)
			{
				// The variant's enum name is inserted into the title key, which is localized here
				// rather than at display time.
				AddCategory(_skillLookup.AllSkills.Where(x => x.Variant == variant), _localizationHandler.GetText($"Tutorial/Category/{variant}"));
			}
		}

		private void AddCategory(IEnumerable<ISkillDefinition> skills, string name)
		{
			CodexCategoryDefinition category = new CodexCategoryDefinition();
			category.SectionNameKey = name;

			foreach (var skill in skills)
			{
				// The entry name key comes from the skill's Id cast to SkillTypes, and the skill
				// definition itself is kept for the cast in DrawContent.
				CodexCategoryContentDefinition content = new CodexCategoryContentDefinition()
				{
					NameKey = SkillReferenceUtility.GetLocalizationNameKey(new SkillReference((SkillTypes)skill.Id)),
					UniqueIdentifier = skill
				};

				category.ContentDefinitions.Add(content);
			}

			// A variant without skills adds no category.
			if (category.ContentDefinitions.Count > 0)
			{
				// Ordinal comparison of the localized names sorts by character code, so uppercase
				// letters sort before lowercase ones.
				category.ContentDefinitions.Sort((a, b) => string.Compare(_localizationHandler.GetText(a.NameKey), _localizationHandler.GetText(b.NameKey), StringComparison.Ordinal));
				_categoryDefinitions.Add(category);
			}
		}

		public void Initialize()
		{
			_localizationHandler.OnLanguageChanged += HandleLanguageChanged;
		}

		private void HandleLanguageChanged()
		{
			GenerateCategoryDefinitions();
		}

		public void Dispose()
		{
			_localizationHandler.OnLanguageChanged -= HandleLanguageChanged;
		}
	}
}
