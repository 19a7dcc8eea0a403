/*
 * Builds the spells section of the codex and draws the chosen spell's page. Spells whose cost has
 * exactly one entry are grouped by that entry's essence type, one category per type; every other
 * spell goes into one final category. Within a category, spells are ordered by the amount of their
 * first cost entry. Categories are built in the constructor and rebuilt on language change, and
 * DrawContent keeps at most one content instance at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Spells
{
	public class SpellCodexProvider : ICodexProvider, IInitializable, IDisposable
	{
		private ISpellManifest _spellManifest;
		private DiContainer _container;
		public string NameKey => "Tutorial/CodexCategory/Spells";

		[Serializable]
		public class Settings
		{
			public SpellCodexContent ContentPrefab;
		}

		private Settings _settings;
		private List<CodexCategoryDefinition> _categoryDefinitions = new List<CodexCategoryDefinition>();
		private ILocalizationHandler _localizationHandler;
		private SpellCodexContent _currentContent;
		public SpellCodexProvider(ISpellManifest spellManifest, DiContainer container, Settings settings, ILocalizationHandler localizationHandler)
		{
			_spellManifest = spellManifest;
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

			_currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<SpellCodexContent>();
			_currentContent.SetDefinition((ISpellDefinition)contentDefinition.UniqueIdentifier);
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

			List<ISpellDefinition> spells = _spellManifest.GetAll();
			List<ISpellDefinition> allTriple = new List<ISpellDefinition>();
			// Single-essence spells per essence type; these categories are added in this
			// dictionary's enumeration order.
			Dictionary<EssenceType, List<ISpellDefinition>> singles = new Dictionary<EssenceType, List<ISpellDefinition>>();

			foreach (ISpellDefinition spell in spells)
			{
				// Exactly one cost entry marks a single-essence spell; any other count sends the
				// spell to the final group.
				if (spell.Cost.Count == 1)
				{
					var cc = spell.Cost.First();

					if (singles.ContainsKey(cc.Type))
					{
						singles[cc.Type].Add(spell);
					}
					else
					{
						singles.Add(cc.Type, new List<ISpellDefinition>() { spell });
					}
				}
				else
				{
					allTriple.Add(spell);
				}
			}

			foreach (var kvp in singles)
			{
				// The essence type's name is inserted into the title key; OrderBy is stable, so
				// spells with equal amounts keep manifest order.
				AddCategory(kvp.Value.OrderBy(x => x.Cost.First().Amount), $"Units/Types/{kvp.Key}");
			}

			// This group is ordered by the first cost entry alone, whatever its essence type.
			AddCategory(allTriple.OrderBy(x => x.Cost.First().Amount), $"Spells/Spellbook/DoubleEssenceTitle");
		}

		private void AddCategory(IEnumerable<ISpellDefinition> spells, string name)
		{
			CodexCategoryDefinition category = new CodexCategoryDefinition();
			category.SectionNameKey = name;

			foreach (var spell in spells)
			{
				// Section and entry names stay localization keys here, whereas the skill and
				// research providers store localized text.
				CodexCategoryContentDefinition content = new CodexCategoryContentDefinition()
				{
					NameKey = spell.NameKey,
					UniqueIdentifier = spell
				};

				category.ContentDefinitions.Add(content);
			}

			// Empty groups add no category; with no multi-entry-cost spells there is no final
			// category.
			if (category.ContentDefinitions.Count > 0)
			{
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
