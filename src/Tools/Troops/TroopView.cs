/*
 * A troop preview tool that steps through units faction by faction, driven by the arrow keys or
 * the previous and next buttons. The faction and unit indices are stored in PlayerPrefs, so the
 * tool reopens on the last troop viewed. Each step saves the indices, returns any held view to the
 * pool and notifies OnChanged listeners. Positioning converts the settings transform's screen
 * position to world space through the brain camera.
 */
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Utilities;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Tools.Troops
{
	public class TroopView : ITroopView, IInitializable, IDisposable, ILateTickable
	{
		public class Settings
		{
			public virtual IUITransform Transform { get; set; }
			public virtual IUIButton PreviousButton { get; set; }
			public virtual IUIText NameText { get; set; }
			public virtual IUIButton NextButton { get; set; }
		}

		public Action OnChanged { get; set; }
		/// <summary>
		/// This is null while no view is held; otherwise it is the troop view inside the pooled
		/// container.
		/// </summary>
		public BattleTroopView Troop
		{
			get
			{
				if (_view == null)
				{
					return null;
				}
				return _view.TroopView;
			}
		}

		private Settings _settings;
		private BattleTroopViewMonoContainer.Pool _troopPool;
		private IFactionLookup _factionLookup;
		private ILocalizationHandler _localization;
		private int _factionIndex;
		private int _unitIndex;
		private BattleTroopViewMonoContainer _view;
		private ICameraLookup _cameraLookup;

        [Inject]
		public TroopView(Settings settings, BattleTroopViewMonoContainer.Pool troopPool, IFactionLookup factionLookup, ILocalizationHandler localization, ICameraLookup cameraLookup)
		{
			 if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
             if (troopPool == null)
            {
                throw new ArgumentNullException(nameof(troopPool));
            }
             if (factionLookup == null)
            {
                throw new ArgumentNullException(nameof(factionLookup));
            }
             if (localization == null)
            {
                throw new ArgumentNullException(nameof(localization));
            }
             if (cameraLookup == null)
            {
                throw new ArgumentNullException(nameof(cameraLookup));
            }

            _settings = settings;
			_settings.PreviousButton.OnClicked += Previous;
			_settings.NextButton.OnClicked += Next;
			_troopPool = troopPool;
			_factionLookup = factionLookup;
			_localization = localization;
			_cameraLookup = cameraLookup;
			// Faction 1 is the default and also the lowest index that navigation wraps to, so
			// stepping never lands on faction 0.
			_factionIndex = PlayerPrefs.GetInt("tools.troopview.factionindex", 1);
			_unitIndex = PlayerPrefs.GetInt("tools.troopview.unitindex", 0);

			Refresh();
		}

		public void Initialize()
		{
			DisplayInformation.OnResolutionChanged += HandleResolutionChanged;

			HandleResolutionChanged();
		}

		public void Dispose()
		{
			DisplayInformation.OnResolutionChanged -= HandleResolutionChanged;
		}

		/// <summary>
		/// From unit 0, this moves to the last unit of the previous faction, and faction 1 wraps to
		/// FactionCount - 1. Example: with 4 factions, faction 1 unit 0 becomes faction 3 at its
		/// last unit.
		/// </summary>
		public void Previous()
		{
			_unitIndex--;
			if (_unitIndex < 0)
			{
				_factionIndex--;

				if (_factionIndex < 1)
				{
					_factionIndex = _factionLookup.FactionCount - 1;
				}

				_unitIndex = _factionLookup.GetUnitCount(_factionIndex) - 1;
			}
			Save();
			Refresh();
		}

		/// <summary>
		/// Past the last unit, this moves to unit 0 of the next faction, and FactionCount wraps to
		/// 1. Example: with 4 factions, faction 3 with 5 units at unit 4 becomes faction 1 unit 0.
		/// </summary>
		public void Next()
		{
			_unitIndex++;
			if (_unitIndex >= _factionLookup.GetUnitCount(_factionIndex))
			{
				_unitIndex = 0;
				_factionIndex++;

				if (_factionIndex >= _factionLookup.FactionCount)
				{
					_factionIndex = 1;
				}
			}
			Save();
			Refresh();
		}

		private void Save()
		{
			PlayerPrefs.SetInt("tools.troopview.factionindex", _factionIndex);
			PlayerPrefs.SetInt("tools.troopview.unitindex", _unitIndex);
		}

		private void Refresh()
		{
			if (_view != null)
			{
				_troopPool.Despawn(_view);
			}

			HandleResolutionChanged();
			OnChanged?.Invoke();
		}

		private void HandleResolutionChanged()
		{
			// This needs both a view and a brain camera; otherwise it does nothing.
			if (_view != null && _cameraLookup.GetBrainCamera() != null)
			{
				var position = _cameraLookup.GetBrainCamera().ScreenToWorldPoint(_settings.Transform.Position);
				_view.TroopView.SetWorldPosition(position, Vector3.right);
			}
		}

		public void LateTick()
		{
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				Previous();
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				Next();
			}

			// Positioning is reapplied on each of the first five late ticks, while the camera
			// lookup may still return null.
			if (_init > 0)
			{
				HandleResolutionChanged();
				_init--;
			}
		}

		private int _init = 5;
	}
}
