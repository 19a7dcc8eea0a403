/*
 * Keeps each team's notifications in a registry and shows at most five of the current team's
 * entries as pooled HUD widgets. New notifications are always registered but only spawn when they
 * belong to the team on display. Switching team, or the end of scene loading, rebuilds the visible
 * set from the registry. Dismissing plays the widget's exit animation, removes the entry from the
 * registry and fills the freed slot with the newest registered entry not yet on screen.
 */
using Fennelia.Cartography;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.GameActions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	public class NotificationHUD : INotificationHUD, IInitializable, IDisposable
	{
		private const int _maxVisibleEntries = 5;

		private IUIPool<INotificationHUDEntry> _entryPool;
		private ICameraController _cameraController;
		private ICartographyConverter _converter;
		private IHUDActionSignals _actionSignals;
		private Settings _settings;
		private INotificationHUDRegistry _registry;

		[Inject] private IClientAdventureFacade _adventureFacade;
		[Inject] private ISceneLoadingWaiter _loadingWaiter;

		/// <summary>
		/// Widgets on screen in spawn order, oldest first; index 0 is evicted when the cap is
		/// exceeded.
		/// </summary>
		private List<INotificationHUDEntry> _activeEntries = new List<INotificationHUDEntry>();
		/// <summary>
		/// -1 until a reload runs, so notifications added before any team is set are only
		/// registered.
		/// </summary>
		private int _currentTeamId = -1;

		[Inject]
		public NotificationHUD(IUIPool<INotificationHUDEntry> entryPool, ICameraController cameraController, ICartographyConverter converter, IHUDActionSignals actionSignals, Settings settings, INotificationHUDRegistry registry)
		{
			_entryPool = entryPool;
			_cameraController = cameraController;
			_actionSignals = actionSignals;
			_converter = converter;
			_settings = settings;
			_registry = registry;
		}

		public void Initialize()
		{
			_settings.EntryContainer.SetActive(false);

			// The reload waits for the scene-loading waiter and is skipped when no local team is
			// in control, which leaves the HUD empty.
			_loadingWaiter.Wait(() =>
			{
				if (_adventureFacade.Teams.LocalTeamInControl != null)
					ReloadEntries(_adventureFacade.Teams.LocalTeamInControlId);
			});
		}

		public void Dispose()
		{
			ClearAllEntries();
		}

		public void AddNotification(int teamId, NotificationHUDEntryInformation entryInformation)
		{
			_registry.Register(teamId, entryInformation);

			if (teamId == _currentTeamId)
				SpawnEntry(entryInformation, false);
		}

		private void ClearAllEntries()
		{
			DespawnAllEntries();
			// Widgets are returned to the pool before the pool itself is cleared.
			_entryPool.Clear();
		}

		public void SetTeam(int teamId)
		{
			ReloadEntries(teamId);
		}

		private void ReloadEntries(int teamId)
		{
			// The previous team's widgets are dropped, but their entries stay in the registry.
			DespawnAllEntries();
			_currentTeamId = teamId;

			if (!_registry.HasEntries(_currentTeamId))
				return;

			List<NotificationHUDEntryInformation> entries = _registry.GetEntries(_currentTeamId);
			_settings.EntryContainer.SetActive(entries.Count > 0);

			if (entries.Count > 0)
			{
				// Example: 8 entries give startIndex 2 and endIndex 7, so six spawns. The sixth
				// exceeds the cap in SpawnEntry and evicts index 2, leaving indices 3 to 7. With 3
				// entries the range is 0 to 2.
				int startIndex = Mathf.Max(0, entries.Count - 1 - _maxVisibleEntries);
				int endIndex = Mathf.Min(startIndex + _maxVisibleEntries, entries.Count - 1);

				for (int i = startIndex; i <= endIndex; i++)
					SpawnEntry(entries[i], false);
			}
		}

		private void SpawnEntry(NotificationHUDEntryInformation entryInfo, bool setAsLastSibling = false)
		{
			_settings.EntryContainer.SetActive(true);

			INotificationHUDEntry entry = _entryPool.Spawn();
			entry.OnDismissed += HandleEntryDismissed;
			entry.OnMoreInformation += HandleEntryMoreInformation;
			entry.OnSelected += HandleEntrySelected;
			// SetEntry runs before HasBeenShown is set, so a first-time entry plays its intro
			// animation. Later reloads show it without one.
			entry.SetEntry(entryInfo, setAsLastSibling);

			entryInfo.HasBeenShown = true;
			_activeEntries.Add(entry);

			if (_activeEntries.Count > _maxVisibleEntries)
			{
				DespawnEntry(_activeEntries[0]);
				_activeEntries.RemoveAt(0);
			}
		}

		private void DespawnAllEntries()
		{
			foreach (INotificationHUDEntry entry in _activeEntries)
			{
				entry.OnDismissed -= HandleEntryDismissed;
				entry.OnMoreInformation -= HandleEntryMoreInformation;
				entry.OnSelected -= HandleEntrySelected;
				_entryPool.Despawn(entry);
			}

			_activeEntries.Clear();
		}

		private void HandleEntryDismissed(NotificationHUDEntryInformation information)
		{
			// Null when the widget was already evicted or despawned; in that case only the
			// registry cleanup below runs.
			INotificationHUDEntry dismissedEntry = _activeEntries.FirstOrDefault(x => x.Information == information);

			Async dismissAsync;
			if (dismissedEntry != null)
			{
				// Handlers are detached before the exit animation, so clicks on a widget that is
				// leaving cannot dismiss it again.
				dismissedEntry.OnDismissed -= HandleEntryDismissed;
				dismissedEntry.OnMoreInformation -= HandleEntryMoreInformation;
				dismissedEntry.OnSelected -= HandleEntrySelected;
				dismissAsync = dismissedEntry.AnimateDismiss();
			}
			else
			{
				dismissAsync = Async.MakePrecompleted();
			}

			dismissAsync.Wait(() =>
			{
				if (dismissedEntry != null)
					DespawnEntry(dismissedEntry);

				_registry.Remove(_currentTeamId, information);
				_activeEntries.Remove(dismissedEntry);

				// The refill picks the newest registered entry without a visible widget and adds
				// it at the bottom as last sibling, which also skips its intro animation.
				if (_activeEntries.Count < _maxVisibleEntries)
				{
					NotificationHUDEntryInformation nextEntry = _registry.GetEntries(_currentTeamId)
						.LastOrDefault(x => _activeEntries.FirstOrDefault(y => y.Information == x) == null);

					if (nextEntry != null)
						SpawnEntry(nextEntry, true);
				}
			});
		}

		private void DespawnEntry(INotificationHUDEntry entry)
		{
			// Removing handlers that are already gone does nothing, so this is harmless after
			// HandleEntryDismissed has detached them.
			entry.OnDismissed -= HandleEntryDismissed;
			entry.OnMoreInformation -= HandleEntryMoreInformation;
			entry.OnSelected -= HandleEntrySelected;
			_entryPool.Despawn(entry);
		}

		private void HandleEntryMoreInformation(NotificationHUDEntryInformation entry)
		{
			// A zero position counts as "no map location", so an entry at tile (0,0) never moves
			// the camera. The entry is dismissed either way.
			if (entry.WorldPosition != Vector2Int.zero)
				_cameraController.MoveToPosition((Vector3)_converter.PointToWorld(entry.WorldPosition.ToInt2(), -1), false, Vector3.zero, false);

			HandleEntryDismissed(entry);
		}

		private void HandleEntrySelected()
		{
			_actionSignals.OnNotificationEntrySelected?.Invoke();
		}

		[Serializable]
		public class Settings
		{
			public GameObject EntryContainer;
		}
	}
}
