/*
 * Builds and runs the lobby menu that lists duel maps and lets the player pick one for the lobby.
 * PrepareEntriesTask asks for local consent, collects built-in skirmish maps and local maps, and
 * keeps only those tagged Duel, creating one entry per map. Show pushes the selection layer, waits
 * for any pending preparation, then animates in and picks an initial entry. Selecting an entry
 * resets the confirm button, shows the preview and runs an async check that decides whether
 * confirming is allowed. Confirming sends the map to the lobby, hides the menu and raises
 * OnConfirm.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;
using Fennelia.Networking;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Adventure.Menu.Lobby;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Lobby;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.NetworkingImplementations;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Mods;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using Zenject;
using Cysharp.Threading.Tasks.CompilerServices;

namespace SongsOfConquest.Client.Menu
{
    public class ChallengeMapsMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _confirmButton;
        [SerializeField] private UISelectionLayer _selectionLayer;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private LobbyMapPreview _preview;
        [SerializeField] private LobbyChallengeMapEntry _prefab;
        [SerializeField] private Transform _entryParent;

        [SerializeField] private GameObject _crossplayFilterInformation;

        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private Server.Adventure.Map.Provider.IAdventureMapProvider _mapProvider;
        [Inject] private IPlayerStatsReader _playerStatsReader;
        [Inject] private SongsOfConquest.Common.Lobby.IClientLobbyFacade _lobbyFacade;
        [Inject] private InputManagement.IInputManager _inputManager;
        [Inject] private NetworkLocation _networkLocation;
        [Inject] private ILavaNetManager _lavaNetManager;
        [Inject] private IProfanityCacheManager _profanityCacheManager;

        public System.Action OnConfirm;
        public System.Action OnCancel;

        /// <summary>
        /// Assigned when entry preparation is in-progress.
        /// </summary>
        private UniTask _prepareEntriesTask;
        private bool _hasSelection = false;
        private LobbyChallengeMapEntry _selectedEntry = null;
        
        private List<LobbyChallengeMapEntry> _entries = new List<LobbyChallengeMapEntry>();
        /// <summary>
        /// Hide runs at the end of Awake, so the menu starts fully transparent and does not block
        /// raycasts until Show is called.
        /// </summary>
        private void Awake()
        {
            _crossplayFilterInformation.SetActive(false);
            // Have to initialize here because of a bug in Zenject, they don't always run property initializers before Awake is run.
            _prepareEntriesTask = default(UniTask);

            _confirmButton.OnClicked += HandleConfirmClicked;
            Hide();
        }

        /// <summary>
        /// Starts preparation only when the stored task reports Succeeded, which the default value
        /// does. While a run is pending, or after one faulted or was canceled, the call does
        /// nothing.
        /// </summary>
        public void PrepareEntries()
        {
            if (_prepareEntriesTask.Status != UniTaskStatus.Succeeded)
                return;

            _prepareEntriesTask =
                PrepareEntriesTask(gameObject.GetCancellationTokenOnDestroy());
        }

        /// <summary>
        /// The pooled list is returned when the using block ends, so the map data it held is only
        /// read inside the loop.
        /// </summary>
        private async UniTask PrepareEntriesTask(System.Threading.CancellationToken cancellationToken)
        {
            using (UnityEngine.Rendering.ListPool<MapProviderData>.Get(out var mapDatas))
            {
                // Both the server and the client needs to be able to determine what maps to display in the map browser.
                var clientConsent = await AOUtils.AskForConsent(AskConsentLobbyPayload.LobbyLocalPermission,
                    _lavaNetManager.currentGame, _localizationHandler, cancellationToken: cancellationToken);
                // Item1 of the consent result drives the filter notice: without consent, the
                // notice is shown and local and mod.io maps are skipped below.
                _crossplayFilterInformation.SetActive(!clientConsent.Item1);

                // Skirmish maps are gathered first, then local ones, into the same list, so the
                // loop visits them in that order.
                await _mapProvider.GetInternalSkirmishLevelsData(mapDatas, cancellationToken);
                await _mapProvider.GetLocalLevelsData(mapDatas, cancellationToken);

                // Filter out the maps that the lobby do not have access to and get their metadata.
                foreach (var levelData in mapDatas)
                {
                    // If the client is excluded from seeing the map, then don't load that map.
                    if (levelData.type is MapProviderType.LocalFile or MapProviderType.ModIO)
                    {
                        if (!clientConsent.Item1)
                            continue;
                    }
                    
                    // Metadata is awaited one map at a time. A map with no metadata, or whose tags
                    // lack Duel, gets no entry.
                    var metadata = await _mapProvider.GetLevelMetadata(levelData, cancellationToken);
                    if (metadata is null)
                        continue;
                    if (!metadata.MapTags.Contains(MapTag.Duel))
                        continue;
                    
                    var entry = Instantiate(_prefab, _entryParent);
                    entry.Initialize(levelData, metadata, _localizationHandler, _playerStatsReader);
                    // Each new entry is moved to the top of its parent. The on-screen order is
                    // therefore the reverse of _entries, and _entries[0] appears last.
                    entry.transform.SetAsFirstSibling();
                    entry.OnClicked += HandleEntryClicked;
                    entry.OnDoubleClicked += HandleEntryDoubleClicked;
                    _entries.Add(entry);
                }
            }
        }

        /// <summary>
        /// A click on the entry that is already selected confirms only in mouse mode and is
        /// otherwise ignored. A click on any other entry changes the selection.
        /// </summary>
        private void HandleEntryClicked(LobbyChallengeMapEntry entry)
        {
            if (entry == _selectedEntry)
            {
                if (_inputManager.CurrentInputMode == InputMode.Mouse)
                    HandleConfirmClicked();

                return;
            }

            SetSelectedEntry(entry);
        }

        private void HandleEntryDoubleClicked(LobbyChallengeMapEntry entry)
        {
            if (_confirmButton.Interactable)
                HandleConfirmClicked();
        }

        private void HandleConfirmClicked()
        {
            // The Confirm input and a click on the selected entry come here too, so a map whose
            // check has not allowed it is not set.
            if (!_confirmButton.Interactable)
                return;

            _hasSelection = true;
            var teams = new List<MiniMapPreviewStartingLocation>();

            // Passes an empty starting-location list. The last argument is true only when this
            // instance runs with NetworkLocation.Server.
            _lobbyFacade.Commands.SetNewMap(_selectedEntry.MapData, _selectedEntry.MapMetadata, teams, _networkLocation == NetworkLocation.Server);
            Hide();
            OnConfirm.SafeInvoke();
        }

        private void OnDestroy()
        {
            _confirmButton.OnClicked -= HandleConfirmClicked;
        }

        /// <summary>
        /// The confirm button stays disabled until a selection's async check enables it. If
        /// preparation is still pending, setup is deferred to its completion so the initial
        /// selection sees the full entry list.
        /// </summary>
        public void Show(bool fromLeft = true) // Note: `fromLeft` refers to the entry point, not the exit point.
        {
            _selectionLayerStack.Push(_selectionLayer);
            _preview.Clear();
            _confirmButton.Interactable = false;
            if (_prepareEntriesTask.Status == UniTaskStatus.Pending)
                _prepareEntriesTask.GetAwaiter().OnCompleted(() => SetupAndAnimateAfterLoad(fromLeft));
            else
                SetupAndAnimateAfterLoad(fromLeft);
        }

        private void SetupAndAnimateAfterLoad(bool fromLeft)
        {
            StartCoroutine(LobbyNavigation.AnimateEntry(_canvasGroup, fromLeft));
            // The Confirm input callback is registered only outside mouse mode. Mouse users
            // confirm with the button or by clicking the selected entry.
            if (_inputManager.CurrentInputMode != InputMode.Mouse)
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Confirm, HandleConfirmClicked);

            SetInitialSelection();
        }

        /// <summary>
        /// Defaults to _entries[0]. If the lobby already has a map, the last entry whose PathName
        /// matches it wins instead. Entries that are destroyed or lack metadata are skipped. With
        /// no entries, nothing is selected.
        /// </summary>
        private void SetInitialSelection()
        {
            var map = _entries.Count > 0 ? _entries[0] : null;

            if (_lobbyFacade.CurrentMap is not null)
            {
                foreach (var entry in _entries)
                {
                    if (entry == null || entry.MapMetadata == null)
                        continue;

                    if (entry.MapMetadata.PathName == _lobbyFacade.CurrentMap.PathName)
                        map = entry;
                }
            }

            if (map != null)
                SetSelectedEntry(map);
        }

        /// <summary>
        /// A null entry clears the preview and leaves the confirm button disabled. Otherwise the
        /// entry is highlighted, focused in the EventSystem, previewed, and the button's final
        /// state is left to CheckProfanityFilter.
        /// </summary>
        private void SetSelectedEntry(LobbyChallengeMapEntry entry)
        {
            if (_selectedEntry != null)
                _selectedEntry.Deselect();

            var wasActive = entry != null;
            _selectedEntry = entry;
            if (!wasActive)
                _preview.Clear();
            _confirmButton.Interactable = false;
            if (!wasActive)
                return;
            
            var mapData = entry.MapData;
            // The cast applies before the multiply, so whole seconds are scaled. For example, 12.7
            // seconds becomes 12 and then a seed of 12000.
            mapData.seed = (uint)Time.realtimeSinceStartup * 1000;
            
            EventSystem.current.SetSelectedGameObject(entry.Button.gameObject);

            entry.SetSelected();
            _preview.ShowMap(mapData, entry.MapMetadata,
                new List<MiniMapPreviewStartingLocation>());
            
            CheckProfanityFilter().Forget();
                        
            return;

            // Only mod.io maps on platforms that filter profanity await IsMapFiltered, and its
            // result becomes allowConfirm. Every other map is allowed at once.
            async UniTask CheckProfanityFilter()
            {
                var allowConfirm = true;

                if (mapData.type == MapProviderType.ModIO && _profanityCacheManager.ShouldFilterProfanitiesOnThisPlatform())
                    allowConfirm = await _profanityCacheManager.IsMapFiltered(mapData.path, gameObject.GetCancellationTokenOnDestroy());

                // If the selection changed during the await, this result belongs to an older entry
                // and is dropped, so it cannot enable confirm for the newer one.
                if (_selectedEntry != entry)
                    return;
                
                _confirmButton.Interactable = allowConfirm;
                
                // The tooltip follows the button's final state, showing either the denial text or
                // the normal select-map text.
                if (!_confirmButton.Interactable)
                    _confirmButton.Tooltip = new TooltipDescription(_localizationHandler.GetText("Lobby/MapSelect/DeniedNotProfanityFiltered/Title"), _localizationHandler.GetText("Lobby/MapSelect/DeniedNotProfanityFiltered/Description"), -1);
                else
                    _confirmButton.Tooltip = new TooltipDescription(_localizationHandler.GetText("Lobby/MapSelect/SelectMapTooltip/Title"), _localizationHandler.GetText("Lobby/MapSelect/SelectMapTooltip/Description"), -1);
            }
        }

        /// <summary>
        /// Hides the menu first, then raises OnCancel for listeners.
        /// </summary>
        private void HandleCancel()
        {
            Hide();
            OnCancel.SafeInvoke();
        }

        public void Hide()
        {
            _selectionLayerStack.TryPop(_selectionLayer);
            _inputManager.Unregister(this);
            // Stops any DOTween tweens on the canvas group before alpha is forced to 0, so a
            // running tween cannot overwrite the hidden state.
            _canvasGroup.DOKill();

            _canvasGroup.alpha = 0;
            _canvasGroup.blocksRaycasts = false;
        }
    }
}
