/*
 * Runs the host's map picker in the lobby: it builds one row per available map, filters and sorts
 * those rows, shows details for the chosen map, and returns the choice through an asynchronous
 * result. Initialize subscribes the buttons and filters and builds the rows, Show opens the panel
 * and hands out a fresh Async, and Select, Cancel or a double-click closes the panel and completes
 * that Async with the selected map or null. The row list, the selected map and the pending Async
 * are shared by every handler. Dispose undoes the subscriptions and destroys the rows.
 */
namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    using Common.Localization;
    using Common.Map;
    using InputManagement;
    using Fennelia.Utilities;
    using Server.Adventure.Map.Provider;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;
    using UI = SongsOfConquest.Client.UI;
    using SongsOfConquest.Client.UI;
    using Common.Lobby;
    using SongsOfConquest.Adventure.Map;
    using UnityEngine.EventSystems;
    using Common;
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    public class LobbyMapSelectMenu : IInitializable, IDisposable, ILobbyMapSelectMenu
    {
        /// <summary>
        /// Scene references set in the inspector. Nothing here is null-checked, so every field must
        /// be assigned before Initialize runs.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public CanvasGroup        CanvasGroup;
            public UITransform        Container;
            public RawImage           LevelMinimap;
            public UITextMesh         MapNameHeader;
            public UITextMesh         MapInfo;
            public UITransform        LevelContainer;
            public UIButton           SelectButton;
            public UIButton           CancelButton;
            public UISelectionLayer   SelectionLayer;
            public AutoScrollToSelected    AutoScroller;
            /// <summary>
            /// Instantiated once per map under LevelContainer. Each copy is wired to the click and
            /// double-click handlers until DespawnAllEntries removes it.
            /// </summary>
            public LobbyMapSelectMenuEntry EntryPrefab;
            /// <summary>
            /// This container and NoMapSelectedContainer are always toggled to opposite states, so
            /// exactly one of them is visible.
            /// </summary>
            public GameObject         MapSelectedContainer;
            public GameObject         NoMapSelectedContainer;

            /// <summary>
            /// Source of all the filter sets that FilterEntries reads. Its OnFiltersUpdated event
            /// triggers refiltering.
            /// </summary>
            [Header("Filter")]
            public LobbyMapFilters Filters;
            
            /// <summary>
            /// Each handler reads only its own button's CurrentSortMode when that button is
            /// clicked. Show resets only the name, players and size buttons.
            /// </summary>
            [Header("Table Sort buttons")]
            public TableSortUIButton SortSizeButton;
            public TableSortUIButton SortPlayersButton;
            public TableSortUIButton SortNameButton;
            public TableSortUIButton SortTagButton;
            public TableSortUIButton SortWinConditionButton;
            public TableSortUIButton SortTypeButton;
        }
        
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private ITime          _time;

        private readonly Settings                     _settings;
        private readonly IAdventureMapProvider        _mapProvider;
        private readonly IClientLobbyFacade           _lobbyFacade;
        private readonly Client.Settings.IClientSettings _clientSettings;
        private readonly ILocalizationHandler         _localizationHandler;
        private readonly IInputManager                _inputManager;
        private readonly UI.IUISelectionLayerStack    _selectionLayerStack;
        private readonly IAsyncTaskProcessor          _asyncTaskProcessor;
        private readonly IRandomMapGenerator          _randomMapGenerator;
        
        /// <summary>
        /// Non-null only between Show and the next completion. CompleteAsync clears it so the same
        /// result cannot be completed twice.
        /// </summary>
        private Async<MapProviderData?>        _completionAsync     = null;
        /// <summary>
        /// Set only after a map's metadata has loaded. It survives Show, Cancel and filtering, so
        /// the next Show reselects the same row by name.
        /// </summary>
        private MapProviderData                _selectedMap;
        /// <summary>
        /// After SortSiblings runs, this list's order is the reverse of the rows' on-screen order.
        /// </summary>
        private List<LobbyMapSelectMenuEntry> _entries = new();
        [Inject] private IPlayerStatsReader _playerStatsReader;

        [Inject]
        public LobbyMapSelectMenu(
            Settings                  settings,
            IAdventureMapProvider     mapProvider,
            IClientLobbyFacade        lobbyFacade,
            Client.Settings.IClientSettings clientSettings,
            ILocalizationHandler      localizationHandler,
            IInputManager             inputManager,
            UI.IUISelectionLayerStack selectionLayerStack,
            IAsyncTaskProcessor       asyncTaskProcessor,
            IRandomMapGenerator       randomMapGenerator)
        {
            _settings             = settings;
            _mapProvider          = mapProvider;
            _lobbyFacade          = lobbyFacade;
            _clientSettings       = clientSettings;
            _localizationHandler  = localizationHandler;
            _inputManager         = inputManager;
            _selectionLayerStack  = selectionLayerStack;
            _asyncTaskProcessor   = asyncTaskProcessor;
            _randomMapGenerator   = randomMapGenerator;
        }

        /// <summary>
        /// Event subscriptions must happen before SetupLevels so rows created there are handled.
        /// Dispose removes each of them again.
        /// </summary>
        public void Initialize()
        {
            _settings.SelectButton.OnClicked            += HandleSelectClicked;
            _settings.CancelButton.OnClicked            += HandleCancelClicked;
            
            _settings.SortSizeButton.OnClickedSelf          += OnClickedSortBySize;
            _settings.SortNameButton.OnClickedSelf          += OnClickedSortByName;
            _settings.SortPlayersButton.OnClickedSelf       += OnClickedSortByPlayers;
            _settings.SortTagButton.OnClickedSelf           += OnClickedSortByTag;
            _settings.SortWinConditionButton.OnClickedSelf  += OnClickedSortByWinCondition;
            _settings.SortTypeButton.OnClickedSelf          += OnClickedSortByType;

            _settings.Filters.OnFiltersUpdated              += HandleFiltersUpdated;

            SetupLevels();
            // Waits one second on the injected clock, then orders the rows by provider type,
            // descending in the list. SortSiblings reverses that, so the rows appear in ascending
            // type order.
            _asyncTaskProcessor.Delay(1f, _time).Then(() =>
            {
                _entries =
                    _entries.OrderByDescending(x => x.MapData.type)
                        .ToList();
                SortSiblings();
            });
        }

        /// <summary>
        /// Input callbacks are dropped first so no input can reach a menu whose rows are being
        /// destroyed.
        /// </summary>
        public void Dispose()
        {
            _inputManager.Unregister(this);
            
            _settings.SelectButton.OnClicked            -= HandleSelectClicked;
            _settings.CancelButton.OnClicked            -= HandleCancelClicked;
            
            _settings.SortSizeButton.OnClickedSelf          -= OnClickedSortBySize;
            _settings.SortNameButton.OnClickedSelf          -= OnClickedSortByName;
            _settings.SortPlayersButton.OnClickedSelf       -= OnClickedSortByPlayers;
            _settings.SortTagButton.OnClickedSelf           -= OnClickedSortByTag;
            _settings.SortWinConditionButton.OnClickedSelf  -= OnClickedSortByWinCondition;
            _settings.SortTypeButton.OnClickedSelf          -= OnClickedSortByType;
            
             _settings.Filters.OnFiltersUpdated             -= HandleFiltersUpdated;

            DespawnAllEntries();
        }

        private void HandleFiltersUpdated()
        {
            FilterEntries();
        }

        /// <summary>
        /// Decides each row's visibility. A row is hidden by the first check it fails and shown
        /// only if it passes all of them. The pass also finds out whether the selected map is still
        /// visible, which drives the detail panel and the Select button.
        /// </summary>
        private void FilterEntries()
        {
            var isMatchingSelectedMap = false;
            var filterContentProfiles = _settings.Filters.GetContentProfiles();
            var filterWinCondition    = _settings.Filters.GetWinConditions();
            var filterTags            = _settings.Filters.GetTags();
            var filtersMapProviders   = _settings.Filters.GetMapProviderType();
            var filterPlayers         = _settings.Filters.GetPlayers();
            var filterSizes           = _settings.Filters.GetSizes();

            foreach (var entry in _entries)
            {
                // The content-profile check applies only when the debug content profile is set to
                // something other than NotUsed. Otherwise this filter is ignored entirely.
                if (_clientSettings.Debug.ContentProfile != ContentProfileType.NotUsed
                && !filterContentProfiles.Contains(entry.MapData.contentProfile))
                {
                    entry.gameObject.SetActive(false);
                    continue;
                }

                // The filter needs at least one shared value, so a map with an empty win-condition
                // list is hidden under any filter setting. The same holds for the tag check below.
                if (!filterWinCondition.Intersect(entry.MetaData.WinConditions).Any())
                {
                    entry.gameObject.SetActive(false);
                    continue;
                }

                if(!filterTags.Intersect(entry.MetaData.MapTags).Any())
                {
                    entry.gameObject.SetActive(false);
                    continue;
                }

                if(!filtersMapProviders.Contains(entry.MapData.type))
                {
                    entry.gameObject.SetActive(false);
                    continue;
                }

                if(!filterPlayers.Contains(entry.MetaData.Players))
                {
                    entry.gameObject.SetActive(false);
                    continue;
                }

                // Size is matched by the filter object's own rule instead of by equality. The row
                // passes if any chosen size category accepts it.
                if(!filterSizes.Any(size => _settings.Filters.IsMapMatchingDesiredSize(entry.Size, size)))
                {
                    entry.gameObject.SetActive(false);
                    continue;
                }

                entry.gameObject.SetActive(true);
                // Maps are matched by name here, not by path. Two maps with the same name would
                // both count as the selection.
                if (_selectedMap?.name == entry.MapData.name)
                {
                    isMatchingSelectedMap = true;
                }
            }

            // If the selection is filtered out, every row loses its highlight and the Select
            // button is disabled. _selectedMap itself is kept, so it returns once the filter lets
            // it through again.
            if (!isMatchingSelectedMap)
                DeselectAllEntries();
            
            _settings.MapSelectedContainer.SetActive(isMatchingSelectedMap);
            _settings.NoMapSelectedContainer.SetActive(!isMatchingSelectedMap);
            _settings.SelectButton.Interactable = isMatchingSelectedMap;
        }

        /// <summary>
        /// The list is deliberately sorted in the opposite direction to the mode. SortSiblings then
        /// reverses it on screen, so Ascending shows the smallest type at the top. In None mode the
        /// order is kept, but SortSiblings still runs.
        /// </summary>
        private void OnClickedSortByType(IUIButton obj)
        {
            if (_entries.Count <= 0)
                return;

            switch (_settings.SortTypeButton.CurrentSortMode)
            {
                case TableSortUIButton.SortMode.Ascending:
                    _entries = _entries.OrderByDescending(x => x.MapData.type).ToList();
                    break;
                case TableSortUIButton.SortMode.Descending:
                    _entries = _entries.OrderBy(x => x.MapData.type).ToList();
                    break;
                case TableSortUIButton.SortMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SortSiblings();
        }
        
        private void OnClickedSortByWinCondition(IUIButton obj)
        {
            if (_entries.Count <= 0)
                return;

            switch (_settings.SortWinConditionButton.CurrentSortMode)
            {
                case TableSortUIButton.SortMode.Ascending:
                    // The sort key is the win-condition names joined with commas, so maps are
                    // compared by their whole condition list as text. A map with no conditions
                    // gets the empty key, which sorts before any non-empty key.
                    _entries = _entries.OrderByDescending(x => { 
                        if(!x.MetaData.WinConditions.Any())
                            return "";
                        
                        return string.Join(",", x.MetaData.WinConditions.Select(e => e.ToString()));
                    }).ToList();
                    break;
                case TableSortUIButton.SortMode.Descending:
                    _entries = _entries.OrderBy(x => { 
                        if(!x.MetaData.WinConditions.Any())
                            return "";
                        
                        return string.Join(",", x.MetaData.WinConditions.Select(e => e.ToString()));
                    }).ToList();
                    break;
                case TableSortUIButton.SortMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SortSiblings();
        }
        
        private void OnClickedSortByTag(IUIButton obj)
        {
            if (_entries.Count <= 0)
                return;

            switch (_settings.SortTagButton.CurrentSortMode)
            {
                case TableSortUIButton.SortMode.Ascending:
                    _entries = _entries.OrderByDescending(x => { 
                        if(!x.MetaData.MapTags.Any())
                            return "";

                        return string.Join(",", x.MetaData.MapTags.Select(e => e.ToString()));
                    }).ToList();
                    break;
                case TableSortUIButton.SortMode.Descending:
                    _entries = _entries.OrderBy(x => { 
                        if(!x.MetaData.MapTags.Any())
                            return "";
                        
                        return string.Join(",", x.MetaData.MapTags.Select(e => e.ToString()));
                    }).ToList();
                    break;
                case TableSortUIButton.SortMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SortSiblings();
        }
        
        /// <summary>
        /// This follows the same inverted pattern as the type sort, keyed on the row's player
        /// count.
        /// </summary>
        private void OnClickedSortByPlayers(IUIButton obj)
        {
            if (_entries.Count <= 0)
                return;

            switch (_settings.SortPlayersButton.CurrentSortMode)
            {
                case TableSortUIButton.SortMode.Ascending:
                    _entries = _entries.OrderByDescending(x => x.Players).ToList();
                    break;
                case TableSortUIButton.SortMode.Descending:
                    _entries = _entries.OrderBy(x => x.Players).ToList();
                    break;
                case TableSortUIButton.SortMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SortSiblings();
        }
        
        /// <summary>
        /// Sorts by the row's display name rather than MapData.name, so the order follows the text
        /// the user sees.
        /// </summary>
        private void OnClickedSortByName(IUIButton obj)
        {
            if (_entries.Count <= 0)
                return;

            switch (_settings.SortNameButton.CurrentSortMode)
            {
                case TableSortUIButton.SortMode.Ascending:
                    _entries = _entries.OrderByDescending(x => x.PrettyMapName).ToList();
                    break;
                case TableSortUIButton.SortMode.Descending:
                    _entries = _entries.OrderBy(x => x.PrettyMapName).ToList();
                    break;
                case TableSortUIButton.SortMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SortSiblings();
        }
        
        /// <summary>
        /// Rows are compared by their Size value. Because of the list reversal, Ascending puts the
        /// smallest map on top.
        /// </summary>
        private void OnClickedSortBySize(IUIButton obj)
        {
            if (_entries.Count <= 0)
                return;

            switch (_settings.SortSizeButton.CurrentSortMode)
            {
                case TableSortUIButton.SortMode.Ascending:
                    _entries = _entries.OrderByDescending(x => x.Size).ToList();
                    break;
                case TableSortUIButton.SortMode.Descending:
                    _entries = _entries.OrderBy(x => x.Size).ToList();
                    break;
                case TableSortUIButton.SortMode.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SortSiblings();
        }

        /// <summary>
        /// Each row in turn is moved to the front, so the last row in the list ends up first on
        /// screen. For example, the list [A, B, C] is shown as C, B, A.
        /// </summary>
        private void SortSiblings()
        {
            for (var i = 0; i < _entries.Count; i++)
            {
                _entries[i].transform.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// Handlers are detached before the objects are destroyed, and the list is cleared
        /// afterwards, so no stale references remain.
        /// </summary>
        private void DespawnAllEntries()
        {
            foreach (var entry in _entries)
            {
                entry.OnClicked -= HandleEntryClicked;
                entry.OnDoubleClicked -= HandleEntryDoubleClicked;
                GameObject.Destroy(entry.gameObject);
            }
            _entries.Clear();
        }

        private void DeselectAllEntries()
        {
            foreach(var entry in _entries)
            {
                entry.Deselect();
            }
        }

        /// <summary>
        /// Does nothing for a client that is not hosting, so a non-host's row list stays empty. Any
        /// existing rows are destroyed first, so calling this again rebuilds the list instead of
        /// adding duplicates.
        /// </summary>
        private void SetupLevels()
        {
            if (!_lobbyFacade.IsHosting)
            {
                return;
            }

            DespawnAllEntries();

            var internalLevels = FindAvailableLevels();
            foreach (var level in internalLevels)
            {
                _mapProvider.GetLevelMetadata(level).Wait((metadata) =>
                {
                    // A row is created only once its metadata arrives. It starts inactive, and
                    // only FilterEntries makes it visible.
                    var entry = GameObject.Instantiate(_settings.EntryPrefab, _settings.LevelContainer.transform);
                    entry.Initialize(level, new MapFormat { Metadata = metadata }, _localizationHandler, _playerStatsReader);
                    entry.gameObject.SetActive(false);
                    entry.transform.SetAsFirstSibling();
                    entry.OnClicked += HandleEntryClicked;
                    entry.OnDoubleClicked += HandleEntryDoubleClicked;
                    _entries.Add(entry);
                });
            }

            // Preselects the first level whose path matches the lobby's current map. If none
            // matches, nothing is selected.
            for (var i = 0; i < internalLevels.Count; i++)
            {
                if (internalLevels[i].path == _lobbyFacade.CurrentMap.PathName)
                {
                    SetSelectedMap(internalLevels[i]);
                    break;
                }
            }

            // Refresh is called only while the auto-scroller is active and enabled.
            if (_settings.AutoScroller.isActiveAndEnabled)
            {
                _settings.AutoScroller.Refresh();
            }
        }

        /// <summary>
        /// The provider calls are nested, so internal, local and random levels are appended in that
        /// order. The returned list holds whatever the callbacks have added when Reverse runs.
        /// </summary>
        private List<MapProviderData> FindAvailableLevels()
        {
            var result = new List<MapProviderData>();

            _mapProvider.GetInternalSkirmishLevelsData().Wait((internalLevels) =>
            {
                result.AddRange(internalLevels);
                _mapProvider.GetLocalLevelsData().Wait((localLevels) =>
                {
                    result.AddRange(localLevels);
                    _mapProvider.GetRandomLevelsData().Wait((randomLevels) =>
                    {
                        result.AddRange(randomLevels);
                    });

                });
            });
            

            // Once all three groups have arrived, the reversal puts random levels first and
            // internal levels last.
            result.Reverse();
            return result;
        }

        /// <summary>
        /// Collects the maps of one provider type that match the given tags. It returns them in the
        /// reverse of the provider's order, as FindAvailableLevels does.
        /// </summary>
        private List<MapFormat> FindAvailableLevelsByTag(MapProviderType type, MapTag[] tags)
        {
            var result = new List<MapFormat>();

            _mapProvider.GetLevelsByTag(type, tags).Wait((internalLevels) =>
            {
                result.AddRange(internalLevels);
            });


            result.Reverse();
            return result;
        }

        /// <summary>
        /// Metadata is fetched before anything changes. If it is null, the selection and the detail
        /// panel stay as they were.
        /// </summary>
        private void SetSelectedMap(MapProviderData mapData)
        {
            _mapProvider.GetLevelMetadata(mapData).Wait((metadata) =>
            {
                if(metadata == null)
                {
                    return;
                }

                // The cast binds before the multiplication, so the seed is whole seconds times
                // 1000. For example, 12.7 s becomes 12, then 12000. The seed is written onto
                // mapData itself before that object becomes the selection.
                mapData.seed = (uint)Time.realtimeSinceStartup * 1000u;
                _selectedMap = mapData;

                _settings.LevelMinimap.texture = metadata.Image?.Texture;
                _settings.MapNameHeader.Text = _localizationHandler.GetText(metadata.Name);
                var otherDetailsString = GetMapInfoText(mapData, metadata);
                _settings.MapInfo.Text = otherDetailsString;
            });
        }

        /// <summary>
        /// Builds the returned rich-text description from colour-tagged localized lines. It is fed
        /// by the metadata that SetSelectedMap has just loaded.
        /// </summary>
        public string GetMapInfoText(MapProviderData mapData, MapFormat.AdventureMapMetadata metadata)
        {
            var result = string.Empty;
            
            foreach (var winCondition in metadata.WinConditions)
            {
                result += _localizationHandler.GetText($"GameModes/{winCondition}/Objective").White() + '\n';
            }
            
            var text = string.Empty;

            // Every provider type except Internal and Local gets the disclaimer line first.
            if (mapData.type != MapProviderType.Internal && mapData.type != MapProviderType.Local)
            {
                text += _localizationHandler.GetText("BugReporter/BugOrFeedback/Disclaimer").WarmStone() + '\n';
            }
                

            text += _localizationHandler.GetText(metadata.Description) + '\n';

            if (metadata.ForcedAis.Length > 0)
            {
                // This TextMeshPro tag inserts a line break at 30% height, which makes a small gap
                // before the section header.
                text += "<line-height=30%>\n</line-height>";
                text += _localizationHandler.GetText("Lobby/MapSelect/ForcedAIHeader").WarmStone() + '\n';
                text += _localizationHandler.GetText("Lobby/MapSelect/ForcedAIDescription") + '\n';
            }
                

            if (metadata.ForcedFactions.Length > 0)
            {
                text += "<line-height=30%>\n</line-height>";

                text += _localizationHandler.GetText("Lobby/MapSelect/ForcedFactions").WarmStone() + '\n';
                // Distinct collapses duplicate entries in ForcedFactions, so each forced faction
                // is named once.
                foreach (var forcedFaction in metadata.ForcedFactions.Select(x => x.Faction).Distinct())
                {
                    text += _localizationHandler.GetText(_factionLookup.GetFaction(forcedFaction.FactionIndex).NameKey) + '\n';
                }
            }

            return text;
        }

        /// <summary>
        /// Clears every row's highlight before applying the new selection. The detail panel and the
        /// Select button are enabled immediately, while the map details fill in once its metadata
        /// loads.
        /// </summary>
        private void HandleEntryClicked(MapProviderData mapData)
        {
            DeselectAllEntries();

            // This comparison must happen before SetSelectedMap replaces _selectedMap, otherwise
            // it would always be true.
            var isSelectedAgain = (mapData.path == _selectedMap?.path);

            SetSelectedMap(mapData);
            // With gamepad input enabled, clicking the already-selected map a second time confirms
            // it.
            if (isSelectedAgain && _clientSettings.Gamepad.EnableGamepad)
            {
                HandleSelectClicked();
            }

            _settings.NoMapSelectedContainer.SetActive(false);
            _settings.MapSelectedContainer.SetActive(true);
            _settings.SelectButton.Interactable = true;
        }

        /// <summary>
        /// These overloads adapt the row's own events to the map-data handlers. DespawnAllEntries
        /// unsubscribes them by these exact method groups.
        /// </summary>
        private void HandleEntryClicked(LobbyMapSelectMenuEntry entry) => HandleEntryClicked(entry.MapData);
        private void HandleEntryDoubleClicked(LobbyMapSelectMenuEntry entry) => HandleEntryDoubleClicked(entry.MapData);

        private void HandleEntryDoubleClicked(MapProviderData mapData)
        {
            HandleSelectClicked();
        }

        /// <summary>
        /// Each call replaces _completionAsync with a new Async, which completes only through
        /// Select or Cancel. Callers should wait on the returned value and not call Show again
        /// while it is pending.
        /// </summary>
        public Async<MapProviderData?> Show()
        {
            _settings.SortNameButton.Reset();
            _settings.SortPlayersButton.Reset();
            _settings.SortSizeButton.Reset();

            // A gamepad maps its cancel action to closing the menu, while keyboard and mouse map
            // confirm to selecting the map. ExitMenu cancels in both cases.
            if(_clientSettings.Gamepad.EnableGamepad)
            {
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Cancel,HandleCancelClicked);
            }
            else
            {
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Confirm, HandleSelectClicked);
            }
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.ExitMenu, HandleCancelClicked);
            _settings.Container.Active = true;

            // Can't select a disabled button.
            foreach (var entry in _entries)
            {
                // Reselects the row of the remembered map, matched by name, and gives it UI focus.
                if(entry.MapData.name == _selectedMap?.name)
                {
                    EventSystem.current.SetSelectedGameObject(entry.Button.gameObject);
                    entry.SetSelected();
                    break;
                }
            }

            _selectionLayerStack.Push(_settings.SelectionLayer);

            // The Async is created before FilterEntries and the animation run.
            _completionAsync = new Async<MapProviderData?>();

            // FilterEntries is what first makes rows visible. It also sets the Select button to
            // match whether the remembered map passes the filters.
            FilterEntries();
            
            AnimateEntry();
            
            return _completionAsync;
        }

        /// <summary>
        /// Kills any running canvas-group tween before restarting the fade from zero, so repeated
        /// Show calls do not stack fades.
        /// </summary>
        private void AnimateEntry()
        {
            var rectTransform = _settings.CanvasGroup.GetComponent<RectTransform>();

            _settings.CanvasGroup.DOKill();
            _settings.CanvasGroup.alpha = 0f;
            _settings.CanvasGroup.DOFade(1f, 0.2f);

            // Starts the panel 15% of the screen height lower and eases it up to anchored Y 0 over
            // 0.2 s. At a screen height of 1080 the offset is 162.
            rectTransform.localPosition += Vector3.down * (Screen.height * 0.15f);
            rectTransform.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);
            
        }

        /// <summary>
        /// Input and the selection layer are released whenever this runs, even if no Async is
        /// pending.
        /// </summary>
        private void CompleteAsync(bool returnSelectedMap)
        {
            _inputManager.Unregister(this);
            _selectionLayerStack.Pop(_settings.SelectionLayer);

            if (_completionAsync != null)
            {
                // The field is cleared before Complete, so continuations that call back into this
                // menu find no pending result and cannot complete it a second time.
                var async = _completionAsync;
                _completionAsync = null;

                if (returnSelectedMap)
                {
                    async.Complete(_selectedMap);
                }
                else
                {
                    async.Complete(null);
                }
            }
        }

        /// <summary>
        /// The Select button, the Confirm input and a double-click all end here. The result is
        /// _selectedMap, which is null if no map has been selected yet.
        /// </summary>
        private void HandleSelectClicked()
        {
            _settings.Container.Active = false;
            CompleteAsync(true);
        }

        /// <summary>
        /// Completes with null whatever map is selected, so callers treat null as "no choice".
        /// </summary>
        private void HandleCancelClicked()
        {
            _settings.Container.Active = false;
            CompleteAsync(false);
        }
    }
}
