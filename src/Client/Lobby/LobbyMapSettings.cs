/*
 * Keeps the lobby's map-settings button in step with the lobby and builds the tooltip it shows.
 * LobbyMapSettings subscribes in Awake to map, settings, team and room-property changes and
 * removes the same handlers in OnDestroy. Each change rebuilds a LobbyMapSettingsDetails snapshot
 * and hands it to the button, and team changes recompute whether the button can be clicked.
 * LobbyMapSettingsDetails.Draw later turns that snapshot into rich-text fields, placing the online
 * and turn-timer sections in side panels or in the main text depending on SetUseSidePanels.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using SongsOfConquest.Adventure.Map;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.Menu.Online;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Lobby
{
	public class LobbyMapSettings : MonoBehaviour
	{
		[SerializeField] private UIButton _changeMapSettingsButton;
		[SerializeField] private LobbyMapSettingsMenu _lobbyMapSettingsMenu;

		[Inject] private IClientLobbyFacade _lobbyFacade;
		[Inject] private ILocalizationHandler _localizationHandler;
		[Inject] private IGame _game;
		[Inject] private ILavaNetManager _lavaNetManager;
		[Inject] private NetworkLocation _networkLocation;

		/// <summary>
		/// Chooses where the hostile growth value in the tooltip comes from: it is false after each
		/// map change and true once the settings menu has been opened.
		/// </summary>
		private bool initialized;

		private void Awake()
		{
			RefreshSettingsTooltip(_lobbyFacade.MapSettings);
			RefreshSettingsButton();
			_lobbyFacade.Commands.OnMapChanged += HandleMapChanged;
			_lobbyFacade.Commands.OnMapSettingsChanged += RefreshSettingsTooltip;
			_lobbyFacade.Commands.OnTeamUpdated += HandleTeamUpdated;
			_changeMapSettingsButton.OnClicked += HandleChangeMapSettingsClicked;
			_game.properties.OnUpdated += HandleRoomPropertiesUpdated;
		}

		private void OnDestroy()
		{
			_lobbyFacade.Commands.OnMapChanged -= HandleMapChanged;
			_lobbyFacade.Commands.OnMapSettingsChanged -= RefreshSettingsTooltip;
			_lobbyFacade.Commands.OnTeamUpdated -= HandleTeamUpdated;
			_changeMapSettingsButton.OnClicked -= HandleChangeMapSettingsClicked;
			_game.properties.OnUpdated -= HandleRoomPropertiesUpdated;
		}

		private void HandleRoomPropertiesUpdated()
		{
			RefreshSettingsTooltip(_lobbyFacade.MapSettings);
		}

		private void HandleMapChanged(OnMapChangedPayload payload)
		{
			// Resetting the flag here makes the tooltip show the new map's own growth percentage
			// until the settings menu is opened again.
			initialized = false;

			// Challenge maps disable the button and skip the tooltip refresh.
			if (payload.Metadata.MapTags.Contains(Server.Adventure.Map.Provider.MapTag.Challenge))
			{
				_changeMapSettingsButton.Active = false;
				return;
			}

			_changeMapSettingsButton.Active = true;
			RefreshSettingsTooltip(_lobbyFacade.MapSettings);
		}

		private void RefreshSettingsTooltip(MapSettings newSettings)
		{
			_changeMapSettingsButton.SetDetails(new LobbyMapSettingsDetails
			{
				IsOnline = _game.isOnline,
				GameName = _game.properties.gameName,
				IsOnlineGameInviteOnly = _game.properties.isInviteOnly,
				IsHosting = _lobbyFacade.IsHosting,
				HostileGrowthPercentage = initialized
					? newSettings.HostileGrowthRate
					: _lobbyFacade.CurrentMap.HostileGrowthPercentage,
				CurrentRegion = _lavaNetManager.currentRegion,
				CurrentMapSettings = newSettings,
				NetworkLocation = _networkLocation,
				CurrentMap = _lobbyFacade.CurrentMap
			});
		}

		/// <summary>
		/// Runs in Awake and on each team update, not on a map change. The button is clickable only
		/// for the host, only while the local client is not ready to start, and only once the lobby
		/// is past BeforeLobbyMenu. If the local client is not found, it is treated as not ready.
		/// </summary>
		private void RefreshSettingsButton()
		{
			_changeMapSettingsButton.Text = _localizationHandler.GetText("Lobby/CreateLobby/SetMapSettings");
			var isLocalPlayerReady = false;
			var localClient = _lobbyFacade.GetForClient(_lobbyFacade.LocalClientId).FirstOrDefault();
			if (localClient != null)
			{
				isLocalPlayerReady = localClient.IsReadyToStart;
			}

			_changeMapSettingsButton.Interactable =
				!isLocalPlayerReady && _lobbyFacade.StateType != LobbyStateType.BeforeLobbyMenu &&
				_lobbyFacade.IsHosting;
		}

		private void HandleChangeMapSettingsClicked()
		{
			// The flag is set before the menu opens, so later settings updates show the settings'
			// own growth rate.
			initialized = true;
			_lobbyMapSettingsMenu.Show();
		}

		private void HandleTeamUpdated(OnTeamUpdatedPayload payload)
		{
			RefreshSettingsButton();
		}
	}

	/// <summary>
	/// A plain snapshot filled by LobbyMapSettings. Draw reads only these fields, so the displayed
	/// values change only when a new snapshot is built.
	/// </summary>
	public class LobbyMapSettingsDetails : IDetails
	{
		public bool IsOnline;
		public string GameName;
		public bool IsOnlineGameInviteOnly;
		public bool IsHosting;
		public HostileGrowthSpeed HostileGrowthPercentage;
		public NetworkRegion CurrentRegion;
		public MapSettings CurrentMapSettings;
		public NetworkLocation NetworkLocation;
		public MapFormat.AdventureMapMetadata CurrentMap;

		public DetailsFrame Frame => DetailsFrame.UI;
		public bool IsSecondary { get; set; }

		public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc)
		{
			var header = string.Empty;
			// A blank line at 40% height, used as a compact spacer between fields.
			var newline = "<line-height=40%>\n</line-height>";

			// Only display online settings if currently playing online
			if (IsOnline)
			{
				var onlineSettingsField = string.Empty;
				onlineSettingsField += loc.GetText("Lobby/MapSettings/Online/GameName") + "\n";
				onlineSettingsField += "<hl>" + GameName + "</hl>\n";

				onlineSettingsField += newline;

				onlineSettingsField += loc.GetText("Lobby/MapSettings/IsInviteOnly").WarmStone() + "\n";
				if (IsOnlineGameInviteOnly)
				{
					onlineSettingsField +=
						"<b>" + loc.GetText("Lobby/MapSettings/Online/IsVisible/True").White() + "</b>\n";
				}
				else
				{
					onlineSettingsField +=
						"<b>" + loc.GetText("Lobby/MapSettings/Online/IsVisible/False").White() + "</b>\n";
				}

				onlineSettingsField += newline;

				var networkRegion = OnlineExtensions.GetLocalizedNetworkRegion(loc, CurrentRegion).White();
				onlineSettingsField += loc.GetText("Lobby/MapSettings/Online/ConnectedRegion").WarmStone() +
				                       "\n";
				onlineSettingsField += "<b>" + networkRegion.White() + "</b>\n";

				onlineSettingsField += newline;
				onlineSettingsField += GetMapSettingAsString(loc, "SimultaneousTurns",
					CurrentMapSettings.SimultaneousTurns.ToString());
				onlineSettingsField += GetMapSettingAsString(loc, "HumansFightForHostiles",
					CurrentMapSettings.HumansFightForHostiles.ToString());

				// With side panels on, which is the default, this section gets its own panel;
				// otherwise it is added to the start of the main text.
				if (_useSidePanels)
				{
					drawer.RegisterSidePanelDescription(new DetailsSidePanelDescription
					{
						Title = loc.GetText("Lobby/MapSettings/OnlineSettings"),
						Description = onlineSettingsField
					});
				}
				else
				{
					header += onlineSettingsField;
				}
			}

			// Only Display Turn Timers in Online games
			if (NetworkLocation is NetworkLocation.Online or NetworkLocation.Photon)
			{
				var timerSettingsField = string.Empty;
				timerSettingsField += GetMapSettingAsString(loc, "TurnTimers",
					CurrentMapSettings.TurnTimesEnabled.ToString());

				if (CurrentMapSettings.TurnTimesEnabled)
				{
					timerSettingsField += GetMapSettingAsString(loc, "AdvTurnTimeBase",
						SecondsToFormattedString(CurrentMapSettings.TurnTimeBase), false);
					timerSettingsField += GetMapSettingAsString(loc, "AdvTurnTimePerCommander",
						SecondsToFormattedString(CurrentMapSettings.TurnTimePerCommander), false);
					timerSettingsField += GetMapSettingAsString(loc, "AdvTurnTimePerTown",
						SecondsToFormattedString(CurrentMapSettings.TurnTimePerTown), false);
					timerSettingsField += GetMapSettingAsString(loc, "AdvTurnTimeMax",
						SecondsToFormattedString(CurrentMapSettings.TurnTimeMax), false);
					timerSettingsField += GetMapSettingAsString(loc, "AdvTurnTimePreviouslyTimedOut",
						SecondsToFormattedString(CurrentMapSettings.TurnTimeIfPreviouslyTimedOut), false);
					timerSettingsField += GetMapSettingAsString(loc, "BattleTurnTimeStandard",
						SecondsToFormattedString(CurrentMapSettings.TurnTimeBattleNoStrike), false);
					timerSettingsField += GetMapSettingAsString(loc, "BattleTurnTimePreviouslyTimedOut",
						SecondsToFormattedString(CurrentMapSettings.TurnTimeBattleWithStrike), false);
				}

				if (_useSidePanels)
				{
					drawer.RegisterSidePanelDescription(new DetailsSidePanelDescription
					{
						Title = loc.GetText("Lobby/MapSettings/TurnTimers"),
						Description = timerSettingsField
					});
				}
				else
				{
					header += timerSettingsField;
				}
			}

			header += loc.GetText("Adventure/MapFormat/WinCondition").WarmStone() + "\n";
			header += GetWinConditionText(loc);

			header += GetMapSettingAsString(loc, "ResourcesMultiplier", CurrentMapSettings.ResourcesMultiplier);
			header += GetMapSettingAsString(loc, "DwellingMultiplier", CurrentMapSettings.DwellingMultiplier);
			// WielderCap is used as an index into the menu's dropdown list, so it must lie within
			// that list's range.
			header += GetMapSettingAsString(loc, "WielderCap",
				LobbyMapSettingsMenu.GetDropdownValues(loc)[CurrentMapSettings.WielderCap].Text, false);
			header += GetHostileInitialSizeAsString(loc, CurrentMapSettings.HostileInitialSize);
			header += GetMapSettingAsString(loc, "HostileGrowthRate", HostileGrowthPercentage);
			header += GetMapSettingAsString(loc, "InitialExploration", CurrentMapSettings.InitialExploration);
			header += GetMapSettingAsString(loc, "DisableRandomEvents",
				CurrentMapSettings.DisableRandomEvents.ToString());
			header += GetMapSettingAsString(loc, "RandomSeed", CurrentMapSettings.RandomSeed.ToString(), false);
			if (NetworkLocation is NetworkLocation.Online or NetworkLocation.Photon)
			{
				header += GetMapSettingAsString(loc, "ForceQuickbattles", CurrentMapSettings.ForceQuickbattles);
			}


			// Non-hosts get a highlighted note at the end of the text.
			if (!IsHosting)
			{
				header += "\n";
				header += loc.GetText("Lobby/MapSettings/OnlyAvailableToHost").Highlight();
			}

			drawer.AddText(header, FontType.Info, HorizontalAlignment.Left, VerticalAlignment.Middle);
		}

		/// <summary>
		/// Builds one labelled field under the Lobby/MapSettings/ key prefix. Enums are looked up
		/// as TypeName/Value. Strings are used as keys themselves unless localizeValue is false, so
		/// a value passed as "True" reads Lobby/MapSettings/True, while the seed string, passed
		/// with false, is shown as is. Any other type uses ToString.
		/// </summary>
		private string GetMapSettingAsString<T>(ILocalizationHandler loc, string name, T value,
			bool localizeValue = true)
		{
			string GetLocalizied(string key) => loc.GetText("Lobby/MapSettings/" + key);
			var localizedName = GetLocalizied(name).WarmStone();
			var localizedValue = value switch
			{
				Enum _ => GetLocalizied(value.GetType().Name + "/" + value),
				string => localizeValue ? GetLocalizied(value.ToString()) : value.ToString(),
				_ => value.ToString()
			};
			return FormatFieldWithHeader(localizedName, localizedValue);
		}

		/// <summary>
		/// Each field is a name line, then the bold white value, then a 40% spacer; callers simply
		/// concatenate fields.
		/// </summary>
		private string FormatFieldWithHeader(string localizedName, string localizedValue)
		{
			return localizedName + "\n" +
			       "<b>" + localizedValue.White() + "</b>\n" +
			       "<line-height=40%>\n</line-height>";
		}

		/// <summary>
		/// Minutes are not wrapped into hours: 125 gives "02:05" and 3725 gives "62:05".
		/// </summary>
		private string SecondsToFormattedString(int seconds)
		{
			var timeSpan = TimeSpan.FromSeconds(seconds);
			return $"{(int) Math.Floor(timeSpan.TotalMinutes):D2}:{timeSpan.Seconds:D2}";
		}

		/// <summary>
		/// Adds one objective line for each win condition of the current map, followed by a single
		/// spacer.
		/// </summary>
		private string GetWinConditionText(ILocalizationHandler loc)
		{
			var text = string.Empty;

			foreach (var win in CurrentMap.WinConditions)
			{
				text += loc.GetText($"GameModes/{win}/Objective").White() + "\n";
			}

			text += "<line-height=40%>\n</line-height>";

			return text;
		}

		private string GetHostileInitialSizeAsString(ILocalizationHandler loc, HostileInitialSize initialSize)
		{
			var hostileInitialSizeAsInt = (int) initialSize;
			// The value 100 reads as Normal; any other value, such as 150, is passed as the
			// argument of the Percentage text.
			var localizedValue = hostileInitialSizeAsInt == 100
				? loc.GetText("Lobby/MapSettings/HostileInitialSize/Normal")
				: loc.GetText("Lobby/MapSettings/HostileInitialSize/Percentage",
					hostileInitialSizeAsInt);
			return FormatFieldWithHeader(loc.GetText("Lobby/MapSettings/HostileInitialSize").WarmStone(),
				localizedValue);
		}

		public void SetUseSidePanels(bool useSidePanels)
		{
			_useSidePanels = useSidePanels;
		}

		/// <summary>
		/// Defaults to true, so the online and timer sections go to side panels unless
		/// SetUseSidePanels(false) is called before Draw.
		/// </summary>
		private bool _useSidePanels = true;
	}
}
