/*
 * Fills one research codex page: header, description and icon, then a category line, then per tier
 * a run of pooled info sections closed by a spacer. Both pools parent their objects under
 * _infoSectionParent and are built in the inject method, so SetDefinition needs injection to be
 * finished first. Each SetDefinition call despawns everything spawned for the previous page before
 * spawning the new page.
 */
using System.Linq;
using System.Text;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Research
{
	public class ResearchCodexContent : MonoBehaviour
	{
		[SerializeField] private UITextMesh _header;
		[SerializeField] private UITextMesh _description;
		[SerializeField] private UIImage _icon;
		[SerializeField] private ResearchCodexContentInfoSection _infoSectionPrefab;
		[SerializeField] private CodexSpacer _spacerPrefab;
		[SerializeField] private Transform _infoSectionParent;
		[SerializeField] private Transform _spacer;
		[Inject] private ILocalizationHandler _localizationHandler;
		[Inject] private DiContainer _container;
		[Inject] private IFactionLookup _factionLookup;
		[Inject] private IBacteriaLookup _bacteriaLookup;
		private SimpleGameObjectPool<ResearchCodexContentInfoSection> _infoSectionPool;
		private SimpleGameObjectPool<CodexSpacer> _spacerPool;

		/// <summary>
		/// Zenject runs inject methods after field injection, so _container and the serialized
		/// prefabs are already set when the pools are built.
		/// </summary>
		[Inject]
		public void Initialize()
		{
			_infoSectionPool = new SimpleGameObjectPool<ResearchCodexContentInfoSection>(_infoSectionPrefab, _infoSectionParent, _container);
			_spacerPool = new SimpleGameObjectPool<CodexSpacer>(_spacerPrefab, _infoSectionParent, _container);
		}

		public void SetDefinition(CodexResearchContentData researchContentData)
		{
			// Info sections and spacers spawned in earlier calls are despawned here.
			_infoSectionPool.DespawnAll();
			_spacerPool.DespawnAll();

			_header.Text = _localizationHandler.GetText(researchContentData.Stack.NameKey);
			_description.Text = _localizationHandler.GetText(researchContentData.Stack.DescriptionKey);
			_icon.Sprite = researchContentData.Stack.Icon;

			// The first section holds the category name as body with an empty header, so Set hides
			// its header and background.
			_infoSectionPool.Spawn().Set(string.Empty, _localizationHandler.GetText(researchContentData.Category.LocalizationKey));

			// Tiers display one-based: the definition at index 0 is passed as level 0 and titled
			// as tier 1.
			for (int i = 0; i < researchContentData.Stack.Definitions.Count; i++)
			{
				var def = researchContentData.Stack.Definitions[i];
				AddResearchTierSection(def, i);
			}

			// Moves the serialized spacer after its siblings so that it stays at the end once the
			// sections are spawned.
			_spacer.SetAsLastSibling();
		}

		public void AddResearchTierSection(ResearchDefinition researchDefinition, int level)
		{
			// Tier title in orange with an empty body, so Set hides the description text of this
			// section.
			_infoSectionPool.Spawn().Set(_localizationHandler.GetText("Tutorial/Codex/Research/Tier", level + 1).ColorOrange(), string.Empty);

			foreach(var bacteriaDef in researchDefinition.Bacterias)
			{
				BacteriaInformation bacteriaInfo = _bacteriaLookup.GetInformation(bacteriaDef.BacteriaType);

				// Each modifier gets its own section, and the bacteria's duration text, when not
				// empty, follows it on a new line; a bacteria with two modifiers therefore shows
				// its duration twice.
				foreach(var mod in bacteriaInfo.ModifierData)
				{
					ResearchCodexContentInfoSection infoSection = _infoSectionPool.Spawn();
					string tooltipModifierDescription = mod.GetTooltip(_localizationHandler, _factionLookup).Text;
					string tooltipDurationDescription = bacteriaDef.GetDuration().GetLocalizedDuration(_localizationHandler);

					if (!string.IsNullOrEmpty(tooltipDurationDescription))
					{
						tooltipModifierDescription += "\n";
						tooltipModifierDescription += tooltipDurationDescription;
					}

					infoSection.Set(string.Empty, tooltipModifierDescription);
				}

				// Income and the details branch below exclude each other: a bacteria with income
				// never gets the details description.
				if (bacteriaInfo.Income != null)
				{
					var input = bacteriaInfo.Income;

					foreach (var resource in input.Resources)
					{
						_infoSectionPool.Spawn().Set(string.Empty, _localizationHandler.GetText("Tutorial/Codex/Research/Income") + " " + resource.ToLocalizedString(_localizationHandler));
					}

					foreach (var troopIncome in input.Troops)
					{
						// Troop income shows only the unit's localized name, without the Income
						// prefix used for resources.
						_infoSectionPool.Spawn().Set(string.Empty, _localizationHandler.GetText(_factionLookup.GetUnit(troopIncome.Reference).NameKey));
					}
				}
				else if (_bacteriaLookup.GetEnumStartingWith("research").Contains(bacteriaDef.BacteriaType))
				{
					// Reached only for bacteria with no income whose type is among those
					// GetEnumStartingWith returns for "research"; a null details result or an
					// empty description adds no section.
					var details = _bacteriaLookup.GetDetails(bacteriaDef.BacteriaType, bacteriaDef.DurationType, bacteriaDef.DurationLength);
				
					if (details != null)
					{
						string description = DetailUtilities.GetBacteriaDescription(details, _localizationHandler);

						if (!string.IsNullOrEmpty(description))
						{
							_infoSectionPool.Spawn().Set(string.Empty, description);
						}
					}
				}
			}

			var costInfoSection = _infoSectionPool.Spawn();
			StringBuilder builder = new StringBuilder();

			// AppendLine puts each cost on its own line, leaving a line break after the last one.
			foreach (var costEntry in researchDefinition.Requirements.Cost.SortedCostEntries)
			{
				builder.AppendLine(new Resource(costEntry.Type, costEntry.Amount).ToLocalizedString(_localizationHandler));
			}

			costInfoSection.Set(_localizationHandler.GetText("Tutorial/Codex/Units/Cost"), builder.ToString());

			// One spacer closes each tier, so a stack with three definitions ends up with three
			// spacers.
			_spacerPool.Spawn();
		}
	}
}
