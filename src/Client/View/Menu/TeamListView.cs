/*
 * Builds one row per battle team from a hidden template when injected, marks the current team as
 * selected, and destroys the rows when destroyed. Rows are keyed by team state, and every add or
 * select repaints all rows from each team's colors, the facade's name lookup and alive status.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu {
	[Obsolete][UsedImplicitly]
	public class TeamListView : MonoBehaviour {
		private readonly Dictionary<ITeamState, TeamListEntryBehaviour> _entries = new Dictionary<ITeamState, TeamListEntryBehaviour>();

		private ITeamState _selectedPlayer;
		private IClientBattleFacade _battleFacade;

		[SerializeField] private TeamListEntryBehaviour _entryPrefab;

		private void Awake() {
			// The template stays inactive and is only cloned; the clones are placed under the
			// template's own parent.
			_entryPrefab.gameObject.SetActive(false);
		}

		[Inject]
		private void Construct(IClientBattleFacade battleFacade) {
			// The list shows the battle's teams, the one whose turn it is selected.
			foreach (ITeamState team in battleFacade.Teams.All) {
				AddPlayer(team, battleFacade);
			}

			SelectPlayer(battleFacade.Teams.Current);
		}

		protected void AddPlayer(ITeamState playerState, IClientBattleFacade battleFacade) {
			// Stored because UpdateList looks up team names through the facade.
			_battleFacade = battleFacade;

			var listEntry =
				Instantiate(_entryPrefab.gameObject, Vector3.zero, Quaternion.identity, _entryPrefab.transform.parent)
					.GetComponent<TeamListEntryBehaviour>();

			listEntry.gameObject.SetActive(true);

			// Dictionary.Add throws if the same team state is added twice.
			_entries.Add(playerState, listEntry);

			UpdateList();
		}

		protected void SelectPlayer(ITeamState playerState) {
			_selectedPlayer = playerState;

			UpdateList();
		}

		protected void Clear() {
			foreach (var entry in _entries) {
				Destroy(entry.Value.gameObject);
			}

			_entries.Clear();
			_selectedPlayer = null;
		}

		private void OnDestroy() {
			Clear();
		}

		private void UpdateList() {
			foreach (var entry in _entries) {
				entry.Value.Color = entry.Key.Colors.Primary;
				entry.Value.NameText = _battleFacade.Teams.GetName(entry.Key.Id);
				entry.Value.Selected = entry.Key == _selectedPlayer;
				entry.Value.IsDead = !entry.Key.IsAlive;
			}
		}
	}
}
