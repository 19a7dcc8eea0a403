/*
 * Fills the lobby's map preview panel for a chosen map. ShowMap switches from the empty
 * placeholder to the selected view and sets the minimap texture and starting-location markers, but
 * only for maps that are neither challenge nor random. It also writes the name and info text,
 * toggles the loading overlays and lays out the win-condition icons. RefreshStartingLocations can
 * be called again later to redraw the markers, but it does nothing until ShowMap has stored
 * metadata. Clear returns to the placeholder without resetting that stored metadata.
 */
using Cysharp.Threading.Tasks;
using Fennelia.MapGenerator;
using SongsOfConquest.Adventure.Map;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.AI_Campaign;
using SongsOfConquest.Common.AI_SystemCore;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Lobby
{
	public class LobbyMapPreview : MonoBehaviour
	{
		[SerializeField] private RawImage _levelMinimap;
		[SerializeField] private MiniMapPreviewHandler _miniMapPreviewHandler;
		[SerializeField] private UITextMesh _mapNameHeader;
		[SerializeField] private UITextMesh _mpInfo;
		[SerializeField] private GameObject _mapSelectedContainer;
		[SerializeField] private GameObject _noMapSelectedContainer;
		[SerializeField] private GameObject _loadingRandomMapOverlay;
		[SerializeField] private GameObject _loadingChallengeMapOverlay;

		[Inject] private ILocalizationHandler _localizationHandler;
		[Inject] private IMapEntityManifestRetriever _manifestRetriever;
		[Inject] private IObjectSerializer _objectSerializer;
		[Inject] private IFactionLookup _factionLookup;
		[Inject] private IRandomMapGenerator _randomMapGenerator;
		[Inject] private IClientLobbyFacade _lobbyFacade;
		[Inject] private IAdventureMapProvider _mapProvider;
		private MapFormat _mapFormat;
		private MapFormat.AdventureMapMetadata _metadata;
		private List<MiniMapPreviewStartingLocation> _startingLocations;

		[Header("Win Conditions")] [SerializeField]
		private GameObject _winConditionsMainContainer;

		[SerializeField] private UIImage[] _winconditionIcons;
		[SerializeField] private GameObject[] _winconditionsContainers;
		[SerializeField] private Sprite _lastTeamStandingSprite;
		[SerializeField] private Sprite _beaconsSprite;
		[SerializeField] private Sprite _findTheEntitySprite;

		[SerializeField] private Sprite _fallbackSprite;

		public void ShowMap(MapProviderData mapProviderData,
			MapFormat.AdventureMapMetadata metadata,
			List<MiniMapPreviewStartingLocation> startingLocations)
		{
			_metadata = metadata;
			_mapSelectedContainer.SetActive(true);
			_noMapSelectedContainer.SetActive(false);

			var isChallengeMap = metadata.MapTags.Contains(MapTag.Challenge);
			// A map counts as random only when the current lobby map is randomly generated and
			// either the lobby is still in BeforeLobbyMenu or the provider data has sublayout -1.
			// A generated map with sublayout 2 outside that state is not treated as random here.
			var isRandomMap = _lobbyFacade.CurrentMap.IsRandomlyGenerated &&
			                  _lobbyFacade.StateType == LobbyStateType.BeforeLobbyMenu
			                  || _lobbyFacade.CurrentMap.IsRandomlyGenerated &&
			                  mapProviderData.randomGeneratorSublayout == -1;

			// For challenge or random maps the texture and markers are not touched, so whatever
			// the previous call set stays in place.
			if (!isChallengeMap && !isRandomMap)
			{
				_levelMinimap.texture = GetMiniMapTexture(metadata, mapProviderData);
				_startingLocations = startingLocations;
				RefreshStartingLocations(_startingLocations);
			}

			// The minimap object stays active unless the map is both a challenge map and random.
			_levelMinimap.gameObject.SetActive(!isChallengeMap || !isRandomMap);

			_mapNameHeader.Text = _localizationHandler.GetText(metadata.Name);
			_mpInfo.Text = MapSelectMenu.GetMapInfoText(mapProviderData, metadata, _localizationHandler,
				_factionLookup);

			_loadingRandomMapOverlay.SetActive(isRandomMap);
			_loadingChallengeMapOverlay.SetActive(isChallengeMap);

			DisplayWinConditions(metadata);
		}

		public void RefreshStartingLocations(List<MiniMapPreviewStartingLocation> startingLocations)
		{
			// Guards calls that arrive before ShowMap has run.
			if (_metadata == null)
				return;

			// Randomly generated maps hide the markers instead of drawing them.
			if (_lobbyFacade.CurrentMap.IsRandomlyGenerated)
			{
				_miniMapPreviewHandler.Hide();
			}
			else
				_miniMapPreviewHandler.Refresh(startingLocations, _metadata.Size,
					_lobbyFacade.GetAllTeamColors(), false);
		}

		/// <summary>
		/// Preset random-generator maps with a non-negative sublayout get a freshly generated
		/// minimap from that layout; for example, sublayout 1 uses Layouts[1].layout. Every other
		/// case uses the map's own image, which may be null.
		/// </summary>
		private Texture GetMiniMapTexture(MapFormat.AdventureMapMetadata metadata, MapProviderData mapData)
		{
			if (mapData.type != MapProviderType.RandomMapGeneratorPreset)
			{
				return metadata.Image?.Texture;
			}
			else if (mapData.randomGeneratorSublayout < 0)
			{
				// If there are no valid sublayouts, use a custom image.
				return metadata.Image?.Texture;
			}

			var layout = metadata.Layouts[mapData.randomGeneratorSublayout].layout;
			return _randomMapGenerator.GenerateMinimap(layout);
		}

		private void DisplayWinConditions(MapFormat.AdventureMapMetadata metadata)
		{
			if (metadata.WinConditions.Length == 0)
			{
				_winConditionsMainContainer.SetActive(false);
				return;
			}

			_winConditionsMainContainer.SetActive(true);
			// Iterates the UI slots, not the win conditions. With two conditions and three slots,
			// slots 0 and 1 are filled and slot 2 is hidden; conditions beyond the slot count are
			// not shown. The containers array is indexed in step, so it must be at least as long
			// as the icons array.
			for (var i = 0; i < _winconditionIcons.Length; i++)
			{
				_winconditionIcons[i].Active = i < metadata.WinConditions.Length;
				_winconditionsContainers[i].SetActive(i < metadata.WinConditions.Length);

				if (_winconditionIcons[i].Active)
				{
					// FindTheEntity takes its tooltip body from a Description key rather than an
					// Objective key.
					if (metadata.WinConditions[i] != AdventureWinCondition.FindTheEntity)
					{
						_winconditionIcons[i].SetTooltip(
							_localizationHandler.GetText(
								$"GameModes/{metadata.WinConditions[i]}/Name"),
							_localizationHandler.GetText(
								$"GameModes/{metadata.WinConditions[i]}/Objective"));
					}
					else
					{
						_winconditionIcons[i].SetTooltip(
							_localizationHandler.GetText("GameModes/FindTheEntity/Name"),
							_localizationHandler.GetText("GameModes/FindTheEntity/Description"));
					}

					// Conditions not listed here get the fallback sprite.
					var winconditionSprite = metadata.WinConditions[i] switch
					{
						AdventureWinCondition.CollectBeacons => _beaconsSprite,
						AdventureWinCondition.FindTheEntity => _findTheEntitySprite,
						AdventureWinCondition.LastTeamStanding => _lastTeamStandingSprite,
						AdventureWinCondition.DebugAddWinCondition => _fallbackSprite,
						_ => _fallbackSprite
					};

					_winconditionIcons[i].Sprite = winconditionSprite;
					_winconditionIcons[i].SetNativeSize();
				}
			}
		}

		public void Clear()
		{
			_mapSelectedContainer.SetActive(false);
			_noMapSelectedContainer.SetActive(true);
		}
	}
}
