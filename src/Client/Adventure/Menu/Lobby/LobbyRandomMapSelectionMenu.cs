/*
 * Lists random-map previews in the lobby and lets the player confirm one as the lobby's new map.
 * Show makes the menu visible, pushes its selection layer and registers confirm input. It then
 * builds the entries once, preselects the one matching the current lobby map and links them for
 * left/right navigation. Every selection change asks for consent before the confirm button is
 * enabled. Confirming, by button, input or double-click, sends SetNewMap, hides the menu and
 * raises OnConfirm, and Hide undoes the visual and input setup.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fennelia.Networking;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    public class LobbyRandomMapSelectionMenu : MonoBehaviour
    {
        [SerializeField]
        private LobbyRandomMapPreviewEntry _entryPrefab;
        [SerializeField]
        private UITransform _entryContainer;

        [SerializeField]
        private UIButton _confirmButton;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private UISelectionLayer _selectionLayer;

        [SerializeField]
        private AutoScrollToSelected _autoScroller;

        [Inject]
        private readonly IAdventureMapProvider _mapProvider;

        [Inject]
        private readonly DiContainer _container;

        [Inject]
        private readonly IInputManager _inputManager;

        [Inject]
        private readonly IClientLobbyFacade _lobbyFacade;

        [Inject]
        private readonly IUISelectionLayerStack _selectionLayerStack;

        [Inject]
        private IGame _game;

        [Inject]
        private NetworkLocation _networkLocation;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        public Action OnConfirm;
        public Action OnCancel;

        /// <summary>
        /// Entry whose map HandleConfirm sends; at most one entry is marked selected at a time.
        /// </summary>
        private LobbyRandomMapPreviewEntry _selectedEntry = null;

        private bool _hasSelection = false;

        private List<LobbyRandomMapPreviewEntry> _entries = new List<LobbyRandomMapPreviewEntry>();
        /// <summary>
        /// Entries are built on the first Show only; later Show calls reuse the same objects.
        /// </summary>
        private bool _hasCachedEntries = false;
        private void Awake()
        {
            // The menu starts invisible and non-blocking until Show is called.
            Hide();
            _confirmButton.OnClicked += HandleConfirm;
        }
        private void OnDestroy()
        {
            _confirmButton.OnClicked -= HandleConfirm;
        }

        public void Show(bool fromLeft = true)
        {
            // The token is tied to this object's destruction, so pending awaits are cancelled if
            // the menu is destroyed mid-load.
            CreateAndCacheEntriesAsync(gameObject.GetCancellationTokenOnDestroy()).Forget();

            async UniTask CreateAndCacheEntriesAsync(System.Threading.CancellationToken cancellationToken)
            {
                gameObject.SetActive(true);
                _selectionLayerStack.Push(_selectionLayer);

                _hasSelection = false;
                // Confirm stays disabled until the consent request started by SetSelectedEntry
                // answers for the current selection.
                _confirmButton.Interactable = false;
                StartCoroutine(LobbyNavigation.AnimateEntry(_canvasGroup, fromLeft));
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Confirm, HandleConfirm);

                await CreateAndCacheEntries(cancellationToken);

                // Falls back to the first entry when no map name matches the lobby's current map;
                // this indexing requires at least one entry to have passed the filter.
                var prev = _entries[0];
                var mapName = _lobbyFacade.CurrentMap.Name;

                foreach (var entry in _entries)
                    if (entry.MapProviderData.name == mapName)
                    {
                        prev = entry;
                        break;
                    }

                SetSelectedEntry(prev);

                Selectable prevSelectable = null;

                // Builds a horizontal chain of explicit navigation: for entries A, B, C, A gets
                // right=B, B gets left=A and right=C, and C gets left=B, while A's left and C's
                // right stay empty.
                foreach (var entry in _entries)
                {
                    var selectable = entry.GetSelectable();

                    if (prevSelectable != null)
                    {
                        // Navigation is a struct, so it is copied, edited and assigned back for
                        // the change to take effect.
                        var prevNav = prevSelectable.navigation;
                        prevNav.selectOnRight = selectable;
                        prevSelectable.navigation = prevNav;
                    }

                    // A fresh Navigation replaces whatever links a previous Show set up, so
                    // repeated calls rebuild the chain rather than add to it.
                    selectable.navigation = new Navigation()
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnLeft = prevSelectable
                    };

                    prevSelectable = selectable;
                }

                // Refreshed only after the entries exist and the initial selection is set, so
                // scrolling targets the preselected entry.
                _autoScroller.Refresh();
            }
        }

        private async UniTask CreateAndCacheEntries(System.Threading.CancellationToken cancellationToken)
        {
            if (!_hasCachedEntries)
            {
                // The pooled list goes back to the pool when this block ends, after all maps have
                // been processed.
                using var useList = CollectionPool<List<MapProviderData>, MapProviderData>.Get(out var list);

                await _mapProvider.GetRandomLevelsData(list, cancellationToken);

                // A single consent request of type All decides whether maps without an official
                // layout are listed at all.
                var (allowAll, response) = await AOUtils.AskForConsent(
                    new AskConsentLobbyPayload()
                    {
                        Type = LobbyConsentType.All,
                    }, _game, _localizationHandler, cancellationToken: cancellationToken);

                foreach (var map in list)
                {
                    var metadata = await _mapProvider.GetLevelMetadata(map, cancellationToken);

                    // Only the first layout's flag counts; a map with no layouts is treated as
                    // unofficial and is dropped unless allowAll is true.
                    var isOfficial = metadata.Layouts.Length != 0 && metadata.Layouts[0].isOfficial;
                    if (!allowAll && !isOfficial) continue;

                    var entryGo = _container.InstantiatePrefab(_entryPrefab.gameObject, _entryContainer.transform);
                    var entry = entryGo.GetComponent<LobbyRandomMapPreviewEntry>();
                    entry.SetMap(map, metadata);
                    entry.OnSelect += HandleEntrySelected;
                    entry.OnDoubleClicked += HandleEntryDoubleClicked;

                    _entries.Add(entry);
                }

                // Set only after every map has been processed, so a cancelled first load leaves
                // the flag false and the next Show fetches again.
                _hasCachedEntries = true;
            }
        }

        private void HandleEntryDoubleClicked(LobbyRandomMapPreviewEntry entry)
        {
            // Asks for consent on this entry's map, then runs the normal confirm path, which still
            // acts on _selectedEntry and only when the confirm button is interactable.
            TryConfirmEntry().Forget();

            async UniTask TryConfirmEntry()
            {
                var (consented, _) = await AOUtils.AskForConsent(new AskConsentLobbyPayload()
                {
                    Type = LobbyConsentType.Any,
                    MapData = entry.MapProviderData,
                }, _game, _localizationHandler, cancellationToken: this.GetCancellationTokenOnDestroy());

                if (consented)
                    HandleConfirm();
            }
        }

        private void HandleConfirm()
        {
            // Guards button clicks, the UI Confirm input and double-clicks alike; the button
            // becomes interactable only after consent for the current selection is granted.
            if (!_confirmButton.Interactable)
                return;

            _hasSelection = true;
            // Sends the map with an empty starting-location list; the last argument is true only
            // when the network location is Room.
            _lobbyFacade.Commands.SetNewMap(_selectedEntry.MapProviderData, _selectedEntry.Metadata, new List<MiniMapPreviewStartingLocation>(), _networkLocation == NetworkLocation.Room);

            // Hidden before OnConfirm fires, so listeners already see the menu closed.
            Hide();
            OnConfirm.SafeInvoke();
        }

        public void Hide()
        {
            // Stops the entry animation coroutine; DOKill(false) stops tweens without completing
            // them, so alpha and raycast blocking are then forced off.
            StopAllCoroutines();

            _canvasGroup.DOKill(false);
            _selectionLayerStack.TryPop(_selectionLayer);
            _inputManager.Unregister(this);
            _canvasGroup.alpha = 0;
            _canvasGroup.blocksRaycasts = false;
        }

        private void HandleEntrySelected(LobbyRandomMapPreviewEntry selectedEntry)
        {
            SetSelectedEntry(selectedEntry);
        }

        /// <summary>
        /// Moves the highlight to the new entry, disables confirm with a waiting tooltip and starts
        /// a consent request for that entry's map.
        /// </summary>
        private void SetSelectedEntry(LobbyRandomMapPreviewEntry selectedEntry)
        {
            if (_selectedEntry != null)
                _selectedEntry.SetSelected(false);

            _selectedEntry = selectedEntry;

            if (_selectedEntry != null)
                _selectedEntry.SetSelected(true);

            _confirmButton.Interactable = false;
            _confirmButton.Tooltip = new TooltipDescription(_localizationHandler.GetText("Lobby/MapSelect/WaitingForConsentTooltip/Title"), _localizationHandler.GetText("Lobby/MapSelect/WaitingForConsentTooltip/Description"));

            AskForConsent().Forget();

            async UniTask AskForConsent()
            {
                var (consented, response) = await AOUtils.AskForConsent(new AskConsentLobbyPayload()
                {
                    Type = LobbyConsentType.Any,
                    MapData = selectedEntry.MapProviderData,
                }, _game, _localizationHandler, cancellationToken: gameObject.GetCancellationTokenOnDestroy());

                // Drops stale answers: if A is selected and then B before A's reply arrives, A's
                // result is ignored so it cannot enable confirm for B.
                if (selectedEntry != _selectedEntry)
                    return;

                _confirmButton.Interactable = consented;

                if (!_confirmButton.Interactable)
                    _confirmButton.Tooltip = new TooltipDescription(_localizationHandler.GetText("Lobby/MapSelect/DeniedConsentTooltip/Title"), _localizationHandler.GetText("Lobby/MapSelect/DeniedConsentTooltip/Description"));
                else
                    _confirmButton.Tooltip = new TooltipDescription(_localizationHandler.GetText("Lobby/MapSelect/SelectMapTooltip/Title"), _localizationHandler.GetText("Lobby/MapSelect/SelectMapTooltip/Description"));
            }
        }
    }
}
