/*
 * Shows live debug statistics for one non-neutral team picked from a dropdown: AI mode, battle
 * counts, dwelling growth stats, stockpiled resources and per-resource income. Initialize fills
 * the dropdown and the parallel _teams list, preselects the first current team, subscribes to
 * changes and runs a first Refresh. Tick counts a timer down and calls Refresh when it reaches
 * zero, and Refresh rearms that timer. Refresh reads battle, dwelling, resource and income values
 * only while AdventureDebugContainer.ServerInstance is set; otherwise it updates only the AI mode
 * text and parks the timer at a long delay. Dispose removes the dropdown handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using TMPro;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
	public class AiTeamInfoWindow : IInitializable, IDisposable, ITickable
	{
		[Serializable]
		public class Settings
		{
			public UITextMeshDropdown TeamsDropdown;
			public UITextMesh GamePhaseText;
			public UITextMesh AiDifficultyText;
			public UITextMesh NumberOfBattlesText;
			public UITextMesh NumberOfBattlesWonText;
			public UITextMesh NumberOfBattlesLostText;
			public UITextMesh AllDwellingIncreaseText;
			public UITextMesh SmallDwellingIncreaseText;
			public UITextMesh MediumDwellingIncreaseText;
			public UITextMesh LargeDwellingIncreaseText;
			public UITextMesh ResourcesTextGold;
			public UITextMesh ResourcesTextWood;
			public UITextMesh ResourcesTextStone;
			public UITextMesh ResourcesTextAncientAmber;
			public UITextMesh ResourcesTextGlimmerweave;
			public UITextMesh ResourcesTextCelestialOre;
			public UITextMesh IncomeTextGold;
			public UITextMesh IncomeTextWood;
			public UITextMesh IncomeTextStone;
			public UITextMesh IncomeTextAncientAmber;
			public UITextMesh IncomeTextGlimmerweave;
			public UITextMesh IncomeTextCelestialOre;

			/// <summary>
			/// Turned into an interval in the constructor: 5 refreshes per second gives 1 / 5 = 0.2
			/// s between timed refreshes.
			/// </summary>
			public float RefreshesPerSecond = 5.0f;
		}

		private Settings _settings;
		private IClientAdventureFacade _adventureFacade;
		private IPlatformNameManager _platformNameManager;
		private float _refreshTimeInSeconds;
		private float _refreshTimer;
		/// <summary>
		/// Maps a dropdown option index to a team id; filled in the same order as the options, so
		/// both stay aligned.
		/// </summary>
		private List<int> _teams = new List<int>();

		public AiTeamInfoWindow(Settings settings, IClientAdventureFacade adventureFacade, IPlatformNameManager platformNameManager)
		{
			_settings = settings;
			_adventureFacade = adventureFacade;
			_platformNameManager = platformNameManager;
			_refreshTimeInSeconds = 1.0f / _settings.RefreshesPerSecond;
			// A long first delay; Initialize calls Refresh, which replaces it with the real
			// interval or keeps the long wait.
			_refreshTimer = 100.0f;
		}

		public void Initialize()
		{
			List<UITextMeshDropdown.Option> options = new List<UITextMeshDropdown.Option>();

			foreach (ITeamState team in _adventureFacade.Teams.All)
			{
				if (!team.GetIsNeutral())
				{
					options.Add(new UITextMeshDropdown.Option($"{team.Id}. {_platformNameManager.GetName(team)}", ""));
					_teams.Add(team.Id);
				}
			}

			_settings.TeamsDropdown.SetDropdownOptions(options);

			// First() throws on an empty CurrentTeams sequence; if the current team is not in the
			// list (for example a neutral team), IndexOf gives -1 and option 0 is selected
			// instead.
			int currentIndex = _teams.IndexOf(_adventureFacade.Teams.CurrentTeams.First().Id);
			_settings.TeamsDropdown.DropdownValue = currentIndex >= 0 ? currentIndex : 0;
			_settings.TeamsDropdown.OnDropdownValueChanged += HandleDropdownChanged;

			Refresh();
		}

		public void Dispose()
		{
			_settings.TeamsDropdown.OnDropdownValueChanged -= HandleDropdownChanged;
		}

		private void Refresh()
		{
			// The value taken from _teams is a team id, not a list position, and is passed to
			// Teams.Get; this indexing needs at least one non-neutral team in the list.
			int teamIndex = _teams[_settings.TeamsDropdown.DropdownValue];
			ITeamState team = _adventureFacade.Teams.Get(teamIndex);

			if (team != null)
			{
				_settings.AiDifficultyText.Text = team.AiMode.ToString();

				// Without a server debug instance the detailed stats are skipped and the timer
				// waits 100 s before trying again.
				if (AdventureDebugContainer.ServerInstance != null)
				{
					AdventureDebugContainer container = AdventureDebugContainer.ServerInstance;

					// The game phase is not read here; the field always shows "N/A".
					_settings.GamePhaseText.Text = "N/A";

					UpdateBattleStats(container, team);
					UpdateDwellings(container, team);
					UpdateResources(container, team);
					UpdateIncome(container, team);

					// If Teams.Get returns null, neither branch runs and the timer is not rearmed;
					// once it is below zero Tick stops, so only a dropdown change refreshes again.
					_refreshTimer = _refreshTimeInSeconds;
				}
				else
				{
					_refreshTimer = 100.0f;
				}
			}
		}

		private void UpdateDwellings(AdventureDebugContainer container, ITeamState teamState)
		{
			// Each dwelling increase is the current GetValue() of the team's stat, written as a
			// plain number.
			_settings.AllDwellingIncreaseText.Text = teamState.Stats.AllDwellingIncrease.GetValue().ToString();
			_settings.SmallDwellingIncreaseText.Text = teamState.Stats.SmallDwellingIncrease.GetValue().ToString();
			_settings.MediumDwellingIncreaseText.Text = teamState.Stats.MediumDwellingIncrease.GetValue().ToString();
			_settings.LargeDwellingIncreaseText.Text = teamState.Stats.LargeDwellingIncrease.GetValue().ToString();
		}

		private void UpdateBattleStats(AdventureDebugContainer container, ITeamState teamState)
		{
			_settings.NumberOfBattlesText.Text = teamState.Statistics.GetTotalNumberOfBattles().ToString();
			_settings.NumberOfBattlesWonText.Text = teamState.Statistics.GetTotalNumberOfBattlesWon().ToString();
			_settings.NumberOfBattlesLostText.Text = teamState.Statistics.GetTotalNumberOfBattlesLost().ToString();
		}

		private void UpdateIncome(AdventureDebugContainer container, ITeamState teamState)
		{
			// Income comes from the facade per team id and resource type, while stockpiles below
			// are read straight from the team state.
			_settings.IncomeTextGold.Text = (_adventureFacade.Teams.GetIncome(teamState.Id, ResourceType.Gold).Amount).ToString();
			_settings.IncomeTextWood.Text = (_adventureFacade.Teams.GetIncome(teamState.Id, ResourceType.Wood).Amount).ToString();
			_settings.IncomeTextStone.Text = (_adventureFacade.Teams.GetIncome(teamState.Id, ResourceType.Stone).Amount).ToString();
			_settings.IncomeTextAncientAmber.Text = (_adventureFacade.Teams.GetIncome(teamState.Id, ResourceType.AncientAmber).Amount).ToString();
			_settings.IncomeTextGlimmerweave.Text = (_adventureFacade.Teams.GetIncome(teamState.Id, ResourceType.Glimmerweave).Amount).ToString();
			_settings.IncomeTextCelestialOre.Text = (_adventureFacade.Teams.GetIncome(teamState.Id, ResourceType.CelestialOre).Amount).ToString();
		}

		private void UpdateResources(AdventureDebugContainer container, ITeamState teamState)
		{
			_settings.ResourcesTextGold.Text = teamState.Resources.Gold.Amount.ToString();
			_settings.ResourcesTextWood.Text = teamState.Resources.Wood.Amount.ToString();
			_settings.ResourcesTextStone.Text = teamState.Resources.Stone.Amount.ToString();
			_settings.ResourcesTextAncientAmber.Text = teamState.Resources.AncientAmber.Amount.ToString();
			_settings.ResourcesTextGlimmerweave.Text = teamState.Resources.Glimmerweave.Amount.ToString();
			_settings.ResourcesTextCelestialOre.Text = teamState.Resources.CelestialOre.Amount.ToString();
		}

		private void HandleDropdownChanged()
		{
			Refresh();
		}

		public void Tick()
		{
			// A negative timer means the countdown is stopped. Example at 5 refreshes per second
			// and about 60 fps: 0.2 s less about 0.0167 s per frame reaches zero after about 12
			// frames.
			if (_refreshTimer >= 0.0f)
			{
				_refreshTimer -= Time.deltaTime;

				if (_refreshTimer <= 0.0f)
				{
					Refresh();
				}
			}
		}
	}
}
