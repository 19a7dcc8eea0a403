/*
 * Builds the commander sheet's list of timed effects, grouped by effect type. UpdateSummary picks
 * a commander (the id given to SetOwner, else the current selection) and gathers the modifier data
 * of each timed, non-skill effect into _modifiers. It then clones one
 * CommanderSheetTempEffectEntry per type, with a row per modifier and a last row for the duration.
 * ClearSummary runs at the start of each update and empties _modifiers and _entries. Awake must
 * run before any update so the skill types are known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{

	public class CommanderSheetTempEffectSummary : MonoBehaviour
	{
		[SerializeField] 
		private CommanderSheetTempEffectEntry _entryPrefab;
		[SerializeField]
		private CommanderSheetModifierTabNavigation _tabNavigation;

		[Inject]
		private IFactionLookup _factionLookup;
		[Inject]
		private ILocalizationHandler _localizationHandler;
		[Inject]
		private IBacteriaLookup _bacteriaLookup;
		[Inject]
		private IClientAdventureFacade _facade;
		[Inject] 
		private ISelectionHandler _selectionHandler;

		private Dictionary<BacteriaTypes, List<CommanderSheetModifierData>> _modifiers = new Dictionary<BacteriaTypes, List<CommanderSheetModifierData>>();
		private List<CommanderSheetTempEffectEntry> _entries = new List<CommanderSheetTempEffectEntry>();
		/// <summary>
		/// -1 means no explicit owner, so UpdateSummary falls back to the selected commander.
		/// </summary>
		private int _ownerId = -1;
		private List<BacteriaTypes> _skillBacteriaTypes = new List<BacteriaTypes>();

		public void SetOwner(int commanderId)
		{
			_ownerId = commanderId;
			UpdateSummary();
		}
        
		private void Awake()
		{
			// Every enum value whose name starts with "skill", ignoring case, is left out of the
			// summary.
			_skillBacteriaTypes = GetEnumContaining("skill").ToList();
			
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
		}

		public void UpdateSummary()
		{
			ClearSummary();

			// With no owner and no selection, the summary stays empty and tab navigation is not
			// touched.
			if (_ownerId == -1 && _selectionHandler.SelectedCommander == null)
			{
				return;
			}

			// When this check fails, _modifiers stays empty, so no groups are built, but tab
			// navigation is still updated below.
			if (gameObject.activeInHierarchy && _facade.Teams.IsCurrentLocal)
			{
				var commanderState = _ownerId != -1 ? _facade.Commanders.Get(_ownerId) : _selectionHandler.SelectedCommander;
				
				if (commanderState == null)
				{
					return;
				}

				foreach (var bacteria in commanderState.Bacterias)
				{
					// Effects whose duration type is None are skipped, as are all skill types.
					if(bacteria.Duration.Type != BacteriaDurationType.None && !_skillBacteriaTypes.Contains(bacteria.BacteriaType))
					{
						var modifiers = _bacteriaLookup.GetInformation(bacteria.BacteriaType).ModifierData;

						foreach (var modifier in modifiers)
						{
							var summaryEntry = new CommanderSheetModifierData(modifier.ApplicationType, modifier.AmountToAdd,modifier.Filters);
							summaryEntry.ModifierType = modifier.Type;
							summaryEntry.BacteriaDuration = bacteria.Duration;
							
							// Several effects of the same type append to one list, so they share a
							// single header block.
							if (_modifiers.ContainsKey(bacteria.BacteriaType))
							{
								_modifiers[bacteria.BacteriaType].Add(summaryEntry);
							}
							else
							{
								_modifiers.Add(bacteria.BacteriaType, new List<CommanderSheetModifierData>());
								_modifiers[bacteria.BacteriaType].Add(summaryEntry);
							}

						}
					}
				}
			}
			
			
			foreach (var modifierGroup in _modifiers)
			{
				var entry =  Instantiate(_entryPrefab, transform);
				var localizationNameKey = modifierGroup.Key.GetLocalizationNameKey();
				entry.SetHeader(_localizationHandler.GetText(localizationNameKey));
				
				foreach (var modifier in modifierGroup.Value)
				{
					var description = _localizationHandler.GetTooltip(
					_factionLookup, 
					modifier.ModifierType,
					modifier.Amount,
					modifier.ApplicationType,
					modifier.Filters);
					
					entry.AddEntry(description.Text);
				}

				// The duration row uses the first modifier's duration. If two effects of one type
				// have different durations, only the first is shown.
				var bacteriaDuration = modifierGroup.Value.First().BacteriaDuration;
				entry.AddEntry(bacteriaDuration.GetLocalizedDuration(_localizationHandler).Color(new Color(0.46f,0.46f,0.43f)));
				entry.enabled = true;
				_entries.Add(entry);
			}

			if (_tabNavigation != null)
			{
				// Tab navigation is updated only while the temp-modifier container takes raycasts.
				// It gets true when no groups were built and false otherwise.
				if (_tabNavigation._tempModiferContainer.blocksRaycasts)
				{
					if (_modifiers.Count == 0)
					{
						_tabNavigation.UpdateTabNavigation(true);
						return;
					}

					_tabNavigation.UpdateTabNavigation(false);
				}
			} 
		}

		IEnumerable<BacteriaTypes> GetEnumContaining(string partOfEnum)
		{
			// Matches by prefix rather than substring, comparing names without regard to case.
			return Enum.GetValues(typeof(BacteriaTypes))
				.Cast<BacteriaTypes>()
				.Where(x => Enum.GetName(typeof(BacteriaTypes), x).StartsWith(partOfEnum, StringComparison.OrdinalIgnoreCase));
		}

		public void ClearSummary()
		{
			_modifiers.Clear();
			// Unity's Destroy takes effect at the end of the frame. The list is cleared so the
			// next update does not destroy the same objects again.
			foreach (var entry in _entries)
			{
				Destroy(entry.gameObject);
			}
			_entries.Clear();
		}
	}
}
