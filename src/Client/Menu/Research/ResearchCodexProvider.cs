/*
 * Builds the research section of the codex, one category per faction building that sells research
 * listing every stack it offers, and draws the chosen stack's page. GenerateCategoryDefinitions
 * first collects, for each faction building blueprint, the research categories of its
 * BuyResearchActionProvider entries, then emits categories grouped by faction index, drops empty
 * ones and sorts entries. It runs in the constructor and again on each language change, since
 * section and entry names are stored as localized text. DrawContent keeps at most one content
 * instance alive, destroying the previous one first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Research
{
	public class ResearchCodexProvider : ICodexProvider, IInitializable, IDisposable
	{
		private IFactionLookup _factionLookup;
		private Settings _settings;
		private DiContainer _container;
		private IMapEntityManifest _mapEntityManifest;
		private ILocalizationHandler _localizationHandler;
		private readonly IClientSettings _clientSettings;
		public string NameKey => "Tutorial/CodexCategory/Research";

		[Serializable]
		public class Settings
		{
			public ResearchCodexContent ContentPrefab;
		}

		private ResearchCodexContent _currentContent;
		private List<CodexCategoryDefinition> _categoryDefinitions = new List<CodexCategoryDefinition>();
		/// <summary>
		/// Per-building results of the first pass, cleared and rebuilt on each generation and read
		/// by the grouping pass.
		/// </summary>
		private List<ResearchCodexFactionBuildingData> _researchCodexFactionBuildingDatas = new List<ResearchCodexFactionBuildingData>();
		public ResearchCodexProvider(IMapEntityManifest mapEntityManifest, IFactionLookup factionLookup, DiContainer container, Settings settings, ILocalizationHandler localizationHandler, IClientSettings clientSettings)
		{
			_mapEntityManifest = mapEntityManifest;
			_factionLookup = factionLookup;
			_container = container;
			_settings = settings;
			_localizationHandler = localizationHandler;
			_clientSettings = clientSettings;

			// Categories exist from construction on; Initialize only adds regeneration on language
			// change.
			GenerateCategoryDefinitions();
		}

		private void GenerateCategoryDefinitions()
		{
			_categoryDefinitions.Clear();
			_researchCodexFactionBuildingDatas.Clear();

			// Only building blueprints with a FactionComponent count; a faction with several such
			// buildings gets one entry per building.
			var factionBuildings = _mapEntityManifest.GetAllBlueprints(MapEntityCategory.Building).Where(mapEntityBlueprint => mapEntityBlueprint.HasComponentBlueprint<FactionComponent>()).ToList();

			foreach (var building in factionBuildings)
			{
				var factionStartComponent = building.GetComponentBlueprint<FactionComponent>();
				int factionIndex = factionStartComponent.Faction.FactionIndex;
				var factionDefinition = _factionLookup.GetFaction(factionIndex);

				// Factions outside the active content profile are skipped here and again in the
				// grouping loop below.
				if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(factionDefinition.ContentProfile))
					continue;

				var available = GetAvailableResearch(building);
				_researchCodexFactionBuildingDatas.Add(new ResearchCodexFactionBuildingData(factionIndex, building.NameKey, available));
			}

			// Looping over faction indices orders categories by faction index, then by the
			// manifest order of the buildings; a building whose faction index is not in 0 to
			// FactionCount - 1 never yields a category.
			for (int i = 0; i < _factionLookup.FactionCount; i++)
			{
				var factionDefinition = _factionLookup.GetFaction(i);

				if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(factionDefinition.ContentProfile))
					continue;

				for (int j = 0; j < _researchCodexFactionBuildingDatas.Count; j++)
				{
					var researchCodexFactionBuildingData = _researchCodexFactionBuildingDatas[j];

					if (researchCodexFactionBuildingData.FactionIndex != i)
						continue;

					CodexCategoryDefinition category = new CodexCategoryDefinition();
					// The section name is final text: localized faction name, " - ", localized
					// building name.
					category.SectionNameKey = _localizationHandler.GetText(factionDefinition.NameKey) + " - " + _localizationHandler.GetText(researchCodexFactionBuildingData.MapEntityNameKey);

					foreach (ResearchCategory researchCategory in researchCodexFactionBuildingData.ResearchCategories)
					{
						foreach (ResearchStack stack in researchCategory.Stacks)
						{
							string stackName = _localizationHandler.GetText(stack.NameKey);

							// The stack is stored with its category so the drawn page can show the
							// category line.
							CodexCategoryContentDefinition content = new CodexCategoryContentDefinition()
							{
								NameKey = stackName,
								UniqueIdentifier = new CodexResearchContentData(stack, researchCategory)
							};

							category.ContentDefinitions.Add(content);
						}
					}

					_categoryDefinitions.Add(category);
				}
			}

			// Buildings offering no stacks leave empty categories, removed here; this assigns a
			// new list to the field.
			_categoryDefinitions = _categoryDefinitions.Where(x => x.ContentDefinitions.Count > 0).ToList();

			foreach (var categoryDefinition in _categoryDefinitions)
			{
				// Entries are sorted by the text GetText returns for each NameKey, using OrderBy's
				// default string comparison.
				categoryDefinition.ContentDefinitions = categoryDefinition.ContentDefinitions.OrderBy(x => _localizationHandler.GetText(x.NameKey)).ToList();
			}
		}

		private List<ResearchCategory> GetAvailableResearch(IMapEntityBlueprint blueprint)
		{
			// Flattens the categories of every BuyResearchActionProvider on the building, in
			// provider order, ignoring other providers.
			return blueprint.GetComponentBlueprint<ActionProviderComponent>().ActionProviders.Where(x => x is BuyResearchActionProvider).SelectMany(brap => ((BuyResearchActionProvider)brap).Categories).ToList();
		}

		public List<CodexCategoryDefinition> GetCategoryDefinitions()
		{
			// Returns the stored list itself, not a copy; each generation replaces the field with
			// a new filtered list.
			return _categoryDefinitions;
		}

		public void DrawContent(Transform contentParent, CodexCategoryContentDefinition contentDefinition)
		{
			DestroyCurrentContent();

			_currentContent = _container.InstantiatePrefab(_settings.ContentPrefab.gameObject, contentParent).GetComponent<ResearchCodexContent>();
			// The unboxing cast needs UniqueIdentifier to hold a CodexResearchContentData, which
			// every entry built above does.
			_currentContent.SetDefinition((CodexResearchContentData)contentDefinition.UniqueIdentifier);
		}

		public void Clear()
		{
			DestroyCurrentContent();
		}


		public void Initialize()
		{
			// Dispose removes this handler; while subscribed, the event keeps a reference to this
			// provider.
			_localizationHandler.OnLanguageChanged += HandleLanguageChanged;
		}

		public void Dispose()
		{
			_localizationHandler.OnLanguageChanged -= HandleLanguageChanged;
		}

		private void HandleLanguageChanged()
		{
			GenerateCategoryDefinitions();
		}

		private void DestroyCurrentContent()
		{
			// Unity's null check also treats an already destroyed component as null, so a
			// destroyed page is not destroyed twice.
			if (_currentContent != null)
			{
				UnityEngine.Object.Destroy(_currentContent.gameObject);
				_currentContent = null;
			}
		}
	}
}
