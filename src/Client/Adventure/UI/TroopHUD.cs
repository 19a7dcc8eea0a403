/*
 * Shows the troop slots of one owner, either a commander or a claimed map entity, as a row of
 * entries and turns clicks, drags, hovers and split hotkeys on them into adventure commands.
 * SetOwner picks the owner and loads its slot counts, troop states and team color into shared
 * fields. UpdateTroops then draws every entry from those fields, and it runs again whenever the
 * facade reports a troop change for that owner or the object is re-enabled. Awake subscribes to
 * entry, drag, facade and input events, and OnDestroy detaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Processes;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class TroopHUD : MonoBehaviour
    {
        /// <summary>
        /// Each entry's position in this list is its formation index, which Awake assigns, so list
        /// order must match slot order.
        /// </summary>
        [Header("Troops"), SerializeField] List<TroopHUDEntry> _troops;
        [SerializeField] TroopHUDEntryMovable _movableHudTroop;
        [SerializeField] private bool _showRemoveTroopConfirmUnderTroop = false;
        /// <summary>
        /// A value of -1 or below means no override, and the owner's team color is used; see
        /// GetTeamColorIndex.
        /// </summary>
        private int _overrideTeamColor = -1;
        
        [SerializeField] private TeamColorController _teamColorController;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private ITroopLookup _troopLookup;
        [Inject] IMenuSystem _menuSystem;

        TroopParentType _parentType;
        int _parentId;
        int _maxSlots;
        int _teamColorIndex;
        int _unlockedSlots;
        bool _hideLockedSlots;
        /// <summary>
        /// Starts empty so that an OnEnable before any SetOwner call draws no troops instead of
        /// reading a null array.
        /// </summary>
        ITroopState[] _troopStates = Array.Empty<ITroopState>();
        [Inject] IInputManager _inputManager;
        /// <summary>
        /// The entry under the pointer, or null. The split hotkeys act only on this entry.
        /// </summary>
        private TroopHUDEntry _hoverEntry;

        /// <summary>
        /// Handed to each entry in SetTroop. It stays null unless SetOwner receives one.
        /// </summary>
        private IRecruitmentPoolComponent _recruitmentPoolComponent;

        /// <summary>
        /// Binds every entry to the shared handlers. The ten split hotkeys map to sizes 1 to 10,
        /// and the tenth action calls QuickSplitTroopSize0, which splits off 10.
        /// </summary>
        private void Awake()
        {
            for (int troopIndex = 0; troopIndex < _troops.Count; troopIndex++)
            {
                _troops[troopIndex].OnButtonDown += HandleTroopEntryButtonDown;
                _troops[troopIndex].OnRightClick += HandleTroopEntryRightClick;
                _troops[troopIndex].OnHoverEnter += HandleTroopEntryHoverEntry;
                _troops[troopIndex].OnHoverExit += HandleTroopEntryHoverExit;
                _troops[troopIndex].SetFormationIndex(troopIndex);
            }
            _movableHudTroop.OnEndMove += HandleEndMove;
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;
            _movableHudTroop.OnForceSplit += HandleTryToForceSplit;
            
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize1, QuickSplitTroopSize1);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize2, QuickSplitTroopSize2);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize3, QuickSplitTroopSize3);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize4, QuickSplitTroopSize4);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize5, QuickSplitTroopSize5);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize6, QuickSplitTroopSize6);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize7, QuickSplitTroopSize7);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize8, QuickSplitTroopSize8);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize9, QuickSplitTroopSize9);
            _inputManager.AddInputCallback(InputActions.Adventure.SplitTroopSize10, QuickSplitTroopSize0);
        }


        /// <summary>
        /// Removes the input callbacks in one call by owner, and detaches the entry and facade
        /// handlers so a destroyed HUD no longer receives troop updates.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var troop in _troops)
            {
                troop.OnButtonDown -= HandleTroopEntryButtonDown;
                troop.OnRightClick -= HandleTroopEntryRightClick;
                troop.OnHoverEnter -= HandleTroopEntryHoverEntry;
                troop.OnHoverExit -= HandleTroopEntryHoverExit;
            }

            if (_movableHudTroop != null)
                _movableHudTroop.OnEndMove -= HandleEndMove;
            
            if(_movableHudTroop != null)
                _movableHudTroop.OnForceSplit -= HandleTryToForceSplit;

            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;

            _inputManager.Unregister(this);
        }

        /// <summary>
        /// Asks for confirmation before disbanding. When the popup is shown under the troop, a
        /// 300-pixel drop measured against a 2160-pixel-high screen is scaled to the real screen
        /// height, so a 1080-pixel screen gives 150.
        /// </summary>
        private void HandleTroopEntryRightClick(TroopHUDEntry troopHudEntry)
        {
            float yOffset = 0;
            if (_showRemoveTroopConfirmUnderTroop == true)
            {
                yOffset = 300;
                yOffset /= 2160;
                yOffset *= Screen.height;
            }
            
            _menuSystem.ShowConfirmPopup("Adventure/TroopHUD/DisbandHeader", "Adventure/TroopHUD/DisbandDescription",
                    (Vector2)troopHudEntry.transform.position + Vector2.down * yOffset,
                    (_showRemoveTroopConfirmUnderTroop==false))
                .Wait(confirmed =>
                {
                    if (!confirmed) return;

                    _adventureFacade.Commands.RemoveTroop(troopHudEntry.Troop.Id);
                    // Empties the entry at once instead of waiting for the troop update event to
                    // redraw it.
                    troopHudEntry.ClearTroop();
                });
        }

        private void HandleTroopEntryHoverEntry(TroopHUDEntry troopHudEntry)
        {
            _hoverEntry = troopHudEntry;
        }

        /// <summary>
        /// Clears the hover only if it still points at this entry, so an exit arriving after
        /// another entry's enter does not wipe the newer hover.
        /// </summary>
        private void HandleTroopEntryHoverExit(TroopHUDEntry troopHudEntry)
        {
            if (_hoverEntry == troopHudEntry)
            {
                _hoverEntry = null;
            }
        }

        /// <summary>
        /// Refreshes only while the HUD is visible and only for its current owner's id. Hidden HUDs
        /// catch up through OnEnable.
        /// </summary>
        private void HandleTroopsUpdated(OnTroopsUpdatedPayload payload)
        {
            if (gameObject.activeInHierarchy && payload.ParentId == _parentId)
            {
                if (_parentType == TroopParentType.MapEntity)
                {
                    UpdateMapEntityTroops(_parentId);
                }
                else if (_parentType == TroopParentType.Commander)
                {
                    UpdateCommanderTroops(_parentId);
                }
            }
        }

        /// <summary>
        /// Makes every entry clickable again once a drag ends.
        /// </summary>
        private void HandleEndMove()
        {
            for (int troopIndex = 0; troopIndex < _troops.Count; troopIndex++)
            {
                _troops[troopIndex].SetInteractable(true);
            }
        }

        private void HandleTroopEntryButtonDown(TroopHUDEntry entry)
        {
            _movableHudTroop.BeginDrag(entry, entry.Container.Position);
        }
        
        
        /// <summary>
        /// Splits the dragged troop into the lowest-index unlocked empty slot, and does nothing if
        /// there is none.
        /// </summary>
        private void HandleTryToForceSplit(TroopHUDEntry entry)
        {
            var nextUnlockedSlot = GetNextUnlockedSlot();
            if (nextUnlockedSlot)
                _movableHudTroop.ForceSplit(entry, nextUnlockedSlot);
        }

        /// <summary>
        /// Walks the list from the end and overwrites the result at each unlocked empty entry, so
        /// the entry with the lowest index wins. With slots 1 and 4 empty, the result is slot 1.
        /// Returns null when no such entry exists.
        /// </summary>
        public TroopHUDEntry GetNextUnlockedSlot()
        {
            TroopHUDEntry next = null;
            for (int i = _troops.Count - 1; i >= 0; i--)
            {
                var troopHudEntry = _troops[i];
                if (!troopHudEntry.IsUnlocked) continue;
                if (troopHudEntry.Troop is null)
                {
                    next = troopHudEntry;
                }
            }
            
            return next;
        }

        /// <summary>
        /// Stores the owner settings before loading troops, because UpdateTroops and
        /// GetTeamColorIndex read those fields. The team color is applied last, after the load has
        /// set _teamColorIndex.
        /// </summary>
        public void SetOwner(int ownerId, TroopParentType parentType = TroopParentType.Commander,
            bool hideLockedSlots = false, int overrideTeamColor = -1, IRecruitmentPoolComponent recruitmentPoolComponent = null)
        {
            _parentId = ownerId;
            _parentType = parentType;
            _hideLockedSlots = hideLockedSlots;
            _overrideTeamColor = overrideTeamColor;
            _recruitmentPoolComponent = recruitmentPoolComponent;
            if (parentType == TroopParentType.Commander)
            {
                UpdateCommanderTroops(ownerId);
            }
            else if (parentType == TroopParentType.MapEntity)
            {
                UpdateMapEntityTroops(ownerId);
            }

            _teamColorController.Color = GetTeamColorIndex();
        }

        /// <summary>
        /// The HUD is shown only for an entity that has troop storage and a claim component whose
        /// status is Claimed. In every other case, including an unknown id, it is hidden.
        /// </summary>
        private void UpdateMapEntityTroops(int entityId)
        {
            var mapEntity = _adventureFacade.MapEntities.Get(entityId);
            if (mapEntity is not null &&
                mapEntity.TryGetComponent(out ITroopStorageComponent troopStorageComponent) &&
                mapEntity.TryGetComponent(out IClaimableComponent claimableComponent) &&
                claimableComponent.Status == MapEntityClaimState.Claimed)
            {
                _maxSlots = troopStorageComponent.MaxSlots;
                _unlockedSlots = troopStorageComponent.UnlockedSlots;
                _troopStates = _adventureFacade.MapEntities.GetStoredTroops(mapEntity);
                _teamColorIndex = _adventureFacade.Teams.Get(claimableComponent.ClaimedTeamId).Color;

                // When the object is inactive, activating it triggers OnEnable, which runs
                // UpdateTroops with the fields just loaded, so no direct call is needed.
                if (gameObject.activeSelf)
                {
                    UpdateTroops();
                }
                else
                {
                    gameObject.SetActive(true);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Changes only entries whose essence list holds the given type. Entries with no essence
        /// list, or other essences, keep their current highlight state.
        /// </summary>
        public void HighlightTroopsBasedOnEssence(EssenceType essenceType, bool highlight)
        {
            foreach (var troop in _troops)
            {
                var essenceTypes = troop.GetEssence();
                if (essenceTypes is not null)
                {
                    if (essenceTypes.Contains(essenceType))
                    {
                        troop.SetAsHighlight(highlight, essenceType);
                    }
                }
            }
        }

        /// <summary>
        /// Empties every entry and resets the drag helper so that nothing stale stays on screen.
        /// OnEnable rebuilds the entries from the stored state.
        /// </summary>
        private void OnDisable()
        {
            for (var i = 0; i < _troops.Count; i++) _troops[i].ClearTroop();

            _movableHudTroop.Reset();
        }

        private void OnEnable()
        {
            UpdateTroops();
        }

        /// <summary>
        /// A commander always has nine slots, and its Command stat sets how many are unlocked. With
        /// Command 4, slots 0 to 3 are unlocked and 4 to 8 are locked.
        /// </summary>
        private void UpdateCommanderTroops(int commanderId)
        {
            _maxSlots = 9;

            var commander = _adventureFacade.Commanders.Get(commanderId);

            // Hides the HUD when the commander id is unknown. The explicit UpdateTroops below
            // redraws with the state loaded after this activation.
            gameObject.SetActive(commander is not null);
            if (commander is not null)
            {
                _unlockedSlots = commander.Stats.Command.GetValue();
                _troopStates = _adventureFacade.Troops.GetForCommander(commander.Id).ToArray();
                _teamColorIndex = _adventureFacade.Teams.Get(commander.TeamId).Color;

                UpdateTroops();
            }
        }

        private int GetTeamColorIndex()
        {
            if (_overrideTeamColor >= 0) 
                return _overrideTeamColor;
            return _teamColorIndex;
        }

        /// <summary>
        /// Draws slots in three passes: it hides entries past _maxSlots, then orders states by
        /// formation index, then fills each of nine slots as a troop, an empty slot or a locked
        /// slot.
        /// </summary>
        private void UpdateTroops()
        {
            if (_troops is null || _troops.Count == 0)
            {
                return;
            }
            
            for (int formationIndex = 0; formationIndex < _troops.Count; formationIndex++)
            {
                _troops[formationIndex].gameObject.SetActive(formationIndex < _maxSlots);
            }

            _troopStates.Sort((a, b) => a.FormationIndex.CompareTo(b.FormationIndex));

            for (int formationIndex = 0; formationIndex < 9; formationIndex++)
            {
                ITroopState troopState = null;

                // Slot indexes below the unlocked count are usable. Every index at or above it is
                // cleared and then either hidden or marked as locked.
                if (formationIndex < _unlockedSlots)
                {
                    // When two states claim one slot, the error is logged and that slot is left
                    // untouched. SingleOrDefault below would throw on such duplicates.
                    if (_troopStates.Where(x => x.FormationIndex == formationIndex).Count() > 1)
                    {
                        Debug.LogError("There are multiple troops with formation index " + formationIndex);
                        continue;
                    }

                    troopState = _troopStates.SingleOrDefault(x => x.FormationIndex == formationIndex);

                    // A state counts only if the facade still knows the troop's id. Otherwise the
                    // slot is shown as empty.
                    if (troopState is not null && _adventureFacade.Troops.Get(troopState.Id) is not null)
                    {
                        var maxTroopSize = troopState.Stats.MaxTroopSize.GetValue();
                        // The entry is reused, updating only its size, when it already shows the
                        // same troop id with the same upgrade type. A different troop or a changed
                        // upgrade rebuilds it through SetTroop.
                        if (_troops[formationIndex].Troop is not null &&
                            _troops[formationIndex].Troop.Id == troopState.Id &&
                            _troops[formationIndex].CurrentUpgradeType == troopState.Reference
                                .UpgradeType)
                        {
                            _troops[formationIndex].UpdateSize(troopState.Stats.Size, maxTroopSize);
                        }
                        else
                        {
                            _troops[formationIndex].SetTroop(troopState, _troopLookup, GetTeamColorIndex(), maxTroopSize, false, 
                                _recruitmentPoolComponent);
                        }

                        _troops[formationIndex].UpdateDetails(_adventureFacade.Troops.GetDetails(troopState.Id));
                        _troops[formationIndex].EvaluateUpgradeButton();
                    }
                    else
                    {
                        _troops[formationIndex].SetEmpty(GetTeamColorIndex(), _parentId, _parentType);
                    }
                }
                else
                {
                    _troops[formationIndex].ClearTroop();

                    if (_hideLockedSlots)
                    {
                        _troops[formationIndex].gameObject.SetActive(false);
                    }
                    else
                    {
                        _troops[formationIndex].SetLocked();
                    }
                }
            }
        }

        /// <summary>
        /// Needs a hovered, unlocked entry holding a troop larger than the requested size, so the
        /// original always keeps at least one unit. A troop of 5 with size 3 splits off 3 and keeps
        /// 2, while a troop of 3 with size 3 does nothing. The new stack goes to the owner's first
        /// empty formation index, and a negative index means no room.
        /// </summary>
        private void QuickSplitTroop(int size)
        {
            if (_hoverEntry == null) return;
            if (!_hoverEntry.IsUnlocked) return;
            if (_hoverEntry.Troop == null) return;
            if (_hoverEntry.Troop.Stats.Size <= size) return;

            int newFormationIndex = _adventureFacade.GetFirstEmptyFormationIndex(_hoverEntry.Troop.ParentId,
                _hoverEntry.Troop.ParentType);
            if (newFormationIndex >= 0)
            {
                _adventureFacade.Commands.SplitTroop(_hoverEntry.Troop.Id, size, newFormationIndex,
                    _hoverEntry.Troop.ParentId, _hoverEntry.Troop.ParentType);
            }
        }

        private void QuickSplitTroopSize1() { QuickSplitTroop(1); }
        private void QuickSplitTroopSize2() { QuickSplitTroop(2); }
        private void QuickSplitTroopSize3() { QuickSplitTroop(3); }
        private void QuickSplitTroopSize4() { QuickSplitTroop(4); }
        private void QuickSplitTroopSize5() { QuickSplitTroop(5); }
        private void QuickSplitTroopSize6() { QuickSplitTroop(6); }
        private void QuickSplitTroopSize7() { QuickSplitTroop(7); }
        private void QuickSplitTroopSize8() { QuickSplitTroop(8); }
        private void QuickSplitTroopSize9() { QuickSplitTroop(9); }
        private void QuickSplitTroopSize0() { QuickSplitTroop(10); }

        /// <summary>
        /// Locked entries get no navigation, so a gamepad cursor never stops on them even when
        /// navigation is enabled.
        /// </summary>
        public void SetGamepadNavigation(bool enabled)
        {
            for (int i = 0; i < _troops.Count; i++)
            {
                var troopEntry = _troops[i];
                var selectable = troopEntry.GetSelectable();
                var newNavigation = new Navigation
                {
                    mode = enabled && troopEntry.IsUnlocked ? Navigation.Mode.Automatic : Navigation.Mode.None
                };
                selectable.navigation = newNavigation;
            }
        }

        /// <summary>
        /// The target must be in this HUD and hold a troop. Unlocked entries holding a troop of the
        /// same reference are moved into the target, smallest first, until its free space runs out.
        /// </summary>
        public void CollectAllTroopsAt(TroopHUDEntry target)
        {
            int targetIndex = _troops.IndexOf(target);
            if (targetIndex < 0) return;

            TroopReference targetTroopReference = target.Troop.Reference;
            int totalSpace = target.Troop.Stats.MaxTroopSize.GetValue() - target.Troop.Stats.Size;

            List<TroopHUDEntry> mergableTroopEntries = new List<TroopHUDEntry>(9);
            for (int i = 0; i < _troops.Count; i++)
            {
                if (i == targetIndex) continue;

                var troopEntry = _troops[i];
                if (!troopEntry.IsUnlocked) continue;
                if (troopEntry.Troop is not null && troopEntry.Troop.Reference == targetTroopReference)
                {
                    mergableTroopEntries.Add(troopEntry);
                }
            }

            // Merging the smallest stacks first empties as many slots as possible. With the target
            // at 4 of 10 and others of 2 and 5, the free space is 6: all 2 move, then 4 of the 5
            // move, and 1 is left behind.
            mergableTroopEntries.Sort((a, b) => a.Troop.Stats.Size.CompareTo(b.Troop.Stats.Size));

            for (int i = 0; i < mergableTroopEntries.Count; i++)
            {
                if (totalSpace <= 0) break;

                var mergingTroopEntry = mergableTroopEntries[i];
                int mergingTroopSize = Mathf.Min(mergingTroopEntry.Troop.Stats.Size, totalSpace);

                _adventureFacade.Commands.SplitTroop(mergingTroopEntry.Troop.Id, mergingTroopSize, target.FormationIndex,
                    target.ParentId, target.ParentType);
                totalSpace -= mergingTroopSize;
            }
        }

        /// <summary>
        /// Returns the unlocked entry with the lowest index, or null when every entry is locked.
        /// </summary>
        public TroopHUDEntry FindFirstSelectableTroopEntry()
        {
            for (int i = 0; i < _troops.Count; i++)
            {
                var troopEntry = _troops[i];
                if (troopEntry.IsUnlocked) return troopEntry;
            }

            return null;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it. Entries hidden because their slot is
        /// beyond the maximum or locked and hidden are left out.
        /// </summary>
        public void FillWithAllActiveEntries(List<TroopHUDEntry> entries)
        {
            for (int i = 0; i < _troops.Count; i++)
            {
                var troopEntry = _troops[i];
                if (troopEntry.gameObject.activeInHierarchy)
                {
                    entries.Add(troopEntry);
                }
            }
        }

        public void SetNavigationGroupOnEntries(int navigationGroup)
        {
            for (int i = 0; i < _troops.Count; i++)
            {
                _troops[i].GetSelectable().navigationGroup = navigationGroup;
            }
        }
        
        /// <summary>
        /// Passes the same value, null included, to the UITransform on each entry's selectable.
        /// </summary>
        public void SetIntegratedTooltip(IntegratedTooltip? integrateTooltip)
        {
            for (int i = 0; i < _troops.Count; i++)
            {
                _troops[i].GetSelectable().GetComponent<UITransform>().IntegrateTooltip =
                    integrateTooltip;
            }
        }
    }
}
