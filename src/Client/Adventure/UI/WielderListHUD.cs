/*
 * Shows the local team's wielders as a HUD list of pooled entries, leaving out the currently
 * selected wielder, which the separate portrait shows instead. Initialize runs at injection and
 * subscribes to facade command events, settings, input-mode and selection changes, then builds the
 * list and the owned-count text once scene loading finishes. When the selection changes, the newly
 * selected entry is animated toward the head slot and despawned, and an entry is spawned for the
 * previously selected wielder; VerifyList and SortWielders then restore a complete, Id-ordered
 * list. A gamepad selection mode, entered by hotkey or by focusing the list, swaps the registered
 * input callbacks and shows a UI blocker, and wielder hotkeys act on the focused wielder before
 * leaving that mode.
 */
using System;
using System.Linq;
using cakeslice;
using SongsOfConquest.Client.Adventure.CameraManagement;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Icons;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Preferences.Systems;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UI.Views.Skills;
using Fennelia.Sound;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class WielderListHUD : MonoBehaviour
    {
        [SerializeField] private WielderListHUDEntry _entryPrefab;
        [SerializeField] private Transform _listParent;
        [SerializeField] private WielderListHUDMovable _listMovable;
        [SerializeField] private RectTransform _selectedWielderRectTransform;
        [SerializeField] private UITextMesh _wielderAmountText;
        [SerializeField] private GameObject _wielderAmountContainer;
        [SerializeField] private UITransform _wielderLimitTooltipArea;
        [SerializeField] private CommanderHUDPortrait _commanderHUDPortrait;
        [SerializeField] private CommanderSheet _commanderSheet;
        [SerializeField] private AdventureSpellbookOpener _spellbookOpener;
        [SerializeField] private InputIcon _hotkeyInputIcon;
        [SerializeField] private InputIcon _wielderListHiddenHotkeyInputIcon;
        [SerializeField] private InputIcon _troopHudHotkeyInputIcon;
        [SerializeField] private GridLayoutGroup _gridLayoutGroup;
        [SerializeField] private UIButton _uiBlocker;
        [SerializeField] private RectTransform _tooltipLocation;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private DiContainer _container;
        [Inject] private ISelectionHandler _selectionHandler;
        [Inject] private ISceneLoadingWaiter _loadingWaiter;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private ITutorialManager _tutorialManager;
        [Inject] private ICommandWaiter _commandWaiter;
        [Inject] private IInputManager _inputManager;
        [Inject] private IHUDActionSignals _actionSignals;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IClientSettings _clientSettings;
        [Inject] private IWielderLookup _wielderLookup;

        /// <summary>
        /// Spawned entries are hooked to this HUD's handlers in the OnSpawned callback and unhooked
        /// in OnDespawned, so a reused entry never carries two subscriptions.
        /// </summary>
        private SimpleGameObjectPool<WielderListHUDEntry> _entryPool;
        /// <summary>
        /// The second flag is true while the commander portrait, rather than a list entry, has UI
        /// focus; GetGamepadSelectedCommander uses it to choose which wielder hotkeys act on.
        /// </summary>
        private bool _gamepadSelectionActive, _commanderHUDPortraitSelected;
        private WielderListHUDEntry _selectedEntry;
        /// <summary>
        /// Touch id seen when an entry gained selection (0 for non-touch input); a touch Click
        /// carrying the same id is ignored, so the tap that selected an entry does not also choose
        /// that wielder.
        /// </summary>
        private int _lastTouchIdOnSelect;
        /// <summary>
        /// -1 means no local team; it stays -1 until loading completes, so HandleCommanderAdded
        /// ignores additions made before then.
        /// </summary>
        private int _currentTeamId = -1;
        public event Action<bool> OnGamepadSelectionActiveChanged;

        /// <summary>
        /// Runs once all injected fields are set, because Zenject calls methods marked [Inject]
        /// after it injects the fields.
        /// </summary>
        [Inject]
        void Initialize()
        {
            _entryPool = new SimpleGameObjectPool<WielderListHUDEntry>(_entryPrefab, _listParent, _container);
            _entryPool.OnSpawned = (entry) =>
            {
                entry.OnUIEvent += HandleEntryUIEvent;
                entry.StaticTooltip.GamepadLocation = _tooltipLocation;
                entry.GetAliveSelectable().overrideOnNavigate += HandleOnNavigate;
                entry.GetDeadSelectable().overrideOnNavigate += HandleOnNavigate;
            };
            _entryPool.OnDespawned = (entry) =>
            {
                entry.OnUIEvent -= HandleEntryUIEvent;
                entry.StaticTooltip.GamepadLocation = null;
                entry.GetAliveSelectable().overrideOnNavigate -= HandleOnNavigate;
                entry.GetDeadSelectable().overrideOnNavigate -= HandleOnNavigate;
            };


            // The portrait's own navigation override shares HandleOnNavigate with the entries, so
            // moving right off either one leaves gamepad mode.
            _commanderHUDPortrait.UsedInAdventureHUD = true;
            _commanderHUDPortrait.OnUIEvent += HandleCommanderPortraitUIEvent;
 
            _commanderHUDPortrait.GetSelectable().overrideOnNavigate += HandleOnNavigate;

            // The blocker is active only while gamepad selection is active (see
            // SetGamepadSelectionActive), and clicking it ends that mode.
            _uiBlocker.Active = false;
            _uiBlocker.OnClicked += HandleUIBlockerClicked;

            _adventureFacade.Commands.OnCommanderAdded += HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnTeamStatisticsChanged += HandleTeamStatisticsChanged;
            _adventureFacade.Commands.OnCommanderInternalStateChanged += HandleStateChanged;

            _clientSettings.OnSettingsChanged += HandleSettingsChanged;
            _inputManager.OnControlsChanged += OnControlsChanged;
            // Registers the SelectWielderList hotkey right away if the game is already in gamepad
            // input mode.
            ReregisterInput();

            _selectionHandler.OnCommanderChanged += HandleCommanderChanged;

            // The team id, list and count text are read only after scene loading completes.
            _loadingWaiter.Wait(() =>
            {
                _currentTeamId = _adventureFacade.Teams.LocalTeamInControl?.Id ?? -1;
                RebuildWielderList();
                UpdateOwnedWieldersText();
            });
        }

        /// <summary>
        /// Unregister(this) drops every callback that ReregisterInput added, whatever mode was
        /// active.
        /// </summary>
        void OnDestroy()
        {
            _inputManager.OnControlsChanged -= OnControlsChanged;
            _inputManager.Unregister(this);

            _adventureFacade.Commands.OnCommanderAdded -= HandleCommanderAdded;
            _adventureFacade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnTeamStatisticsChanged -= HandleTeamStatisticsChanged;
            _adventureFacade.Commands.OnCommanderInternalStateChanged -= HandleStateChanged;

            _clientSettings.OnSettingsChanged -= HandleSettingsChanged;

            _selectionHandler.OnCommanderChanged -= HandleCommanderChanged;

            _entryPool.OnSpawned = null;
            _entryPool.OnDespawned = null;

            _commanderHUDPortrait.OnUIEvent -= HandleCommanderPortraitUIEvent;
            var selectable = _commanderHUDPortrait.GetSelectable();
            // Guarded because the portrait may no longer return a selectable while it is being
            // destroyed.
            if (selectable != null)
            {
                selectable.overrideOnNavigate -= HandleOnNavigate;
            }
            _uiBlocker.OnClicked -= HandleUIBlockerClicked;
        }

        private void HandleSettingsChanged()
        {
            CheckScalingAndLayout();
        }

        /// <summary>
        /// Leaving gamepad input ends gamepad selection first; ReregisterInput then registers
        /// nothing, because it returns early outside gamepad mode.
        /// </summary>
        private void OnControlsChanged()
        {
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                SetGamepadSelectionActive(false);
            }
            ReregisterInput();
        }

        private void HandleUIBlockerClicked()
        {
            SetGamepadSelectionActive(false);
        }

        /// <summary>
        /// Routes an entry's UI events; only ExtendedPointerEventData supplies touch details, so
        /// other event data leaves isTouch false and touchId 0.
        /// </summary>
        private void HandleEntryUIEvent(WielderListHUDEntry entry, WielderListHUDEntryEvent @event, UnityEngine.EventSystems.BaseEventData eventData)
        {
            bool isTouch = false;
            int touchId = 0;
            if (eventData is ExtendedPointerEventData pointerEventData)
            {
                isTouch = pointerEventData.pointerType == UIPointerType.Touch;
                touchId = pointerEventData.touchId;
            }
            switch (@event)
            {
                case WielderListHUDEntryEvent.Selected:
                    _selectedEntry = entry;
                    _lastTouchIdOnSelect = touchId;
                    // Gaining focus through a gamepad enters gamepad mode, and that moves focus on
                    // to the commander portrait, since selectWielderPortrait defaults to true.
                    if (_inputManager.CurrentInputMode == InputMode.Gamepad && !_gamepadSelectionActive)
                    {
                        SetGamepadSelectionActive(true);
                    }
                    break;
                case WielderListHUDEntryEvent.Deselected:
                    // The check keeps a Deselected event from one entry from clearing a different
                    // entry that has since become the tracked one.
                    if (_selectedEntry == entry)
                    {
                        _selectedEntry = null;
                    }
                    break;
                case WielderListHUDEntryEvent.Clicked:
                    if (isTouch && touchId == _lastTouchIdOnSelect)
                    {
                        return;
                    }
                    var wielder = entry.Commander;
                    // A null commander and a dead one are both rejected, because a null IsAlive is
                    // not equal to true.
                    if (wielder?.IsAlive != true)
                    {
                        return;
                    }
                    // Focus is cleared and gamepad mode is left before selecting, because Select
                    // raises OnCommanderChanged, and HandleCommanderChanged then despawns this
                    // entry.
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                    SetGamepadSelectionActive(false);
                    _selectionHandler.Select(entry.Commander, SelectionSource.UI);
                    break;
                case WielderListHUDEntryEvent.Cancel:
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                    SetGamepadSelectionActive(false);
                    break;
                case WielderListHUDEntryEvent.Submit:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(@event), @event, null);
            }
        }

        /// <summary>
        /// Selected and Deselected update the portrait-focus flag used by
        /// GetGamepadSelectedCommander. Submit and, outside gamepad mode, Clicked drop focus and
        /// raise OnCenterSelection; a Click in gamepad mode does nothing.
        /// </summary>
        private void HandleCommanderPortraitUIEvent(CommanderHUDPortraitEvent @event)
        {
            switch (@event)
            {
                case CommanderHUDPortraitEvent.Selected:
                    _commanderHUDPortraitSelected = true;
                    ReregisterInput();
                    if (_inputManager.CurrentInputMode == InputMode.Gamepad && !_gamepadSelectionActive)
                    {
                        SetGamepadSelectionActive(true);
                    }
                    break;
                case CommanderHUDPortraitEvent.Deselected:
                    _commanderHUDPortraitSelected = false;
                    ReregisterInput();
                    break;
                case CommanderHUDPortraitEvent.Submit:
                    EventSystem.current.SetSelectedGameObject(null);
                    SetGamepadSelectionActive(false);
                    _actionSignals.OnCenterSelection.Invoke();
                    break;
                case CommanderHUDPortraitEvent.Clicked:
                    if (_inputManager.CurrentInputMode != InputMode.Gamepad)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                        SetGamepadSelectionActive(false);
                        _actionSignals.OnCenterSelection.Invoke();
                    }
                    break;
                case CommanderHUDPortraitEvent.Cancel:
                    EventSystem.current.SetSelectedGameObject(null);
                    SetGamepadSelectionActive(false);
                    break;
            }
        }

        /// <summary>
        /// For example, with two living wielders and nothing selected on the map, the method falls
        /// through to enter gamepad mode. If a map entity is selected and the first wielder
        /// GetForTeam returns is alive, that wielder is selected directly instead. An empty team
        /// plays a negative beep.
        /// </summary>
        private void HandleSelectWielderHotkey()
        {
            if (!HumanAdventureController.CanLocalTeamUseHUD(_adventureFacade))
            {
                return;
            }

            if (_gamepadSelectionActive)
            {
                return;
            }

            var commanders = _adventureFacade.Commanders.GetForTeam(_adventureFacade.Teams.LocalTeamInControlId);
            if (commanders.Length == 0)
            {
                _soundManager.PostEvent("Common_NegativeBeep");
                return;
            }

            if (_selectionHandler.SelectedMapEntity != null && commanders[0].IsAlive)
            {
                _selectionHandler.Select(commanders[0], SelectionSource.UI);
                return;
            }

            // If only in team is dead, do nothing
            if (commanders.Length == 1 && !commanders[0].IsAlive)
            {
                return;
            }

            SetGamepadSelectionActive(true);
        }

        /// <summary>
        /// Returns null while gamepad mode is off or nothing is focused; otherwise it returns the
        /// focused wielder, either the portrait's or the tracked entry's.
        /// </summary>
        ICommanderState GetGamepadSelectedCommander()
        {
            if (!_gamepadSelectionActive)
                return null;
            if (!_commanderHUDPortraitSelected)
            {
                if (_selectedEntry == null)
                    return null;
                return _selectedEntry.Commander;
            }
            else
                return _commanderHUDPortrait.Commander;
        }

        /// <summary>
        /// Each wielder hotkey goes through SetGamepadSelectionInactive, which first leaves gamepad
        /// mode and then acts on the wielder that was focused.
        /// </summary>
        void HandleOpenSpellbookHotkey()
        {
            SetGamepadSelectionInactive(HandleSpellBookButtonClicked);
        }

        void HandleOpenWielderSheetHotkey()
        {
            SetGamepadSelectionInactive(HandleInventoryButtonClicked);
        }

        void HandleLevelUpHotkey()
        {
            SetGamepadSelectionInactive(wielder => _adventureFacade.Commands.InitiateSkillSelectionForCommander(wielder.Id));
        }

        /// <summary>
        /// Acts only when the wielder has a destination and more than one point within reach for
        /// its remaining moves.
        /// </summary>
        void HandleMoveToDestinationHotkey()
        {
            var selected = GetGamepadSelectedCommander();
            if (selected == null)
                return;
            var wasMoving = _adventureFacade.Level.PointsWithinReach(_adventureFacade.Teams.LocalTeamInControlId, selected.Position, selected.MovesLeft).Length > 1;
            if (selected.Destination.HasDestination && wasMoving)
            {
                SetGamepadSelectionInactive(HandleMoveToDestinationClicked);
            }
        }

        void HandleMoveToDestinationClicked(ICommanderState commander)
        {
            _selectionHandler.Select(commander, SelectionSource.UI);
            _actionSignals.OnMoveToDestination?.SafeInvoke();
        }

        /// <summary>
        /// Does nothing if the sheet is already open or the wielder is dead; the inventory toggle
        /// signal is raised before the sheet opens.
        /// </summary>
        private void HandleInventoryButtonClicked(ICommanderState commander)
        {
            if (!_commanderSheet.IsOpen && commander.IsAlive)
            {
                _actionSignals.OnToggleInventory?.SafeInvoke(true);
                _commanderSheet.Open(commander.Id);
            }
        }

        private void HandleSpellBookButtonClicked(ICommanderState commander)
        {          
            if(!HumanAdventureController.CanLocalTeamUseHUD(_adventureFacade))
            {
                return;
            }
            
            if (!_spellbookOpener.IsOpen)
            {
                _actionSignals.OnToggleSpellbook?.SafeInvoke(true);
                _spellbookOpener.ShowForCommander(commander);
            }
        }

        /// <summary>
        /// The focused wielder must be read before SetGamepadSelectionActive(false), because
        /// GetGamepadSelectedCommander returns null once the flag is cleared.
        /// </summary>
        private void SetGamepadSelectionInactive(Action<ICommanderState> then)
        {
            var selected = GetGamepadSelectedCommander();
            if (selected == null)
            {
                Debug.LogWarning("[WIELDER LIST HUD]: Tried to execute hotkey for null wielder");
                return;
            }
            EventSystem.current.SetSelectedGameObject(null);
            SetGamepadSelectionActive(false);
            then.Invoke(selected);
        }

        /// <summary>
        /// Returns at once when the state is unchanged, so the flag, input registration, icons,
        /// blocker and OnGamepadSelectionActiveChanged change together only on a real transition.
        /// The flag is set before ReregisterInput, because that method registers callbacks
        /// according to the flag.
        /// </summary>
        private void SetGamepadSelectionActive(bool active, bool selectWielderPortrait = true)
        {
            if (_gamepadSelectionActive == active)
            {
                return;
            }

            _gamepadSelectionActive = active;
            ReregisterInput();
            RefreshGamepadHotkeyIcons();
            _uiBlocker.Active = active;

            if(active)
            {
                if (selectWielderPortrait)
                {
                    _commanderHUDPortrait.GetSelectable().Select();
                }
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            OnGamepadSelectionActiveChanged?.Invoke(active);
        }

        /// <summary>
        /// Rebuilds input bindings from scratch: it unregisters everything and adds nothing outside
        /// gamepad mode. In gamepad mode SelectWielderList is always bound, and the Level1 poller
        /// and the wielder hotkeys are bound only while gamepad selection is active. The level-up
        /// binding depends on the portrait's wielder having unspent skill points at the moment of
        /// registration.
        /// </summary>
        private void ReregisterInput()
        {
            _inputManager.Unregister(this);
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                return;
            }
            _inputManager.AddInputCallback(InputActions.Gamepad.SelectWielderList, HandleSelectWielderHotkey);
            if (_gamepadSelectionActive)
            {
                _inputManager.RegisterAsButtonPoller(this, InputLevel.Level1);
            }
            if (_gamepadSelectionActive)
            {
                _inputManager.AddInputCallback(InputLevel.Level1, InputActions.Gamepad.WielderListOpenSpellbook, HandleOpenSpellbookHotkey);
                _inputManager.AddInputCallback(InputLevel.Level1, InputActions.Gamepad.WielderListOpenWielderSheet, HandleOpenWielderSheetHotkey);
                if (_commanderHUDPortrait.Commander.UnspentSkillPoints > 0)
                {
                    _inputManager.AddInputCallback(InputLevel.Level1, InputActions.Gamepad.WielderListLevelUp, HandleLevelUpHotkey);
                }
                _inputManager.AddInputCallback(InputLevel.Level1, InputActions.Gamepad.WielderListMoveToDestination, HandleMoveToDestinationHotkey);
            }
        }

        void HandleStateChanged(ICommanderState obj)
        {
            UpdateOwnedWieldersText();
        }

        void HandleTeamStatisticsChanged(int obj)
        {
            UpdateOwnedWieldersText();
        }

        /// <summary>
        /// SingleOrDefault throws if two active entries hold the same wielder, so the list depends
        /// on each wielder having at most one entry. The previously selected wielder gets a fresh
        /// entry with true passed to SetCommander, unlike the false used during rebuilds.
        /// </summary>
        private void HandleCommanderChanged(CommanderChangedPayload payload)
        {
            var entry = _entryPool.ActiveEntries.SingleOrDefault(x => x.Commander == payload.SelectedCommander);
            if (entry != null)
            {
                //move selected wielder to head
                _listMovable.MoveWielder(entry.CommanderPortrait.sprite, entry.transform,
                    _selectedWielderRectTransform);
                _entryPool.Despawn(entry);
            }

            if (payload.DeselectedCommander != null)
            {
                var deselectedEntry = _entryPool.Spawn();
                deselectedEntry.SetCommander(payload.DeselectedCommander, true);
            }

            VerifyList();
            SortWielders();
        }

        /// <summary>
        /// max is the smaller of the population cap and the number of faction wielders not banned
        /// for the team. For example, a cap of 4 with 3 allowed faction wielders gives max 3, and
        /// owning 2 shows 2 of 3. The count is shown only when the cap is above 0 and the faction
        /// has more than one wielder.
        /// </summary>
        void UpdateOwnedWieldersText()
        {
            if(_adventureFacade.Teams.LocalTeamInControl == null)
            {
                return;
            }
            var localTeamId = _adventureFacade.Teams.LocalTeamInControlId;
            var localCommanders = _adventureFacade.Commanders.GetForTeam(localTeamId);
            var localCommandersCount = localCommanders.Length;
            var maxCommanderAmount = _adventureFacade.Teams.LocalTeamInControl.Stats.CommanderPopulationCap.GetValue();
            var factionWielderCount = _wielderLookup.GetByFaction(_adventureFacade.Teams.LocalTeamInControl.FactionIndex).Count(cd => !_adventureFacade.Teams.IsBanned(localTeamId, cd.GetReference()));
            var max = Mathf.Min(maxCommanderAmount, factionWielderCount);
            _wielderAmountText.Text = _localizationHandler.GetText("Adventure/CommanderListHUD/WielderAmount", localCommandersCount, max);
            _wielderAmountContainer.SetActive(maxCommanderAmount > 0 && factionWielderCount > 1);
            _wielderLimitTooltipArea.SetDetails(new PlainTextDetails()
            {
                Text = _localizationHandler.GetText("Commanders/Tooltip/WielderLimit")
            });
            // The recruit tutorial is queued only after the first round, while fewer wielders are
            // owned than max, and only if it has not been shown before.
            if (max > 1 && localCommandersCount < max && _adventureFacade.Teams.CurrentRound > 0)
            {
                if (!_tutorialManager.HasBeenShown(TutorialType.RecruitableWielder))
                {
                    _commandWaiter.Wait(_tutorialManager.ShowTutorial(TutorialType.RecruitableWielder), GetType().Name, float.MaxValue);
                }
            }

            // Runs last because the hotkey icons read whether the count container is active, and
            // that was just set above.
            RefreshGamepadHotkeyIcons();
        }

        /// <summary>
        /// Outside gamepad mode, exactly one of the first two icons shows, chosen by whether the
        /// count container is visible; all of them hide while gamepad mode is active.
        /// </summary>
        void RefreshGamepadHotkeyIcons()
        {
            _hotkeyInputIcon.SetVisible(!_gamepadSelectionActive && _wielderAmountContainer.activeSelf);
            _wielderListHiddenHotkeyInputIcon.SetVisible(!_gamepadSelectionActive && !_wielderAmountContainer.activeSelf);
            if (_troopHudHotkeyInputIcon != null)
            {
                _troopHudHotkeyInputIcon.SetVisible(!_gamepadSelectionActive);
            }
        }

        /// <summary>
        /// First despawns any entry holding the selected wielder, since that wielder belongs in the
        /// portrait. It then rebuilds the whole list as soon as one local wielder has neither an
        /// entry nor the selection, and finally reapplies layout. With no local team in control it
        /// returns before the layout step.
        /// </summary>
        void VerifyList()
        {
            //Check selectedCommander for removal
            var listToRemove = _entryPool.ActiveEntries.Where(p =>
                _selectionHandler.SelectedCommander != null &&
                _selectionHandler.SelectedCommander == p.Commander).ToList();
            foreach (var entry in listToRemove)
            {
                _entryPool.Despawn(entry);
            }

            if(_adventureFacade.Teams.LocalTeamInControl == null)
            {
                return;
            }
            
            var localCommanders = _adventureFacade.Commanders.GetForTeam(_adventureFacade.Teams.LocalTeamInControlId)
                .ToList();
            foreach (var localCommander in localCommanders)
            {
                var commanderExistsAlready = false;
                foreach (var entry in _entryPool.ActiveEntries)
                {
                    if (entry.Commander == localCommander ||
                        _selectionHandler.SelectedCommander == localCommander)
                    {
                        commanderExistsAlready = true;
                        break;
                    }
                }

                if (!commanderExistsAlready)
                {
                    RebuildWielderList();
                    break;
                }
            }
            CheckScalingAndLayout();
        }

        /// <summary>
        /// Sorts the pool's active list in place by Id, then sets sibling indices so the layout
        /// order matches the sort.
        /// </summary>
        void SortWielders()
        {
            _entryPool.ActiveEntries.Sort((p1, p2) => p1.Commander.Id.CompareTo(p2.Commander.Id));
            for (int i = 0; i < _entryPool.ActiveEntries.Count; i++)
            {
                _entryPool.ActiveEntries[i].transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Uses the first living team in the new turn that is local. The list is rebuilt only when
        /// that team differs from the one shown; with no such team the list is cleared and the id
        /// reset to -1.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload onNewTurnPayload)
        {
            var localTeam = onNewTurnPayload.NewTurn.Teams.FirstOrDefault(x => x.IsAlive && _adventureFacade.Teams.GetIsLocal(x.TeamId));
            if (localTeam != null)
            {
                if (_currentTeamId != localTeam.TeamId)
                {
                    RebuildWielderList();
                    UpdateOwnedWieldersText();
                }
                _currentTeamId = localTeam.TeamId;
            }
            else
            {
                _entryPool.DespawnAll();
                _currentTeamId = -1;
            }
        }

        /// <summary>
        /// Moving right with no selectable target leaves gamepad mode, and false is returned only
        /// in that case.
        /// </summary>
        bool HandleOnNavigate(MoveDirection direction, ref Selectable foundSelectable)
        {
            if (foundSelectable == null && direction == MoveDirection.Right)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                SetGamepadSelectionActive(false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds in Id order. It skips wielders that are both banned and not alive, and skips
        /// the selected wielder, which the portrait shows.
        /// </summary>
        void RebuildWielderList()
        {
            _entryPool.DespawnAll();
            if (_adventureFacade.Teams.LocalTeamInControl == null)
            {
                return;
            }
            var localCommanders = _adventureFacade.Commanders.GetForTeam(_adventureFacade.Teams.LocalTeamInControlId).ToList();

            localCommanders.Sort((p1, p2) => p1.Id.CompareTo(p2.Id));

            foreach (var commander in localCommanders)
            {
                // Do not display banned sleeping wielders
                if (_adventureFacade.Teams.IsBanned(_adventureFacade.Teams.LocalTeamInControlId, commander.Reference) && !commander.IsAlive)
                    continue;

                if (_selectionHandler.SelectedCommander == commander)
                {
                    //skip the selected wielder so it will not be added twice to the list
                    continue;
                }

                var entry = _entryPool.Spawn();
                entry.SetCommander(commander, false);
            }
            CheckScalingAndLayout();
        }

        /// <summary>
        /// Medium or larger UI allows 3 entries per line, smaller allows 5; for example, 4 entries
        /// at Medium gives two grid constraint lines. Scale is 0.7 only for Large UI with more than
        /// 6 entries, otherwise 0.85, and the layout is rebuilt at once so it takes effect
        /// immediately.
        /// </summary>
        private void CheckScalingAndLayout()
        {
            var maxPerLine = _clientSettings.UISize >= UISize.Medium ? 3 : 5;
            _gridLayoutGroup.constraintCount = _entryPool.ActiveEntries.Count > maxPerLine ? 2 : 1;

            var scale = _clientSettings.UISize == UISize.Large && _entryPool.ActiveEntries.Count > 6 ? 0.7f : 0.85f;
            _listParent.localScale = Vector3.one * scale;

            LayoutRebuilder.ForceRebuildLayoutImmediate(_listParent.GetComponent<RectTransform>());
        }

        /// <summary>
        /// The scale set here is replaced by CheckScalingAndLayout inside VerifyList whenever a
        /// local team is in control.
        /// </summary>
        private void HandleCommanderRemoved(OnCommanderRemovedPayload payload)
        {
            UpdateOwnedWieldersText();
            var entryToRemove =
                _entryPool.ActiveEntries.FirstOrDefault(x => x.Commander.Id == payload.CommanderId);
            if (entryToRemove != null)
            {
                _entryPool.Despawn(entryToRemove);
            }

            _listParent.localScale = _entryPool.ActiveEntries.Count > 4 ? Vector3.one * 0.7f : Vector3.one;
            VerifyList();
        }

        /// <summary>
        /// Wielders of other teams are ignored; the current team's list is rebuilt fully, so the
        /// new wielder takes its place by Id.
        /// </summary>
        private void HandleCommanderAdded(ICommanderState commanderState)
        {
            if (commanderState.TeamId == _currentTeamId)
            {
                RebuildWielderList();
                UpdateOwnedWieldersText();
            }
        }
    }
}
