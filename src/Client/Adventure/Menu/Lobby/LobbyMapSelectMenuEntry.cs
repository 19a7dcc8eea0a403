/*
 * Builds and drives one selectable row in the lobby's map list. Initialize fills the row from a
 * map's provider data and metadata: the tag line and its tooltip, a display name found through
 * localization or by splitting the raw name into words, the provider icon, size and player count,
 * the win-condition icons, and a completed marker taken from player stats. OnEnable subscribes to
 * the button's click events and OnDisable removes them; each handler passes this entry to
 * OnClicked or OnDoubleClicked. A single click also turns on the selected frame. IsCompleted
 * relies on MapData and the stats reader, so Initialize must run before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyMapSelectMenuEntry : MonoBehaviour, IUISelectableHolder
    {
        /// <summary>
        /// Raised with this entry before its selected frame is shown; this class never calls
        /// Deselect itself, so clearing other rows is up to subscribers.
        /// </summary>
        public Action<LobbyMapSelectMenuEntry> OnClicked;
        public Action<LobbyMapSelectMenuEntry> OnDoubleClicked;
        
        [SerializeField]
        private UIButton _button;
        public UIButton Button => _button;

        [SerializeField]
        private UITextMesh _numPlayers;
        
        [SerializeField]
        private UITextMesh _mapSize;
        
        [SerializeField]
        private UITextMesh _tagText;

        [SerializeField]
        private UIImage _tagTooltipImage;
        
        [SerializeField]
        private UIImage _icon;
        
        [SerializeField]
        private UIImage _selectedFrame;

        [SerializeField]
        private Sprite _localMapIcon;
        [SerializeField]
        private Sprite _downloadedMapIcon;
        [SerializeField]
        private Sprite _randomMapIcon;
        [SerializeField]
        private Sprite _normalMapIcon;

        /// <summary>
        /// FormerlySerializedAs lets Unity load values that were saved under the old field name
        /// into this field.
        /// </summary>
        [FormerlySerializedAs("_playedContainer")]
        [SerializeField]
        private GameObject _completedContainer;

        [Header("Win Conditions")]
        [SerializeField]
        private UIImage[] _winconditionIcons;

        [SerializeField]
        private Sprite _lastTeamStandingSprite;
        
        [SerializeField]
        private Sprite _beaconsSprite;

        [SerializeField]
        private Sprite _findTheEntitySprite;

        [SerializeField]
        private Sprite _fallbackSprite;

        private Vector2Int _size;
        private IPlayerStatsReader _playerStatsReader;

        public MapProviderData MapData { get; private set; }
        public int Players { get; private set; }
        public MapFormat.AdventureMapMetadata MetaData { get; private set; }
        public MapFormat Map { get; private set; }
        public string PrettyMapName { get; private set; }
        /// <summary>
        /// Only the width is reported, so a 144 x 120 map gives 144.
        /// </summary>
        public int Size => _size.x;

        private void OnEnable()
        {
            _button.OnClicked += HandleEntryClicked;
            _button.OnDoubleClicked += HandleEntryDoubleClicked;
            // The coroutine checks truncation 0.1 seconds later, so it sees tag text assigned
            // within that delay.
            StartCoroutine(AddTooltipsToOverflow());
        }

        public bool IsCompleted()
        {
            // A map counts as completed when any stats record whose Id equals MapData.path has at
            // least one win, in the offline, online or campaign stats. The campaign stats are cast
            // to IPlayerStatsDomain to reach AllMapStats.
            return _playerStatsReader.ReadonlyStats.OfflineReadonly.AllMapStats.Any(stat => MapData.path == stat.Id && stat.GamesWon > 0) ||
                   _playerStatsReader.ReadonlyStats.OnlineReadonly.AllMapStats.Any(stat => MapData.path == stat.Id && stat.GamesWon > 0) ||
                   ((IPlayerStatsDomain)_playerStatsReader.ReadonlyStats.CampaignsReadonly).AllMapStats.Any(stat => MapData.path == stat.Id && stat.GamesWon > 0);
        }

        private void OnDisable()
        {
            // Removing the handlers here matches the subscriptions in OnEnable, so enabling the
            // row again does not add a second subscription.
            _button.OnClicked -= HandleEntryClicked;
            _button.OnDoubleClicked -= HandleEntryDoubleClicked;
        }

        private void HandleEntryClicked()
        {
            OnClicked?.Invoke(this);
            SetSelected();
        }

        private void HandleEntryDoubleClicked()
        {
            OnDoubleClicked?.Invoke(this);
        }

        public void SetSelected()
        {
            _selectedFrame.Active = true;
        }

        public void Deselect()
        {
            _selectedFrame.Active = false;
        }

        public void Initialize(MapProviderData mapData, MapFormat mapFormat, ILocalizationHandler loc, IPlayerStatsReader playerStatsReader)
        {
            var meta = mapFormat.Metadata;

            MapData = mapData;
            MetaData = meta;
            Map = mapFormat;

            _playerStatsReader = playerStatsReader;
            
            var numPlayers = meta.GetHumanPlayerCount();
            var size = meta.Size;

            // gather tags
            
            _tagText.Text = "";
            
            var tagTooltipText = "";
            
            // Each tag adds its styled name and description to the tooltip and its name to the
            // row. For tags A and B the tooltip becomes "A\nDescA\n\nB\nDescB" and the row text
            // becomes "A, B".
            for (int i = 0; i < meta.MapTags.Length; i++)
            {
                var tag = meta.MapTags[i];

                if (tag == MapTag.None)
                    continue;
                
                if (i > 0)
                {
                    _tagText.Text += ", ";
                    tagTooltipText += "\n";
                }

                tagTooltipText += loc.GetText($"DataTypes/MapTag/{tag}").Limestone();
                tagTooltipText += "\n";
                tagTooltipText += loc.GetText($"DataTypes/MapTag/{tag}/Description");

                _tagText.Text += loc.GetText($"DataTypes/MapTag/{tag}");
            }

            // The tooltip icon is shown only when at least one tag name was added.
            _tagTooltipImage.Active = _tagText.Text.Length > 0;
            _tagTooltipImage.SetTooltip("", tagTooltipText);
            
            // Get icon for map
            
            _size = size;
            Players = numPlayers;
            
            PrettyMapName = string.Empty;
            // When the metadata has a name, the key SkirmishText/<provider name>/Name is tried
            // first. If that key is missing, the metadata name itself is used as the key, and the
            // prettified key is passed to TryGetText as the second argument.
            if (!string.IsNullOrEmpty(mapFormat.Metadata.Name))
            {
                var skirmishTitleKey = "SkirmishText/" + MapData.name + "/Name";
                if (!loc.HasKey(skirmishTitleKey))
                {
                    skirmishTitleKey = mapFormat.Metadata.Name;
                }

                // For community authored maps, the mapformat name holds the potentially localized name
                PrettyMapName = loc.TryGetText(skirmishTitleKey, PrettifyMapName(skirmishTitleKey, loc));
            }
            else
            {
                // With no metadata name, the provider's name is localized, or split into words
                // when it has no key.
                PrettyMapName = PrettifyMapName(MapData.name, loc);
            }

            // The provider type picks the label format and the icon. Any type not listed here
            // shows the plain name and the normal icon.
            switch (mapData.type)
            {
                case MapProviderType.File:
                    _button.Text = loc.GetText("Lobby/MapSelect/LocalMapFormat", PrettyMapName);
                    _icon.Sprite = _localMapIcon;
                    break;
                case MapProviderType.Steam:
                    _button.Text = loc.GetText("Lobby/MapSelect/DownloadedMapFormat", PrettyMapName);
                    _icon.Sprite = _downloadedMapIcon;
                    break;
                case MapProviderType.Random:
                    _button.Text = loc.GetText("Lobby/MapSelect/RandomMapFormat", PrettyMapName);
                    _icon.Sprite = _randomMapIcon;
                    break;
                default:
                    _button.Text = PrettyMapName;
                    _icon.Sprite = _normalMapIcon;
                    break;
            }
            
            _icon.SetTooltip(loc.GetText($"DataTypes/MapProviderType/{mapData.type}"));
            
            _icon.SetNativeSize();

            // A width of zero shows "-"; a size of (144, 120) shows "144 x 120".
            _mapSize.text = size.x != 0 ? $"{size.x} x {size.y}" : "-";
            _numPlayers.text = numPlayers != 0 ? $"{numPlayers}" : "-";

            // Icons past the number of win conditions are hidden. Conditions past the number of
            // icons get no icon, so 3 icons and 2 conditions leave the third icon hidden.
            for (int i = 0; i < _winconditionIcons.Length; i++)
            {
                _winconditionIcons[i].Active = i < meta.WinConditions.Length;

                if (_winconditionIcons[i].Active)
                {
                    // FindTheEntity reads its Description key, while the other conditions read
                    // their Objective key.
                    if (meta.WinConditions[i] != AdventureWinCondition.FindTheEntity)
                    {
                        _winconditionIcons[i].SetTooltip(loc.GetText($"GameModes/{meta.WinConditions[i]}/Name"), loc.GetText($"GameModes/{meta.WinConditions[i]}/Objective"));
                    }
                    else
                    {
                        _winconditionIcons[i].SetTooltip(loc.GetText("GameModes/FindTheEntity/Name"), loc.GetText("GameModes/FindTheEntity/Description"));
                    }
                    
                    // Empty and any unlisted condition both use the fallback sprite.
                    var sprite = meta.WinConditions[i] switch
                    {
                        AdventureWinCondition.Beacons => _beaconsSprite,
                        AdventureWinCondition.FindTheEntity => _findTheEntitySprite,
                        AdventureWinCondition.LastTeamStanding => _lastTeamStandingSprite,
                        AdventureWinCondition.Empty => _fallbackSprite,
                        _ => _fallbackSprite,
                    };

                    _winconditionIcons[i].Sprite = sprite;
                    _winconditionIcons[i].SetNativeSize();

                    // Set after SetNativeSize, this shrinks each icon to 80% of its native size.
                    _winconditionIcons[i].Scale = new Vector3(0.8f, 0.8f, 0.8f);
                }  
            }
            
            _completedContainer.SetActive(IsCompleted());
        }

        private IEnumerator AddTooltipsToOverflow()
        {
            yield return new WaitForSeconds(0.1f);
            // Details are attached only when the tag text is not empty and TextMeshPro reports it
            // as truncated.
            if (!string.IsNullOrEmpty(_tagText.Text) && _tagText.isTextTruncated)
            {
                _tagText.SetDetails(new PlainTextDetails { Text = _tagText.Text });
            }
        }

        /// <summary>
        /// Returns the localized skirmish name when its key exists; otherwise returns the raw name
        /// split into words.
        /// </summary>
        public static string PrettifyMapName(string mapName, ILocalizationHandler loc)
        {
            var skirmishTitleKey = "SkirmishText/" + mapName + "/Name";
            if (!loc.HasKey(skirmishTitleKey))
            {
                return AddSpacesToSentence(mapName, true);
            }
            return loc.GetText(skirmishTitleKey);
        }

        public UnityEngine.UI.Selectable GetSelectable() => _button.GetSelectable();

        /// <summary>
        /// Inserts a space before an uppercase letter whose previous character is neither a space
        /// nor uppercase. With preserveAcronyms, it also inserts a space before an uppercase letter
        /// that follows another uppercase letter and is followed by a character that is not
        /// uppercase, so a run of capitals stays together. For example, "TheHUDMap" becomes "The
        /// HUD Map".
        /// </summary>
        public static string AddSpacesToSentence(string text, bool preserveAcronyms)
        {
            // Null, empty or whitespace-only input returns an empty string, which also guards the
            // read of text[0].
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;
            // The capacity is doubled because at most one space is added per character.
            var newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                    if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                        (preserveAcronyms && char.IsUpper(text[i - 1]) &&
                         i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                        newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }
    }
}
