/*
 * Lists the towns and castles owned by a team chosen from a dropdown, one AiTownInfoEntry row
 * each, plus a count of that team's enabled build sites. Team data comes from the server facade;
 * only the preselected current team comes from the client facade. Initialize builds the dropdown
 * and _teams list and does a first Refresh; Tick repeats Refresh on a timer that Refresh rearms.
 * Rows are created through the DiContainer when more towns exist than rows, are never destroyed,
 * and unused rows are hidden. Rows are matched to towns by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Entities.Buildings;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Ai;
using SongsOfConquest.Server.Gamestate;
using TMPro;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Debug
{
	public class AiTownInfoWindow : IInitializable, IDisposable, ITickable
	{
		[Serializable]
		public class Settings
		{
			public float RefreshesPerSecond = 2.0f;

			public UITextMeshDropdown TeamsDropdown;

			public AiTownInfoEntry TownEntryPrefab;
			public UITransform TownEntryParent;

			public UITextMesh UnbuiltBuildSitesText;

			/// <summary>
			/// Grows as needed and is reused across refreshes and team changes; rows past the town
			/// count are kept but hidden.
			/// </summary>
			public List<AiTownInfoEntry> TownEntries = new List<AiTownInfoEntry>();
		}

		private IPlatformNameManager _platformNameManager;
		private Settings _settings;

		private IClientAdventureFacade _clientFacade;
		private IServerAdventureFacade _serverFacade;
		
		/// <summary>
		/// Used to instantiate row prefabs so their [Inject] fields are filled.
		/// </summary>
		private readonly DiContainer _container;

		private float _refreshTimeInSeconds;
		private float _refreshTimer;
		private List<int> _teams = new List<int>();

		private List<UITextMesh> _activeEntries = new List<UITextMesh>();
		private Queue<UITextMesh> _inactiveEntries = new Queue<UITextMesh>();

		public AiTownInfoWindow(Settings settings, IClientAdventureFacade clientFacade, IServerAdventureFacade serverFacade, DiContainer container, IPlatformNameManager platformNameManager)
		{
			_settings = settings;
			_clientFacade = clientFacade;
			_serverFacade = serverFacade;
			_container = container;
			_platformNameManager = platformNameManager;

			// With the default 2 refreshes per second this gives 0.5 s between timed refreshes.
			_refreshTimeInSeconds = 1.0f / _settings.RefreshesPerSecond;
			_refreshTimer = 100.0f;
		}

		public void Initialize()
		{
			List<UITextMeshDropdown.Option> options = new List<UITextMeshDropdown.Option>();

			foreach (ITeamState team in _serverFacade.Teams.All)
			{
				if (!team.GetIsNeutral())
				{
					options.Add(new UITextMeshDropdown.Option($"{team.Id}. {_platformNameManager.GetName(team)}", ""));
					_teams.Add(team.Id);
				}
			}

			_settings.TeamsDropdown.SetDropdownOptions(options);

			// If the current team is neutral or absent, IndexOf returns -1 and option 0 is
			// selected.
			int currentIndex = _teams.IndexOf(_clientFacade.Teams.CurrentTeams.First().Id);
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
			int teamIndex = _teams[_settings.TeamsDropdown.DropdownValue];
			ITeamState team = _serverFacade.Teams.Get(teamIndex);

			DespawnAll();

			if (team != null)
			{
				if (AdventureDebugContainer.ServerInstance != null)
				{
					// Counts only enabled owned build-site entities.
					_settings.UnbuiltBuildSitesText.Text = _serverFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.BuildSite).Where(x => x.IsEnabled).Count().ToString();

					List<IMapEntity> towns = _serverFacade.MapEntities.GetAllOwnedEntities(team.Id)
						.Where(x => x.Category == MapEntityCategory.Town || x.Category == MapEntityCategory.Castle).ToList();

					if (_settings.TownEntries.Count < towns.Count)
					{
						for (int i = _settings.TownEntries.Count; i < towns.Count; i++)
						{
							// New rows start inactive; the loop below turns on the ones it needs.
							GameObject entryObject = _container.InstantiatePrefab(_settings.TownEntryPrefab, _settings.TownEntryParent.MonoTransform);
							_settings.TownEntries.Add(entryObject.GetComponent<AiTownInfoEntry>());
							entryObject.transform.SetAsLastSibling();
							entryObject.SetActive(false);
						}
					}

					for (int i = 0; i < _settings.TownEntries.Count; i++)
					{
						AiTownInfoEntry entry = _settings.TownEntries[i];

						if (i < towns.Count)
						{
							entry.gameObject.SetActive(true);
							IMapEntity town = towns[i];
							
							// Same town in the same slot only needs a Refresh. Example: after a
							// team change slot 0 held town id 7 and now gets town id 12, so it is
							// rebound with SetMapEntity.
							if (entry.Town != null && entry.Town.Id == town.Id)
							{
								entry.Refresh();
								continue;
							}
							else
							{
								// teamIndex holds the team id taken from _teams.
								entry.SetMapEntity(town, teamIndex);
							}
						}
						else
						{
							entry.gameObject.SetActive(false);
						}
					}

					_refreshTimer = _refreshTimeInSeconds;
				}
				else
				{
					// Without a server debug instance every row is hidden and the timer waits 100
					// s before retrying.
					foreach (var entry in _settings.TownEntries)
					{
						entry.gameObject.SetActive(false);
					}

					_refreshTimer = 100.0f;
				}
			}
		}

		private void HandleDropdownChanged()
		{
			Refresh();
		}

		public void Tick()
		{
			if (_refreshTimer >= 0.0f)
			{
				_refreshTimer -= Time.deltaTime;

				if (_refreshTimer <= 0.0f)
				{
					Refresh();
				}
			}
		}

		private void Despawn(UITextMesh entry)
		{
			entry.gameObject.SetActive(false);
			entry.transform.SetAsLastSibling();
			// Hidden text also stops receiving raycasts.
			entry.RaycastTarget = false;
			_inactiveEntries.Enqueue(entry);
			_activeEntries.Remove(entry);
		}

		private void DespawnAll()
		{
			for (int i = _activeEntries.Count - 1; i >= 0; i--)
			{
				// Iterates backwards because Despawn removes items from _activeEntries.
				Despawn(_activeEntries[i]);
			}

			_activeEntries.Clear();
		}
	}
}
