/*
 * Lists the wielders the local team can hire or already owns at a claimed building, and shows the
 * chosen one in a details panel that handles the purchase. Open checks that the local team is in
 * control and the entity is claimable, hooks round and claim events, and fills the header with the
 * owned count against the limit. It then builds the list from a pool of entries and, for gamepad,
 * registers navigation, confirm and cancel input. Open returns an Async that Close completes, and
 * Close also runs after a purchase, when the local team enters battle, or when the entity is taken
 * from the local team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.AdventureDisplay;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Commands.Requests.Grenerage;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class PurchaseWielderMenu : AdventureMenuBackground
    {
        [SerializeField] private PurchaseWielderEntry _entryPrefab;
        [SerializeField] private UITextMesh _wielderListTitle;
        [SerializeField] private UITransform _entryContainer;
        [SerializeField] private PurchaseWielderDetails _wielderDetails;

        [Inject] private DiContainer _container;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private ILocalizationHandler _localizationHandler;

        /// <summary>
        /// Entries come from and go back to this pool; _activeEntries holds the ones in use, in
        /// display order, and _selectedEntryIndex indexes into it.
        /// </summary>
        private SimplePool<PurchaseWielderEntry> _entryPool;
        private List<PurchaseWielderEntry> _activeEntries;
        private int _selectedEntryIndex;
        private int _buildingTeamId;
        private int _buildingFactionId;
        /// <summary>
        /// Faction and colour of the team that claimed the building, set by Open; the list is built
        /// from this faction, not from the local team's.
        /// </summary>
        private int _buildingTeamColorIndex = -1;
        private Async _async;

        [Inject]
        private void Initialize()
        {
            _entryContainer.DestroyAllChildren();
            _activeEntries = new List<PurchaseWielderEntry>();

            // The take callback moves each entry to the end of the container and subscribes it,
            // and the recycle callback hides it and unsubscribes. As a result, the on-screen order
            // follows take order, and hidden entries raise no selection or double-click events.
            _entryPool = new SimplePool<PurchaseWielderEntry>(() =>
            {
                var go = _container.InstantiatePrefab(_entryPrefab.gameObject);
                go.transform.SetParent(_entryContainer.transform);
                go.transform.localScale = Vector3.one;
                return go.GetComponent<PurchaseWielderEntry>();
            }, 0, true, (entry) =>
            {
                entry.transform.SetAsLastSibling();
                entry.gameObject.SetActive(true);
                entry.OnSelect += HandleEntrySelected;
                entry.OnDoubleClick += HandleEntryDoubleClick;
            }, (entry) =>
            {
                entry.gameObject.SetActive(false);
                entry.OnSelect -= HandleEntrySelected;
                entry.OnDoubleClick -= HandleEntryDoubleClick;
            }, (image) =>
            {
                UnityEngine.Object.Destroy(image.gameObject);
            });

            _wielderDetails.OnPurchase += HandlePurchase;
        }

        /// <summary>
        /// The clicked entry is ignored; the purchase goes through the details panel and whatever
        /// wielder it was last given.
        /// </summary>
        private void HandleEntryDoubleClick(PurchaseWielderEntry obj)
        {
            _wielderDetails.HandlePurchase();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _entryPool.Dispose();
            _activeEntries = null;
            _wielderDetails.OnPurchase -= HandlePurchase;
        }

        /// <summary>
        /// Returns an already completed Async when it is not the local team's turn, the team in
        /// control is remote or AI, or the entity cannot be claimed. A second call while open logs
        /// a warning and returns the pending Async instead of rebuilding the menu.
        /// </summary>
        public Async Open(IMapEntity mapEntityState)
        {
            if (!_adventureFacade.Teams.IsCurrentLocal || _adventureFacade.Teams.GetIsRemoteOrAI(_adventureFacade.Teams.LocalTeamInControlId))
            {
                return Async.MakePrecompleted();
            }

            if (mapEntityState.HasComponent<IClaimableComponent>() == false)
            {
                return Async.MakePrecompleted();
            }

            if (_async != null && _async.IsCompleted == false)
            {
                Debug.LogWarning("Purchase Troop popup is already open");
                return _async;
            }

            _async = new Async();
            AnimateEntry(false, true);

            // Subscribed on each opening and removed in Close, so these events only close the menu
            // while it is open.
            _adventureFacade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;

            _soundManager.PostEvent("Adventure_PurchaseWielderOpen");

            IClaimableComponent claimableComponent = mapEntityState.GetComponent<IClaimableComponent>();

            _buildingTeamId = claimableComponent.ClaimedTeamId;
            var team = _adventureFacade.Teams.Get(_buildingTeamId);
            _buildingFactionId = team.FactionIndex;
            _buildingTeamColorIndex = team.Color;

            string faction = _localizationHandler.GetText(_factionLookup.GetFaction(_adventureFacade.Teams.LocalTeamInControl.FactionIndex).NameKey);

            var ownedCommanders = _adventureFacade.Commanders.GetForTeam(_adventureFacade.Teams.LocalTeamInControlId);

            int capacity = _adventureFacade.Teams.LocalTeamInControl.Stats.CommanderPopulationCap.GetValue();

            // Counts the local faction's wielders that are not banned for the team. With a
            // population cap of 4 and 6 such wielders, the limit is 4; owning 2 gives a red 2/4,
            // and owning 4 gives 4/4 in the faction text colour.
            int numberOfWielders = _wielderLookup.GetByFaction(_adventureFacade.Teams.LocalTeamInControl.FactionIndex)
                .Count((cd) => !_adventureFacade.Teams.IsBanned(_adventureFacade.Teams.LocalTeamInControl.Id, cd.GetReference()));

            int maxWielders = Mathf.Min(capacity, numberOfWielders);
            Color color = FontManifest.Load().GetColor(ownedCommanders.Length < maxWielders ? FontColor.Common_Text_Red : FontColor.Adventure_WielderTroopManagment_Wielder2_Faction_Text);

            _wielderListTitle.Text = _localizationHandler.GetText("Adventure/PurchaseWielderMenu/WielderListHeader", faction) +
                " " +
                (ownedCommanders.Length + "/" + maxWielders).Bold().Color(color);

            _wielderDetails.SetTeamColorIndex(_buildingTeamColorIndex);
            _wielderDetails.SetMapEntity(mapEntityState.Id);

            PopulateWielders();

            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.Screen, ClickAxisCallback.Vertical(InputActions.UI.Navigate, HandleUIVertical));
                _inputManager.AddInputCallback(InputLevel.Screen, InputActions.UI.Confirm, HandlePressedPurchase);
                _inputManager.AddInputCallback(InputLevel.Screen, InputActions.UI.Cancel, () => Close(false));
            }

            return _async;
        }

        /// <summary>
        /// Closes without the close action but with the sound as soon as the local team's turn data
        /// says it is in battle.
        /// </summary>
        private void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
        {
            if (_adventureFacade.Teams.GetTurnData(_adventureFacade.Teams.LocalTeamInControlId).IsCurrentlyInBattle)
            {
                Close(false, true);
            }
        }

        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload claimedPayload)
        {
            if (claimedPayload.PreviousOwnerTeamId == _adventureFacade.Teams.LocalTeamInControlId)
            {
                // Close the menu if the owner changes
                Close(false, true);
            }
        }

        /// <summary>
        /// The axis value is negated so that a positive value moves to a lower index. The index is
        /// clamped to the list, so pressing past either end changes nothing and plays no hover
        /// sound; for example, with 3 entries at index 0, a value of 1 leaves the index at 0.
        /// </summary>
        private void HandleUIVertical(int direction)
        {
            direction = -direction;

            if (_activeEntries.Count > 0)
            {
                int before = _selectedEntryIndex;
                _selectedEntryIndex += direction;
                _selectedEntryIndex = Mathf.Clamp(_selectedEntryIndex, 0, _activeEntries.Count - 1);
                if (_selectedEntryIndex != before)
                {
                    if (direction != 0)
                    {
                        _soundManager.PostEvent("Common_HoverButton");
                    }
                    HandleEntrySelected(_activeEntries[_selectedEntryIndex]);
                }

            }
        }

        /// <summary>
        /// Marks only the given entry as selected and shows it in the details panel, as an owned
        /// commander state or as a plain definition. It also stores the entry's position so gamepad
        /// navigation continues from an entry picked with the mouse.
        /// </summary>
        private void HandleEntrySelected(PurchaseWielderEntry selectedEntry)
        {
            int index = 0;

            foreach (PurchaseWielderEntry entry in _activeEntries)
            {
                if (entry == selectedEntry)
                {
                    entry.SetSelected(true);

                    if (selectedEntry.OwnedCommander != null)
                    {
                        _wielderDetails.SetOwnedWielder(selectedEntry.OwnedCommander);
                    }
                    else
                    {
                        _wielderDetails.SetNonOwnedWielder(selectedEntry.CommanderDefinition);
                    }
                    _selectedEntryIndex = index;
                }
                else
                {
                    entry.SetSelected(false);
                }

                index++;
            }
        }

        private void PopulateWielders()
        {
            // Every call starts from an empty list; recycling unsubscribes the old entries through
            // the pool callback.
            _entryPool.RecycleAll();
            _activeEntries.Clear();

            int localTeamInControlId = _adventureFacade.Teams.LocalTeamInControlId;

            IEnumerable<ICommanderDefinition> ownedWielders = _adventureFacade.Commanders.GetForTeam(localTeamInControlId)
                .Select(x => _wielderLookup.Get(x.Reference));

            // Owned wielders come first and the building faction's wielders after them, then
            // duplicates by reference name are dropped, keeping the first. So an owned wielder
            // appears once, ahead of the hireable ones, even if it is from another faction.
            List<ICommanderDefinition> commanderDefinitions = ownedWielders.ToList();
            commanderDefinitions.AddRange(_wielderLookup.GetByFaction(_buildingFactionId));
            commanderDefinitions = commanderDefinitions.DistinctBy(x => x.GetReference().Name).ToList();

            ICommanderDefinition selectedCommander = null;
            for (int i = 0; i < commanderDefinitions.Count; i++)
            {
                ICommanderDefinition commanderDefinition = commanderDefinitions[i];
                // Banned wielders get no entry; the first entry added is the one marked selected.
                if (!_adventureFacade.Teams.IsBanned(localTeamInControlId, new CommanderReference(commanderDefinition)))
                {
                    PurchaseWielderEntry entry = _entryPool.Take();
                    entry.SetWielder(commanderDefinitions[i]);
                    entry.SetSelected(selectedCommander == null);
                    _activeEntries.Add(entry);

                    if (selectedCommander == null)
                    {
                        selectedCommander = commanderDefinitions[i];
                    }
                }
            }

            // If every wielder is banned or none are found, the list stays empty and the details
            // panel is left as it was.
            if (_activeEntries.Count == 0)
            {
                return;
            }

            // The first entry decides the details view: its commander state if the team owns it,
            // otherwise its definition.
            ICommanderState initialOwnedWielder = _adventureFacade.Commanders.GetForTeam(_adventureFacade.Teams.LocalTeamInControlId)
                .FirstOrDefault(state => state.Reference == new CommanderReference(selectedCommander));

            _selectedEntryIndex = 0;
            if (initialOwnedWielder != null)
            {
                _selectedEntryIndex = _activeEntries.FindIndex((entry) => entry.CommanderDefinition == selectedCommander);
                _wielderDetails.SetOwnedWielder(initialOwnedWielder);
            }
            else
            {
                _wielderDetails.SetNonOwnedWielder(selectedCommander);
            }
        }

        private void HandlePressedPurchase()
        {
            _wielderDetails.TryPurchase();
        }

        private void HandlePurchase() => Close(false, true);

        /// <summary>
        /// The Async is cleared before it is completed, so anyone resuming from it sees the menu as
        /// closed and a second Close does not complete it again. Event handlers and the details
        /// panel are closed on every call, even if the menu was not open.
        /// </summary>
        public override void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            if (_async != null)
            {
                Async async = _async;
                _async = null;
                async.Complete();
            }

            _adventureFacade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
            _wielderDetails.Close();
            if (playCloseSound)
            {
                _soundManager.PostEvent("Adventure_PurchaseWielderClose");
            }
            base.Close(triggerCloseAction, playCloseSound);
        }
    }
}
