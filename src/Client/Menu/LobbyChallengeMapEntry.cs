/*
 * One row in the challenge map list. Initialize fills in the localized name, a played marker and
 * win-condition icons from the map's data and metadata. The row forwards its button's click and
 * double-click to OnClicked and OnDoubleClicked with itself as argument. SetSelected and Deselect
 * only toggle the highlight frame.
 */
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.Authentication;
using SongsOfConquest.Client.Combat.Board;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Server.Adventure.Map.Provider;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace SongsOfConquest.Client.Menu
{
    public class LobbyChallengeMapEntry : MonoBehaviour
    {
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private GameObject _playedContainer;
        [SerializeField] private UIButton _button;
        [SerializeField] private UIImage _selectedFrame;
        [Header("Win Conditions")]
        [SerializeField] private UIImage [] _winconditionIcons;
        
        [SerializeField] private Sprite _lastTeamStandingSprite;
        [SerializeField] private Sprite _beaconsSprite;
        [SerializeField] private Sprite _findTheEntitySprite;
        [SerializeField] private Sprite _fallbackSprite;
        
        public AdventureMapMetadata MapMetadata { get; private set; }
        public MapProviderData MapData { get; private set; }
        public UIButton Button => _button;
        
        public System.Action<LobbyChallengeMapEntry> OnClicked;
        public System.Action<LobbyChallengeMapEntry> OnDoubleClicked;
        
        /// <summary>
        /// Stores the data and metadata that the menu later reads for preview and confirmation,
        /// then builds the row's visuals from them.
        /// </summary>
        public void Initialize(MapProviderData mapData, AdventureMapMetadata mapMetadata, ILocalizationHandler loc, IPlayerStatsReader playerStatsReader)
        {
            Deselect();
            _nameText.Text = mapData.name;
            MapMetadata = mapMetadata;
            MapData = mapData;
            // The played marker shows when any combined map stat has an Id equal to this map's
            // path.
            _playedContainer.SetActive(playerStatsReader.ReadonlyStats.GetCombinedMapStats().Any(stat => MapData.path == stat.Id));
            
            // Localized name will override the map name
            var localizedName = "";

            // With a metadata name, the key is "SkirmishText/<map name>/Name". If that key is
            // missing, the metadata name itself is used as the key. TryGetText falls back to the
            // prettified key. Without a metadata name, the prettified map name is used directly.
            if (!string.IsNullOrEmpty(mapMetadata.Name))
            {
                var key = "SkirmishText/" + MapData.name + "/Name";

                if (!loc.HasKey(key))
                    key = mapMetadata.Name;

                localizedName = loc.TryGetText(key, LobbyMapSelectMenuEntry.PrettifyMapName(key, loc));
            }
            else
            {
                localizedName = LobbyMapSelectMenuEntry.PrettifyMapName(MapData.name, loc);
            }

            _nameText.Text = localizedName;

            // Icon slots beyond the number of win conditions are hidden. If there are more
            // conditions than slots, the extra conditions get no icon.
            for (var i = 0; i < _winconditionIcons.Length; i++)
            {
                _winconditionIcons[i].Active = i < mapMetadata.WinConditions.Length;
                if (_winconditionIcons[i].Active)
                {
                    //Tooltip
                    if (mapMetadata.WinConditions[i] != AdventureWinCondition.FindTheEntity)
                        _winconditionIcons[i].SetTooltip(loc.GetText($"GameModes/{mapMetadata.WinConditions[i]}/Name"), loc.GetText($"GameModes/{mapMetadata.WinConditions[i]}/Objective"));
                    else
                        _winconditionIcons[i].SetTooltip(loc.GetText("GameModes/FindTheEntity/Name"), loc.GetText("GameModes/FindTheEntity/Description"));

                    //Sprite
                    Sprite icon;
                    // FallbackSecret and any unlisted condition both get the fallback sprite.
                    switch (mapMetadata.WinConditions[i])
                    {
                        case AdventureWinCondition.RazeBeacons:
                            icon = _beaconsSprite;
                            break;
                        case AdventureWinCondition.FindTheEntity:
                            icon = _findTheEntitySprite;
                            break;
                        case AdventureWinCondition.DefeatPlayer:
                            icon = _lastTeamStandingSprite;
                            break;
                        case AdventureWinCondition.FallbackSecret:
                            icon = _fallbackSprite;
                            break;
                        default:
                            icon = _fallbackSprite;
                            break;
                    }

                    _winconditionIcons[i].Sprite = icon;
                    _winconditionIcons[i].SetNativeSize();
                }
            }
        }

        public void SetSelected()
        {
            _selectedFrame.Active = true;
        }

        public void Deselect()
        {
            _selectedFrame.Active = false;
        }

        /// <summary>
        /// Subscribing in OnEnable and unsubscribing in OnDisable keeps exactly one handler pair
        /// attached while the row is active.
        /// </summary>
        private void OnEnable()
        {
            _button.OnClicked += HandleEntryClicked;
            _button.OnDoubleClicked += HandleEntryDoubleClicked;
        }

        private void HandleEntryClicked()
        {
            OnClicked?.Invoke(this);
        }

        private void HandleEntryDoubleClicked()
        {
            OnDoubleClicked?.Invoke(this);
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleEntryClicked;
            _button.OnDoubleClicked -= HandleEntryDoubleClicked;
        }
    }
}
