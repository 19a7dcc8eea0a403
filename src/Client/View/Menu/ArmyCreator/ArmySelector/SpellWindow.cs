/*
 * Shows every spell definition as a grid of pooled buttons, split into pages of ButtonsPerPage
 * entries, with a toggle that decides whether spells whose requirements are unmet are listed. The
 * constructor spawns the fixed set of buttons. Initialize subscribes to army, toggle and paging
 * events and builds one EvaluatedSpell per definition. ReevaluateAllSpells rebuilds the tooltips
 * and the page count, then resets to the first page. Refresh maps the buttons of the current page
 * onto list entries. Dispose returns the buttons to the pool and detaches every handler that
 * Initialize attached.
 */
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class SpellWindow : IInitializable, IDisposable
	{
		public class Settings
		{
			public IUITransform ButtonParent;
			public IUIToggle Toggle;
			public IUITextMesh HeaderText;
			public IUITextMesh PaginationText;
			public IUIButton PreviousButton;
			public IUIButton NextButton;
		}

		/// <summary>
		/// Cached per-spell result of the last evaluation; OriginalIndex is the spell's position in
		/// the lookup's list.
		/// </summary>
		private class EvaluatedSpell
		{
			public ISpellDefinition Spell;
			public bool RequirementsAreMet;
			public IDetails Tooltip;
			public int OriginalIndex;
		}

		/// <summary>
		/// Also the number of buttons spawned, because Refresh pages by _buttons.Count.
		/// </summary>
		private const int ButtonsPerPage = 15;

		private Settings _settings;
		private ArmyReferenceBuilder _armyReferenceBuilder;
		private ILocalizationHandler _localizationHandler;
		private ISpellsLookup _spellsLookup;
		private IWielderLookup _wielderLookup;
		private List<EvaluatedSpell> _allAvailableSpells;
		private List<ICastableButton> _buttons = new List<ICastableButton>();
		private IUIPool<ICastableButton> _buttonFactory;

		private int _currentPageIndex;
		/// <summary>
		/// Starts at 1 so the pagination text reads "1/1" even before any evaluation has run.
		/// </summary>
		private int _maxAmountOfPages = 1;

		[Inject]
		public SpellWindow(
			Settings settings,
			ArmyReferenceBuilder armyReferenceBuilder,
			ILocalizationHandler localizationHandler,
			IUIPool<ICastableButton> buttonFactory,
			ISpellsLookup spellsLookup,
			IWielderLookup wielderLookup
			)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_armyReferenceBuilder = armyReferenceBuilder ?? throw new ArgumentNullException(nameof(armyReferenceBuilder));
			_localizationHandler = localizationHandler ?? throw new ArgumentNullException(nameof(localizationHandler));
			_spellsLookup = spellsLookup ?? throw new ArgumentNullException(nameof(spellsLookup));
			_wielderLookup = wielderLookup ?? throw new ArgumentNullException(nameof(wielderLookup));
			_buttonFactory = buttonFactory ?? throw new ArgumentNullException(nameof(buttonFactory));
			
			_settings.HeaderText.Text = "ArmyCreator/SpellWindow/Header".Localize(_localizationHandler);
			// Clears whatever sits under the parent before spawning, so the only children left are
			// the pooled buttons.
			_settings.ButtonParent.DestroyAllChildren();
			for (int i = 0; i < ButtonsPerPage; i++)
			{
				var button = _buttonFactory.Spawn();
				_buttons.Add(button);
			}
		}

		public void Initialize()
		{
			_armyReferenceBuilder.OnChanged += ReevaluateAllSpells;

			// The toggle is reset before the handler is attached, so any change event raised by
			// this assignment reaches no handler.
			_settings.Toggle.ToggleValue = false;
			_settings.Toggle.OnToggleValueChanged += ReevaluateAllSpells;
			_settings.PreviousButton.OnClickedSelf += PreviousPage;
			_settings.NextButton.OnClickedSelf += NextPage;

			_allAvailableSpells = new List<EvaluatedSpell>();
			var allSpells = _spellsLookup.GetAllSpellDefinitions();
			for (int i = 0; i < allSpells.Count; i++)
			{
				_allAvailableSpells.Add(new EvaluatedSpell()
				{
					Spell = allSpells[i],
					RequirementsAreMet = false,
					Tooltip = null,
					OriginalIndex = i
				});
			}
			ReevaluateAllSpells();
		}

		private void ReevaluateAllSpells()
		{
			// A faction index below 1 is treated as "no faction chosen". Nothing is recomputed or
			// refreshed, so the buttons keep their previous state.
			if (_armyReferenceBuilder.GetFaction() < 1)
			{
				return;
			}

			var totalCount = 0;
			for (int i = 0; i < _allAvailableSpells.Count; i++)
			{
				var eval = _allAvailableSpells[i];
				eval.RequirementsAreMet = true;
				// The definition is looked up again by Id to get its name and description keys for
				// a plain-text tooltip.
				var spell = _spellsLookup.GetSpellDefinition((SpellTypes)eval.Spell.Id);
				eval.Tooltip = new PlainTextDetails()
				{
					TitleKey = spell.NameKey,
					TextKey = spell.DescriptionKey
				};
				// Counts the entries that will be listed: with the toggle off only those whose
				// requirements are met, with it on all of them.
				if (_settings.Toggle.ToggleValue == false && eval.RequirementsAreMet || _settings.Toggle.ToggleValue)
				{
					totalCount++;
				}
			}

			_currentPageIndex = 0;
			// For example, 31 listed spells give ceil(31/15) = 3 pages, and 0 spells still give 1
			// page.
			_maxAmountOfPages = Mathf.Max(1, Mathf.CeilToInt(totalCount / (float)ButtonsPerPage));
			Refresh();
		}

		private void PreviousPage(IUIButton button)
		{
			_currentPageIndex = Mathf.Max(_currentPageIndex - 1, 0);
			Refresh();
		}

		private void NextPage(IUIButton button)
		{
			_currentPageIndex = Mathf.Min(_currentPageIndex + 1, _maxAmountOfPages - 1);
			Refresh();
		}

		private void Refresh()
		{
			for (int i = 0; i < _buttons.Count; i++)
			{
				var button = _buttons[i];
				// Button i on page p shows entry i + p * 15, so button 4 on page 2 shows entry 34.
				var index = i + _currentPageIndex * _buttons.Count;

				if (index < _allAvailableSpells.Count)
				{
					var spellTuple = _allAvailableSpells[index];
					if (_settings.Toggle.ToggleValue == false && !spellTuple.RequirementsAreMet)
					{
						HideButton(button);
					}
					else
					{
						ShowButton(button, spellTuple.Spell.Icon, spellTuple.Tooltip, spellTuple.Spell);
						// This overrides the true set in ShowButton, so shown spells with unmet
						// requirements are visible but cannot be used.
						button.Interactable = spellTuple.RequirementsAreMet;
					}
				}
				else
				{
					HideButton(button);
				}
			}

			var key = "ArmyCreator/SpellWindow/ToggleIs" + (_settings.Toggle.ToggleValue ? "On" : "Off");
			_settings.Toggle.Tooltip = new TooltipDescription(key.Localize(_localizationHandler));
			_settings.PaginationText.Text = (_currentPageIndex + 1) + "/" + _maxAmountOfPages;
			// Next is disabled when there is only one page or when the current page is the last
			// one.
			_settings.NextButton.Interactable = _maxAmountOfPages > 1 && _currentPageIndex != _maxAmountOfPages - 1;
			_settings.PreviousButton.Interactable = _currentPageIndex > 0;
		}

		private void ShowButton(ICastableButton button, Sprite sprite, IDetails tooltip, ISpellDefinition spell)
		{
			button.Active = true;
			button.Sprite = sprite;
			button.Interactable = true;
			button.Alpha = 1; // So that hover fades always work
			button.SetDetails(tooltip);
		}

		private void HideButton(ICastableButton button)
		{
			button.Active = false;
			button.Sprite = null;
			button.Interactable = false;
			button.Alpha = 0; // So that hover fades always work
			button.Tooltip = null;
		}

		public void Dispose()
		{
			foreach (var button in _buttons)
			{
				// Buttons go back to the pool rather than being destroyed, because the pool owns
				// them.
				_buttonFactory.Despawn(button);
			}
			_buttons.Clear();

			_armyReferenceBuilder.OnChanged -= ReevaluateAllSpells;
			_settings.Toggle.OnToggleValueChanged -= ReevaluateAllSpells;
			_settings.PreviousButton.OnClickedSelf -= PreviousPage;
			_settings.NextButton.OnClickedSelf -= NextPage;

			// The list is null when Initialize never ran.
			if (_allAvailableSpells != null)
			{
				_allAvailableSpells.Clear();
				_allAvailableSpells = null;
			}
		}
	}

}
