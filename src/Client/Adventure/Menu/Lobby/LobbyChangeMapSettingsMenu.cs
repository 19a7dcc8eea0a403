/*
 * Shows a host-only lobby panel for editing a working copy of the lobby's map settings, and
 * returns the result through an Async. Show copies the lobby's current settings into a private
 * MapSettings, builds the rows through Refresh, registers input callbacks, pushes a selection
 * layer and animates the panel in. Each row's callback writes straight into the copy, and a few of
 * them call Refresh to rebuild the whole list. Apply completes the Async with the copy, while
 * Cancel or exit completes it with null; both go through CompleteAsync, which also pops the layer
 * and unregisters input.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Client.InputManagement;
using TMPro;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
	public class LobbyChangeMapSettingsMenu : IInitializable, IDisposable, ILobbyChangeMapSettingsMenu
	{
		/// <summary>
		/// Scene references: Container is switched on and off for visibility, CanvasGroup carries
		/// the entry fade, and ContentContainer receives the rows that Refresh generates.
		/// </summary>
		[Serializable]
		public class Settings
		{
			public CanvasGroup CanvasGroup;

			public UITransform Container;

			public UITransform ContentContainer;

			public UIButton ApplyButton;

			public UIButton CancelButton;

			public UISelectionLayer SelectionLayer;
		}

		/// <summary>
		/// Picks the lower clamp used by TimeInputToTotalSeconds: 0 seconds, 30 seconds or 5
		/// seconds.
		/// </summary>
		public enum ApplyTurnTimeMinLimit
		{
			Disabled,
			AdventureMinimum,
			BattleMinimum
		}

		private readonly Settings _settings;

		private readonly ICommonLobbyFacade _lobbyFacade;

		private readonly ILocalizationHandler _localizationHandler;

		private readonly IInputManager _inputManager;

		/// <summary>
		/// Decides which groups of rows Refresh adds.
		/// </summary>
		private readonly NetworkLocation _networkLocation;

		private readonly IClientSettings _clientSettings;

		private readonly IUISelectionLayerStack _selectionLayerStack;


		/// <summary>
		/// The pending result of the current Show, or null when no panel is open.
		/// </summary>
		private Async<MapSettings> _completionAsync;

		/// <summary>
		/// The working copy that every row edits; the lobby's own settings are not written by this
		/// class.
		/// </summary>
		private MapSettings _mapSettingsCopy = new MapSettings();

		private MenuFactoryController _controller;

		[Inject]
		public LobbyChangeMapSettingsMenu(Settings settings, ICommonLobbyFacade lobbyFacade, ILocalizationHandler localizationHandler, IMenuFactoryCollection factory, IInputManager inputManager,
			NetworkLocation networkLocation, IUISelectionLayerStack selectionLayerStack, IClientSettings clientSettings)
		{
			_settings = settings;
			_lobbyFacade = lobbyFacade;
			_localizationHandler = localizationHandler;
			_inputManager = inputManager;
			_networkLocation = networkLocation;
			_selectionLayerStack = selectionLayerStack;
			_clientSettings = clientSettings;

			_controller = new MenuFactoryController(factory, clientSettings, settings.ContentContainer, localizationHandler, loc_content_prefix: "Lobby/MapSettings");
		}

		public void Initialize()
		{
			// Refresh returns at once for non-hosts, and Show rebuilds the rows anyway, so this
			// first build matters only for a host.
			Refresh();
			_settings.ApplyButton.OnClicked += HandleApplyClicked;
			_settings.CancelButton.OnClicked += HandleCancelClicked;
		}

		public void Dispose()
		{
			_settings.ApplyButton.OnClicked -= HandleApplyClicked;
			_settings.CancelButton.OnClicked -= HandleCancelClicked;
		}

		private void Refresh()
		{
			// A non-host gets no rows, and the existing content is left untouched.
			if (!_lobbyFacade.IsHosting)
			{
				return;
			}

			// Every call rebuilds the full list from the copy, so old rows are cleared first to
			// avoid duplicates.
			_settings.ContentContainer.DestroyAllChildren(false);
			if (_networkLocation == NetworkLocation.Server)
			{
				_controller.AddToggle("SimultaneousTurns", _mapSettingsCopy.SimultaneousTurns, delegate(bool value)
				{
					_mapSettingsCopy.SimultaneousTurns = value;
				});
				_controller.AddDivider(8);
				_controller.AddToggle("HumansFightForHostiles", _mapSettingsCopy.HumansFightForHostiles, delegate(bool value)
				{
					_mapSettingsCopy.HumansFightForHostiles = value;
				});
				_controller.AddDivider(8);
			}
			// Turn timers and quick battles appear on a server or offline single client, while the
			// rows after this block appear in every location.
			if (_networkLocation == NetworkLocation.Server || _networkLocation == NetworkLocation.OfflineSingleClient)
			{
				_controller.AddToggle("TurnTimers", _mapSettingsCopy.TurnTimesEnabled, delegate(bool value)
				{
					_mapSettingsCopy.TurnTimesEnabled = value;
					// Rebuilds the list so the time fields appear or disappear with the toggle.
					Refresh();
				});
				if (_mapSettingsCopy.TurnTimesEnabled)
				{
					// Each duration is shown as minutes and seconds, for example 125 becomes "2"
					// and "05".
					var (value, value2) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimeBase);
					var (value3, value4) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimePerCommander);
					var (value5, value6) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimePerTown);
					var (value7, value8) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimeMax);
					var (value9, value10) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimeIfPreviouslyTimedOut);
					var (value11, value12) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimeBattleNoStrike);
					var (value13, value14) = SplitTimeForDisplay(_mapSettingsCopy.TurnTimeBattleWithStrike);
					_controller.AddTimeInputField("AdvTurnTimeBase", value, value2, delegate(int minutes, int seconds)
					{
						// Per-turn base, per-commander and per-town times have no minimum, while
						// the fields below clamp to 30 seconds (adventure) or 5 seconds (battle);
						// the field keeps showing the typed text until the next Refresh.
						_mapSettingsCopy.TurnTimeBase = TimeInputToTotalSeconds(minutes, seconds);
					});
					_controller.AddTimeInputField("AdvTurnTimePerCommander", value3, value4, delegate(int minutes, int seconds)
					{
						_mapSettingsCopy.TurnTimePerCommander = TimeInputToTotalSeconds(minutes, seconds);
					});
					_controller.AddTimeInputField("AdvTurnTimePerTown", value5, value6, delegate(int minutes, int seconds)
					{
						_mapSettingsCopy.TurnTimePerTown = TimeInputToTotalSeconds(minutes, seconds);
					});
					_controller.AddTimeInputField("AdvTurnTimeMax", value7, value8, delegate(int minutes, int seconds)
					{
						_mapSettingsCopy.TurnTimeMax = TimeInputToTotalSeconds(minutes, seconds, ApplyTurnTimeMinLimit.AdventureMinimum);
					});
					_controller.AddTimeInputField("AdvTurnTimePreviouslyTimedOut", value9, value10, delegate(int minutes, int seconds)
					{
						_mapSettingsCopy.TurnTimeIfPreviouslyTimedOut = TimeInputToTotalSeconds(minutes, seconds, ApplyTurnTimeMinLimit.AdventureMinimum);
					});
					_controller.AddTimeInputField("BattleTurnTimeStandard", value11, value12, delegate(int minutes, int seconds)
					{
						_mapSettingsCopy.TurnTimeBattleNoStrike = TimeInputToTotalSeconds(minutes, seconds, ApplyTurnTimeMinLimit.BattleMinimum);
					});
					_controller.AddTimeInputField("BattleTurnTimePreviouslyTimedOut", value13, value14, delegate(int minutes, int seconds)
					{
						_mapSettingsCopy.TurnTimeBattleWithStrike = TimeInputToTotalSeconds(minutes, seconds, ApplyTurnTimeMinLimit.BattleMinimum);
					});
					_controller.AddButton("TurnTimersResetToDefaults", delegate
					{
						// A fresh MapSettings supplies the defaults; only the timer fields are
						// reset, and Refresh redraws them with the new values.
						MapSettings mapSettings = new MapSettings();
						_mapSettingsCopy.TurnTimeBase = mapSettings.TurnTimeBase;
						_mapSettingsCopy.TurnTimePerCommander = mapSettings.TurnTimePerCommander;
						_mapSettingsCopy.TurnTimePerTown = mapSettings.TurnTimePerTown;
						_mapSettingsCopy.TurnTimeMax = mapSettings.TurnTimeMax;
						_mapSettingsCopy.TurnTimeIfPreviouslyTimedOut = mapSettings.TurnTimeIfPreviouslyTimedOut;
						_mapSettingsCopy.TurnTimeBattleNoStrike = mapSettings.TurnTimeBattleNoStrike;
						_mapSettingsCopy.TurnTimeBattleWithStrike = mapSettings.TurnTimeBattleWithStrike;
						Refresh();
					});
				}
				_controller.AddDivider(8);
				_controller.AddTextMeshEnumDropdown("ForceQuickbattles", _mapSettingsCopy.ForceQuickbattles, delegate(ForceQuickBattleSetting value)
				{
					_mapSettingsCopy.ForceQuickbattles = value;
				});
				_controller.AddDivider(8);
			}
			_controller.AddTextMeshEnumDropdown("ResourcesMultiplier", _mapSettingsCopy.ResourcesMultiplier, delegate(DefaultMultiplier value)
			{
				_mapSettingsCopy.ResourcesMultiplier = value;
			});
			_controller.AddDivider(8);
			_controller.AddTextMeshEnumDropdown("DwellingMultiplier", _mapSettingsCopy.DwellingMultiplier, delegate(DefaultMultiplier value)
			{
				_mapSettingsCopy.DwellingMultiplier = value;
			});
			_controller.AddDivider(8);
			// The cap is stored as the dropdown index 0 to 9, so index 0 is the entry labelled as
			// default.
			_controller.AddTextMeshDropdown("WielderCap", GetDropdownValues(_localizationHandler), _mapSettingsCopy.WielderCap, delegate(int value)
			{
				_mapSettingsCopy.WielderCap = value;
			});
			_controller.AddDivider(8);
			AddHostileInitialSizeDropdown("HostileInitialSize", _mapSettingsCopy.HostileInitialSize, delegate(HostileInitialSize value)
			{
				_mapSettingsCopy.HostileInitialSize = value;
			});
			_controller.AddDivider(8);
			AddHostileGrowthSpeedDropdown("HostileGrowthRate", _mapSettingsCopy.HostileGrowthRate, delegate(HostileGrowthSpeed value)
			{
				_mapSettingsCopy.HostileGrowthRate = value;
			});
			_controller.AddDivider(8);
			_controller.AddInputField("RandomSeed", _mapSettingsCopy.RandomSeed, delegate(string value)
			{
				uint result;
				// Empty, non-numeric or out-of-range text stores 0 rather than keeping the
				// previous seed.
				_mapSettingsCopy.RandomSeed = (uint.TryParse(value, out result) ? result : 0u);
			}).SetContentType(InputFieldContentType.DecimalNumber);
			_controller.AddDivider(8);
			var disableRandomEventsToggle = _controller.AddToggle("DisableRandomEvents", _mapSettingsCopy.DisableRandomEvents, delegate(bool value)
			{
				_mapSettingsCopy.DisableRandomEvents = value;
			});
			// The toggle object is recreated on each Refresh, so Cancel's navigation must be
			// rebuilt each time: right moves to Apply and up moves to the last toggle, and
			// Explicit mode leaves every other direction empty.
			var navigationOverride = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnRight = _settings.ApplyButton.GetSelectable(),
				selectOnUp = disableRandomEventsToggle.GetSelectable(),
			};
			_settings.CancelButton.GetSelectable().navigation = navigationOverride;
		}

		public Async<MapSettings> Show()
		{
			_settings.Container.Active = true;
			// Resolves any still-pending earlier Show with null before a new Async replaces it.
			CompleteAsync(null);
			// The copy must be filled before Refresh so the rows show the lobby's current values.
			_mapSettingsCopy.CopyFrom(_lobbyFacade.MapSettings);
			_completionAsync = new Async<MapSettings>();
			Refresh();

			_inputManager.AddInputCallback(InputLevel.UIPanel, InputActions.UI.ExitMenu, HandleCancelClicked);
			if (_clientSettings.Gamepad.EnableGamepad)
			{
				// A gamepad Cancel is ignored while the selected control sits inside an expanded
				// dropdown, leaving the press to the open list instead of closing the panel.
				_inputManager.AddInputCallback(InputLevel.UIPanel, InputActions.UI.Cancel, () =>
				{
					GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
					if (currentSelectedGameObject != null)
					{
						TMP_Dropdown componentInParent = currentSelectedGameObject.GetComponentInParent<TMP_Dropdown>();
						if (componentInParent != null && componentInParent.IsExpanded)
						{
							return;
						}
					}
					HandleCancelClicked();
				});
				_inputManager.AddInputCallback(InputLevel.UIPanel, InputActions.UI.Confirm, HandleApplyClicked);
			}

			// Popped again in CompleteAsync.
			_selectionLayerStack.Push(_settings.SelectionLayer);
			AnimateEntry();
			return _completionAsync;
		}

		private void AnimateEntry()
		{
			RectTransform container = _settings.CanvasGroup.GetComponent<RectTransform>();
			// Stops the canvas group's running tweens, so reopening during a fade restarts from
			// alpha 0.
			_settings.CanvasGroup.DOKill();
			_settings.CanvasGroup.alpha = 0f;
			_settings.CanvasGroup.DOFade(1f, 0.2f);
			// Starts the panel 15% of the screen height lower (162 pixels at 1080) and slides the
			// anchored Y back to 0 over 0.2 seconds.
			container.localPosition += Vector3.down * (Screen.height * 0.15f);
			container.DOAnchorPosY(0f, 0.2f).SetEase(Ease.OutCubic);
		}

		private void CompleteAsync(MapSettings settings)
		{
			// CompleteAsync also runs at the start of Show, when the layer may not be on the
			// stack, so the pop is conditional.
			if (_selectionLayerStack.IsLayerOnStack(_settings.SelectionLayer))
			{
				_selectionLayerStack.Pop(_settings.SelectionLayer);
			}
			_inputManager.Unregister(this);
			if (_completionAsync != null)
			{
				// The field is cleared before Complete, so a continuation that calls Show or
				// CompleteAsync again cannot complete the same Async twice.
				var completionAsync = _completionAsync;
				_completionAsync = null;
				completionAsync.Complete(settings);
			}
		}

		private void HandleApplyClicked()
		{
			// The panel is hidden before completion, so a continuation that reopens it through
			// Show finds it active.
			_settings.Container.Active = false;
			// Hands over the menu's own copy object, which the next Show overwrites through
			// CopyFrom.
			CompleteAsync(_mapSettingsCopy);
		}

		private void HandleCancelClicked()
		{
			_settings.Container.Active = false;
			CompleteAsync(null);
		}

		public static List<UITextMeshDropdown.Option> GetDropdownValues(ILocalizationHandler localizationHandler)
		{
			var dropdownOptions = new List<UITextMeshDropdown.Option>();
			// Ten options, so each index equals the cap value it stands for.
			for (int i = 0; i <= 9; i++)
			{
				dropdownOptions.Add(new UITextMeshDropdown.Option(i == 0 ? localizationHandler.GetText("Lobby/MapSettings/WielderCap/Default") : i.ToString(), "", null, null));
			}
			return dropdownOptions;
		}

		private IUITextMeshDropdown AddHostileInitialSizeDropdown(string textKey, HostileInitialSize currentValue, Action<HostileInitialSize> setValue)
		{
			List<UITextMeshDropdown.Option> list = new List<UITextMeshDropdown.Option>();
			int num = 0;
			foreach (HostileInitialSize value in Enum.GetValues(typeof(HostileInitialSize)))
			{
				int num2 = (int)value;
				// The label comes from the enum's integer value: 100 uses the normal text, and any
				// other value is formatted as a percentage with that number.
				string text = ((num2 == 100) ? _localizationHandler.GetText("Lobby/MapSettings/HostileInitialSize/Normal") : _localizationHandler.GetText("Lobby/MapSettings/HostileInitialSize/Percentage", num2));
				list.Add(new UITextMeshDropdown.Option(text, "", null, null));
				if (value == currentValue)
				{
					// The current value is preselected; if it is not found, index 0 stays
					// selected.
					num = list.Count - 1;
				}
			}
			return _controller.AddTextMeshDropdown(textKey, list, num, delegate(int newIndex)
			{
				// Maps the index back through the same Enum.GetValues order that built the list,
				// so both loops must keep the same ordering.
				HostileInitialSize obj = (HostileInitialSize)Enum.GetValues(typeof(HostileInitialSize)).GetValue(newIndex);
				setValue?.Invoke(obj);
			});
		}

		private IUITextMeshDropdown AddHostileGrowthSpeedDropdown(string textKey, HostileGrowthSpeed currentValue, Action<HostileGrowthSpeed> setValue)
		{
			List<UITextMeshDropdown.Option> list = new List<UITextMeshDropdown.Option>();
			int num = 0;
			foreach (HostileGrowthSpeed value in Enum.GetValues(typeof(HostileGrowthSpeed)))
			{
				// Marks the option that matches the current map's HostileGrowthPercentage by
				// adding the default suffix.
				bool flag = value == _lobbyFacade.CurrentMap.HostileGrowthPercentage;
				// The key is built from the enum type name and the value name.
				string text = _localizationHandler.GetText("Lobby/MapSettings/" + value.GetType().Name + "/" + value);
				string text2 = (flag ? (text + " - " + _localizationHandler.GetText("Lobby/MapSettings/HostileGrowthRate/Default")) : text);
				list.Add(new UITextMeshDropdown.Option(text2, "", null, null));
				if (value == currentValue)
				{
					num = list.Count - 1;
				}
			}
			return _controller.AddTextMeshDropdown(textKey, list, num, delegate(int newIndex)
			{
				HostileGrowthSpeed obj = (HostileGrowthSpeed)Enum.GetValues(typeof(HostileGrowthSpeed)).GetValue(newIndex);
				setValue?.Invoke(obj);
			});
		}

		private (string MinutesForDisplay, string SecondsForDisplay) SplitTimeForDisplay(int totalInSeconds)
		{
			// TotalMinutes is floored so that hours fold into minutes, for example 3725 becomes
			// "62" and "05"; seconds are always two digits.
			TimeSpan timeSpan = TimeSpan.FromSeconds(totalInSeconds);
			return (MinutesForDisplay: ((int)Math.Floor(timeSpan.TotalMinutes)).ToString(), SecondsForDisplay: timeSpan.Seconds.ToString("D2"));
		}

		public static int TimeInputToTotalSeconds(int minutes, int seconds, ApplyTurnTimeMinLimit minLimit = ApplyTurnTimeMinLimit.Disabled)
		{
			int minimumInSeconds;
			switch (minLimit)
			{
				case ApplyTurnTimeMinLimit.AdventureMinimum:
					minimumInSeconds = 30;
					break;
				case ApplyTurnTimeMinLimit.BattleMinimum:
					minimumInSeconds = 5;
					break;
				default:
					minimumInSeconds = 0;
					break;
			}
			// The upper bound is 5999 seconds (99:59), so 0 minutes 10 seconds with
			// AdventureMinimum gives 30, and 120 minutes gives 5999.
			return Math.Clamp(minutes * 60 + seconds, minimumInSeconds, 99 * 60 + 59);
		}
	}
}
