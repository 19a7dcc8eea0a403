/*
 * Builds the lobby's map filter dropdowns and stores each option's on/off state in player prefs.
 * Each key is "MapFilter" plus the category and the enum value name. BuildMenu fills every
 * dropdown once from those prefs and hooks up its toggle handler. Each handler turns the dropdown
 * index back into a value, writes the pref, raises OnFiltersUpdated and re-checks the clear
 * button. The public getters read the same keys and return every allowed value when nothing in a
 * category is selected, so an empty selection filters nothing. IsMapMatchingDesiredSize sorts a
 * numeric map size into the size buckets the size filter uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Content;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using Zenject;
using MapProviderType = SongsOfConquest.Server.Adventure.Map.Provider.MapProviderType;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    /// <summary>
    /// Awake reads the injected fields, so they must be set before it runs.
    /// </summary>
    public class LobbyMapFilters : MonoBehaviour
    {
        [SerializeField] private UIFilterDropdown _winConditionDropdown;
        [SerializeField] private UIFilterDropdown _mapTagDropdown;
        [SerializeField] private UIFilterDropdown _mapTypeDropdown;
        [SerializeField] private UIFilterDropdown _playersDropdown;
        [SerializeField] private UIFilterDropdown _sizeDropdown;
        [SerializeField] private UIFilterDropdown _playedDropdown;
        [SerializeField] private UIButton _clearButton;

        [Header("Content profile")]
        [SerializeField] private GameObject _contentProfileContainer;
        [SerializeField] private UIFilterDropdown _contentProfileDrowdown;

        [Inject] private IPlayerPrefs _playerPrefs;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private NetworkLocation _networkLocation;
        [Inject] private IInputManager _inputManager;

        /// <summary>
        /// Raised after a toggle handler has written its new pref value and before the clear button
        /// is re-evaluated.
        /// </summary>
        public Action OnFiltersUpdated;

        /// <summary>
        /// Each array maps a dropdown option index to the integer value of the enum member shown
        /// there. Slots are filled in GetValues order, and each array's length is the enum's name
        /// count.
        /// </summary>
        private int[] _contentProfileMappings;
        private int[] _winConditionMappings;
        private int[] _tagMappings;
        private int[] _sizeMapping;

        /// <summary>
        /// The clear button is subscribed before the menu is built. Its visibility is then set from
        /// the states the dropdowns were built with.
        /// </summary>
        private void Awake()
        {
            _clearButton.OnClicked += HandleClearClicked;

            BuildMenu();
            EvaluateClearButton();
        }

        /// <summary>
        /// Shows the clear button when any of these six dropdowns has an active filter, and always
        /// while the input mode is gamepad. The content profile dropdown is not part of this check.
        /// </summary>
        private void EvaluateClearButton()
        {
            _clearButton.gameObject.SetActive(
                !_winConditionDropdown.NoFiltersActive()
                || !_mapTagDropdown.NoFiltersActive()
                || !_mapTypeDropdown.NoFiltersActive()
                || !_playersDropdown.NoFiltersActive()
                || !_sizeDropdown.NoFiltersActive()
                || !_playedDropdown.NoFiltersActive()
                || _inputManager.CurrentInputMode == InputMode.Gamepad
            );
        }

        private void BuildMenu()
        {
            // The container and the dropdown are shown only when the debug content profile setting
            // is Playtest or Total_War. The options below are built either way.
            _contentProfileContainer.SetActive(_clientSettings.Debug.ContentProfile == ContentProfileType.Playtest
                                               || _clientSettings.Debug.ContentProfile
                                               == ContentProfileType.Total_War);

            _contentProfileDrowdown.gameObject.SetActive(
                _clientSettings.Debug.ContentProfile
                == ContentProfileType.Playtest
                || _clientSettings.Debug.ContentProfile
                == ContentProfileType.Total_War);

            _contentProfileMappings = new int[Enum.GetNames(typeof(ContentProfileType)).Length];
            _contentProfileDrowdown.OnToggleChanged += HandleContentProfileChanged;

            // Option index i and mapping slot i both follow GetValues order, so
            // HandleContentProfileChanged can find the enum value from the index it is given.
            // Prefs default to true, so an option with no stored value starts on.
            for (var i = 0; i < Enum.GetValues(typeof(ContentProfileType)).Length; i++)
            {
                var contentProfileType = ((ContentProfileType[])Enum.GetValues(typeof(ContentProfileType)))[i];
                _contentProfileMappings[i] = (int)contentProfileType;
                var value = IsContentProfileTypeSelected(contentProfileType);
                _contentProfileDrowdown.AddOption(contentProfileType.ToString(),
                    value,
                    true,
                    "");
            }
            _winConditionMappings = new int[Enum.GetNames(typeof(AdventureWinCondition)).Length];
            _winConditionDropdown.OnToggleChanged += HandleWinConditionChanged;

            for (var i = 0; i < Enum.GetValues(typeof(AdventureWinCondition)).Length; i++)
            {
                var winCondition = ((AdventureWinCondition[])Enum.GetValues(typeof(AdventureWinCondition)))[i];
                _winConditionMappings[i] = (int)winCondition;
                var value = GetWinCondition(winCondition);
                var winConditionName = _localizationHandler.GetText($"GameModes/{winCondition.ToString()}/Name");
                
                // FindTheEntity takes its tooltip from the Description key and Remixed gets an
                // empty tooltip. Every other win condition uses its Objective key.
                var objectiveTooltip = "";
                if (winCondition == AdventureWinCondition.FindTheEntity)
                {
                    objectiveTooltip = _localizationHandler.GetText($"GameModes/FindTheEntity/Description");
                }
                else if (winCondition != AdventureWinCondition.Remixed) 
                {
                    objectiveTooltip = _localizationHandler.GetText($"GameModes/{winCondition.ToString()}/Objective");
                }
                

                _winConditionDropdown.AddOption(
                    winConditionName,
                    value,
                    true,
                    objectiveTooltip);
            }

            _tagMappings = new int[Enum.GetNames(typeof(MapTag)).Length];
            _mapTagDropdown.OnToggleChanged += HandleMapTagChanged;

            for (var i = 0; i < Enum.GetValues(typeof(MapTag)).Length; i++)
            {
                var mapTag = ((MapTag[])Enum.GetValues(typeof(MapTag)))[i];

                // Unknown gets no option, so every later tag sits one dropdown index below its
                // mapping slot. The slot for Unknown stays 0. HandleMapTagChanged undoes this
                // shift.
                if (mapTag == MapTag.Unknown)
                {
                    continue;
                }

                _tagMappings[i] = (int)mapTag;
                var value = GetMapTag(mapTag);
                var mapTagName = _localizationHandler.GetText($"DataTypes/MapTag/{mapTag.ToString()}");
                var mapTagTooltip = _localizationHandler.GetText($"DataTypes/MapTag/{mapTag.ToString()}/Description");
                _mapTagDropdown.AddOption(mapTagName, value, true, mapTagTooltip);
            }

            // Two fixed options: index 0 is Completed and index 1 is NotCompleted.
            // HandleMapPlayedToggle relies on this order.
            _playedDropdown.OnToggleChanged += HandleMapPlayedToggle;
            var completedText = _localizationHandler.GetText("Lobby/MapSelect/Filter/FilterButton/Completed");
            var notCompletedText = _localizationHandler.GetText("Lobby/MapSelect/Filter/FilterButton/NotCompleted");
            _playedDropdown.AddOption(completedText, GetMapCompletedFilterState(), true, "");
            _playedDropdown.AddOption(notCompletedText, GetMapNotCompletedFilterState(), true, "");

            _mapTypeDropdown.OnToggleChanged += HandleMapTypeChanged;

            for (var i = 0; i < Enum.GetValues(typeof(MapProviderType)).Length; i++)
            {
                var mapProviderType = ((MapProviderType[])Enum.GetValues(typeof(MapProviderType)))[i];
                // Cartographer gets no option and has no mapping array. HandleMapTypeChanged
                // recovers the enum value from the dropdown index alone.
                if (mapProviderType == MapProviderType.Cartographer)
                {
                    continue;
                }

                var value = GetMapProviderType(mapProviderType);
                var mapProviderTypeName =
                    _localizationHandler.GetText($"DataTypes/MapProviderType/{mapProviderType.ToString()}");
                _mapTypeDropdown.AddOption(mapProviderTypeName, value, true, "");
            }

            _playersDropdown.OnToggleChanged += HandlePlayersChanged;

            // Options are the player counts 1 to 8 at indices 0 to 7. In multiplayer (in-game or
            // remote guest), count 1 is always built off and is the only option that passes false
            // as the third AddOption argument.
            for (var i = 1; i <= 8; i++)
            {
                var isMultiplayer = _networkLocation == NetworkLocation.IngameMultiplayer
                                    || _networkLocation == NetworkLocation.RemoteMultiplayerGuest;
                var value = GetPlayers(i, isMultiplayer);
                _playersDropdown.AddOption(i.ToString(), value, !isMultiplayer || i != 1, "");
            }

            _sizeDropdown.OnToggleChanged += HandleMapSizeChanged;

            // Slot i holds the int value of the i-th MapSize in GetValues order, which
            // HandleMapSizeChanged reads back.
            _sizeMapping = new int[Enum.GetNames(typeof(MapSize)).Length];
            for (var i = 0; i < Enum.GetValues(typeof(MapSize)).Length; i++)
            {
                var mapSize = ((MapSize[])Enum.GetValues(typeof(MapSize)))[i];
                _sizeMapping[i] = (int)mapSize;
                var value = IsSizeSelected(mapSize);
                var mapSizeName = _localizationHandler.GetText($"Adventure/MapSize/{mapSize.ToString()}");
                _sizeDropdown.AddOption(mapSizeName, value, true, "");
            }
        }

        /// <summary>
        /// Detaches every handler that Awake and BuildMenu attached, including the content profile
        /// handler.
        /// </summary>
        private void OnDestroy()
        {
            _contentProfileDrowdown.OnToggleChanged -= HandleContentProfileChanged;
            _winConditionDropdown.OnToggleChanged -= HandleWinConditionChanged;
            _mapTagDropdown.OnToggleChanged -= HandleMapTagChanged;
            _mapTypeDropdown.OnToggleChanged -= HandleMapTypeChanged;
            _playersDropdown.OnToggleChanged -= HandlePlayersChanged;
            _sizeDropdown.OnToggleChanged -= HandleMapSizeChanged;
            _playedDropdown.OnToggleChanged -= HandleMapPlayedToggle;
            _clearButton.OnClicked -= HandleClearClicked;
        }

        /// <summary>
        /// Turns every option in all seven dropdowns off. This method writes no pref and raises no
        /// event itself, so stored filters and the clear button change only if SetAll fires
        /// OnToggleChanged. With everything stored off, each getter falls back to returning all
        /// allowed values.
        /// </summary>
        private void HandleClearClicked()
        {
            _winConditionDropdown.SetAll(false);
            _mapTagDropdown.SetAll(false);
            _mapTypeDropdown.SetAll(false);
            _playersDropdown.SetAll(false);
            _sizeDropdown.SetAll(false);

            _contentProfileDrowdown.SetAll(false);
            _playedDropdown.SetAll(false);
        }

        /// <summary>
        /// Returns the content profiles whose pref is on, or every profile when none is. For
        /// example, only Playtest on gives just Playtest, while all off gives every value, the same
        /// result as all on.
        /// </summary>
        public IEnumerable<ContentProfileType> GetContentProfiles()
        {
            var contentProfileTypeList = ((ContentProfileType[])Enum.GetValues(typeof(ContentProfileType))).Where(
                (profile) =>
                {
                    return IsContentProfileTypeSelected(profile);
                }).ToList();

            if (contentProfileTypeList.Count == 0)
            {
                return (ContentProfileType[])Enum.GetValues(typeof(ContentProfileType));
            }

            return contentProfileTypeList;
        }

        private bool IsContentProfileTypeSelected(ContentProfileType contentProfileType)
        {
            // The key format must match the prefKey in HandleContentProfileChanged exactly. The
            // default of true makes a profile with no stored pref count as selected.
            var contentProfilePrefName = $"MapFilterContentProfileContentProfileType{contentProfileType.ToString()}";

            return _playerPrefs.GetBool(contentProfilePrefName, true);
        }

        private void HandleContentProfileChanged(int dropdownIndex, bool newValue)
        {
            // The mapping turns the option position into the enum's int value. That value is cast
            // back to get the name used in the key.
            var intType = _contentProfileMappings[dropdownIndex];

            var prefKey = $"MapFilterContentProfileContentProfileType{((ContentProfileType)intType).ToString()}";

            _playerPrefs.SetBool(prefKey, newValue);

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        private void HandleMapSizeChanged(int dropdownIndex, bool newValue)
        {
            // Same flow as the content profile handler, but through _sizeMapping. The key matches
            // the one IsSizeSelected reads.
            var intType = _sizeMapping[dropdownIndex];

            var prefKey = $"MapFilterMapSize{((MapSize)intType).ToString()}";

            _playerPrefs.SetBool(prefKey, newValue);

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        /// <summary>
        /// Returns the sizes whose pref is on, or every MapSize value when none is.
        /// </summary>
        public IEnumerable<MapSize> GetSizes()
        {
            var sizeTypeList = ((MapSize[])Enum.GetValues(typeof(MapSize))).Where((size) =>
            {
                return IsSizeSelected(size);
            }).ToList();
            
            if (sizeTypeList.Count == 0)
            {
                return (MapSize[])Enum.GetValues(typeof(MapSize));
            }
            
            return sizeTypeList;
        }

        private bool IsSizeSelected(MapSize size)
        {
            var mapSizePrefName = $"MapFilterMapSize{size.ToString()}";
            
            return _playerPrefs.GetBool(mapSizePrefName, true);
        }

        /// <summary>
        /// Sorts a numeric map size into the named sizes, with upper bounds 55, 95, 140 and 205.
        /// Each bound belongs to the smaller bucket: 95 is Medium, 96 is Large and 206 is Colossal.
        /// Any MapSize value outside these five cases throws.
        /// </summary>
        public bool IsMapMatchingDesiredSize(int actualSize, MapSize desiredMapSize)
        {
            switch (desiredMapSize)
            {
                case MapSize.Small:
                    return actualSize <= 55;
                case MapSize.Medium:
                    return actualSize > 55 && actualSize <= 95;
                case MapSize.Large:
                    return actualSize > 95 && actualSize <= 140;
                case MapSize.Huge:
                    return actualSize > 140 && actualSize <= 205;
                case MapSize.Colossal:
                    return actualSize > 205;
            }

            throw new ArgumentOutOfRangeException(nameof(desiredMapSize), desiredMapSize, "Invalid map size.");
        }

        private void HandleMapPlayedToggle(int dropdownIndex, bool newValue)
        {
            // Index 0 writes the Completed pref and index 1 the NotCompleted pref. Any other index
            // writes nothing, but the event still fires.
            if (dropdownIndex == 0)
            {
                _playerPrefs.SetBool("MapFilterCompleted", newValue);
            }

            if (dropdownIndex == 1)
            {
                _playerPrefs.SetBool("MapFilterNotCompleted", newValue);
            }

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        private void HandleMapTypeChanged(int dropdownIndex, bool newValue)
        {
            // The map type options leave out Cartographer, so dropdown index 2 and each after it
            // stand for the enum value one higher. The index is cast straight to MapProviderType after this, so the remap must
            // happen first.
            if (dropdownIndex >= 2)
            {
                dropdownIndex++;
            }

            // After the remap the key uses the enum name, which matches the key
            // GetMapProviderType(MapProviderType) reads.
            var mapType = (MapProviderType)dropdownIndex;
            var prefKey = $"MapFilterMapProviderType{mapType.ToString()}";

            _playerPrefs.SetBool(prefKey, newValue);

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        private void HandleWinConditionChanged(int dropdownIndex, bool newValue)
        {
            // Same index-to-value lookup as the content profile handler, here through
            // _winConditionMappings.
            var intType = _winConditionMappings[dropdownIndex];

            var prefKey = $"MapFilterAdventureWinCondition{((AdventureWinCondition)intType).ToString()}";

            _playerPrefs.SetBool(prefKey, newValue);

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        public IEnumerable<AdventureWinCondition> GetWinConditions()
        {
            // Returns the win conditions whose pref is on, or every value when none is selected.
            var challengeTypeList = ((AdventureWinCondition[])Enum.GetValues(typeof(AdventureWinCondition)))
                .Where((winCondition) => { return GetWinCondition(winCondition); }).ToList();

            if (challengeTypeList.Count == 0)
            {
                return (AdventureWinCondition[])Enum.GetValues(typeof(AdventureWinCondition));
            }

            return challengeTypeList;
        }

        /// <summary>
        /// Returns whether the win condition's option is selected, true when no pref is stored. The
        /// key must match the one HandleWinConditionChanged writes.
        /// </summary>
        private bool GetWinCondition(AdventureWinCondition winCondition)
        {
            var winConditionPrefName = $"MapFilterAdventureWinCondition{winCondition.ToString()}";
            
            return _playerPrefs.GetBool(winConditionPrefName, true);
        }

        private void HandleMapTagChanged(int dropdownIndex, bool newValue)
        {
            // Undoes the Unknown skip from BuildMenu by comparing the index with Unknown's integer
            // value. This maps correctly only while that value equals Unknown's position in
            // GetValues order. For example, if Unknown were value 3, dropdown index 3 would read
            // slot 4.
            if (dropdownIndex >= (int)MapTag.Unknown)
            {
                // Skip Unknown
                dropdownIndex++;
            }

            var intType = _tagMappings[dropdownIndex];

            var prefKey = $"MapFilterMapTag{((MapTag)intType).ToString()}";

            _playerPrefs.SetBool(prefKey, newValue);

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        public IEnumerable<MapTag> GetTags()
        {
            // Unknown is left out of both the selection and the fallback, so it is never returned
            // even though its pref defaults to true.
            var mapTags = ((MapTag[])Enum.GetValues(typeof(MapTag)))
                .Where((tag) => { return GetMapTag(tag) && tag != MapTag.Unknown; }).ToList();

            if (mapTags.Count == 0)
            {
                return Enum.GetValues(typeof(MapTag)).Cast<MapTag>().Where((value) => value != MapTag.Unknown);
            }

            return mapTags;
        }

        private bool GetMapTag(MapTag mapTag)
        {
            // The key must match the one HandleMapTagChanged writes. An unset tag counts as
            // selected.
            return _playerPrefs.GetBool($"MapFilterMapTag{mapTag.ToString()}", true);
        }

        public IEnumerable<MapProviderType> GetMapProviderType()
        {
            // Cartographer is left out of both the selection and the fallback, so it is never
            // returned.
            var mapProviderTypes = ((MapProviderType[])Enum.GetValues(typeof(MapProviderType)))
                .Where((mapProviderType) =>
                {
                    return GetMapProviderType(mapProviderType) && mapProviderType != MapProviderType.Cartographer;
                }).ToList();

            if (mapProviderTypes.Count == 0)
            {
                return ((MapProviderType[])Enum.GetValues(typeof(MapProviderType))).Where((value) =>
                    value != MapProviderType.Cartographer);
            }

            return mapProviderTypes;
        }

        private bool GetMapProviderType(MapProviderType providerType)
        {
            return _playerPrefs.GetBool($"MapFilterMapProviderType{providerType.ToString()}", true);
        }

        public bool GetMapCompletedFilterState()
        {
            // Unlike the other filters, both completion options start off when no pref is stored.
            return _playerPrefs.GetBool("MapFilterCompleted", defaultValue: false);
        }

        public bool GetMapNotCompletedFilterState()
        {
            return _playerPrefs.GetBool("MapFilterNotCompleted", defaultValue: false);
        }

        private void HandlePlayersChanged(int dropdownIndex, bool newValue)
        {
            // Index 0 stands for one player, so the key uses dropdownIndex + 1. For example, index
            // 3 writes MapFilterPlayers4.
            _playerPrefs.SetBool($"MapFilterPlayers{(dropdownIndex + 1).ToString()}", newValue);

            OnFiltersUpdated.SafeInvoke();
            EvaluateClearButton();
        }

        /// <summary>
        /// Collects the counts 1 to 8 whose option is on; in multiplayer, 1 is always excluded
        /// through GetPlayers(int, bool). With none selected it returns 1 to 8, or 2 to 8 in
        /// multiplayer.
        /// </summary>
        public IEnumerable<int> GetPlayers()
        {
            var loc = _networkLocation;
            var isMultiplayer = loc == NetworkLocation.IngameMultiplayer
                                || loc == NetworkLocation.RemoteMultiplayerGuest;

            var playerAmounts = new List<int>();
            for (var i = 1; i <= 8; i++)
            {
                if (GetPlayers(i, isMultiplayer))
                {
                    playerAmounts.Add(i);
                }
            }

            if (playerAmounts.Count == 0)
            {
                for (var i = 1; i <= 8; i++)
                {
                    if (!isMultiplayer || i >= 2)
                    {
                        playerAmounts.Add(i);
                    }
                }
            }

            return playerAmounts;
        }

        private bool GetPlayers(int playerAmount, bool isMultiplayer)
        {
            // In multiplayer a count below 2 is rejected before the pref is read, so a stored true
            // for one player is ignored there. Other counts default to true.
            if (isMultiplayer && playerAmount < 2)
            {
                return false;
            }

            return _playerPrefs.GetBool($"MapFilterPlayers{playerAmount.ToString()}", true);
        }
    }
}
