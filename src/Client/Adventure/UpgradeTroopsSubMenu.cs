/*
 * Shows a list of upgrade entries, one for each troop held by a commander or map entity that the
 * given recruitment pool can still upgrade. Show or InitValues store the pool, parent id and
 * parent type, and Show then rebuilds the list. A troops-updated event for the same parent
 * rebuilds the list again and restores each entry's slider value through _sliderCache. Entries
 * come from a SimplePool whose activator and deactivator show or hide them and attach the
 * selection handler under gamepad input. RefreshSelection focuses the last selected troop, or else
 * the first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Utilities;
using MoreMountains.Tools;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class UpgradeTroopsSubMenu : MonoBehaviour
    {
        /// <summary>
        /// Queries the facade again on each read, so the count follows the current troop state; it
        /// needs the parent fields and _recruitmentPool to be set first.
        /// </summary>
        public int NumOfUpgradesAvailable => GetUpgradeableTroops().Count();

        [Header ("Upgrade troops")]
        [SerializeField]
        UITransform _upgradeTroopsContainer;
        [SerializeField]
        UpgradeTroopsEntry _upgradeEntryPrefab;
        [SerializeField]
        GameObject _noUpgradableTroops;
        [SerializeField]
        FactionUIController _factionUIController;

        [Inject]
        IClientAdventureFacade _adventureFacade;
        [Inject]
        DiContainer _container;
        [Inject]
        Settings.IClientSettings _clientSettings;
        [Inject]
        InputManagement.IInputManager _inputManager;

        int _parentId;
        int _factionIndex;
        TroopParentType _parentType;
        SimplePool<UpgradeTroopsEntry> _upgradeEntryPool = null;
        IRecruitmentPoolComponent _recruitmentPool;
        /// <summary>
        /// Survives Clear, so after a rebuild RefreshSelection can focus the same troop again.
        /// </summary>
        ITroopState _lastSelectedTroopState;
        /// <summary>
        /// Filled just before a rebuild. A value comes back only when the rebuilt list yields a key
        /// equal to the cached one.
        /// </summary>
        Dictionary<ITroopState, float> _sliderCache = new Dictionary<ITroopState, float> ();
        Dictionary<ITroopState, UpgradeTroopsEntry> _entries = new Dictionary<ITroopState, UpgradeTroopsEntry> ();

        void Awake ()
        {
            if (_upgradeEntryPool == null)
            {
                // Created here or in Show, whichever runs first; the null check keeps to a single
                // pool.
                _upgradeEntryPool = new SimplePool<UpgradeTroopsEntry> (UpgradePoolCreator, 8, true, UpgradePoolActivator, UpgradePoolDeactivator, UpgradePoolDestructor);
            }
            // The subscription lasts for the object's lifetime; the handler itself filters out
            // other parents and the hidden state.
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;
        }

        void OnDestroy ()
        {
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;
        }

        /// <summary>
        /// Stores context without showing or rebuilding anything; _factionIndex is left as Show
        /// last set it.
        /// </summary>
        public void InitValues (IRecruitmentPoolComponent recruitmentPool, int parentId, TroopParentType troopParentType)
        {
            _recruitmentPool = recruitmentPool;
            _parentId = parentId;
            _parentType = troopParentType;
        }

        public void Show (IRecruitmentPoolComponent recruitmentPool, int parentId, TroopParentType troopParentType)
        {
            _recruitmentPool = recruitmentPool;
            _parentId = parentId;
            _parentType = troopParentType;
            gameObject.SetActive (true);

            // A parent type other than these two leaves _factionIndex unchanged, and
            // GetUpgradeableTroops would then throw.
            switch (troopParentType)
            {
                case TroopParentType.Commander:
                    _factionIndex = _adventureFacade.Commanders.Get (parentId).TeamFactionIndex;
                    break;
                case TroopParentType.MapEntity:
                    // For a map entity, the faction is its owning team's.
                    _factionIndex = _adventureFacade.Teams.Get (_adventureFacade.MapEntities.GetOwningTeamId (parentId)).FactionIndex;
                    break;
            }

            if (_upgradeEntryPool == null)
            {
                _upgradeEntryPool = new SimplePool<UpgradeTroopsEntry> (UpgradePoolCreator, 8, true, UpgradePoolActivator, UpgradePoolDeactivator, UpgradePoolDestructor);
            }

            Clear ();
            
            // Passing false means slider values cached by an earlier update are not applied when
            // the menu is freshly opened.
            SetupUpgradableTroops (false);

            if (_inputManager.CurrentInputMode == InputManagement.InputMode.Gamepad)
            {
                RefreshSelection ();
            }
        }

        void HandleTroopsUpdated (SongsOfConquest.Common.Gamestate.Facade.OnTroopsUpdatedPayload payload)
        {
            if (_parentId == payload.ParentId && gameObject.activeInHierarchy)
            {
                // Must run before Clear, because Clear empties _entries, the source of the cached
                // values.
                CacheSliderValues ();
                Clear ();
                SetupUpgradableTroops(true);
                
                if (_inputManager.CurrentInputMode == InputManagement.InputMode.Gamepad)
                {
                    RefreshSelection ();
                }
            }
        }

        private void CacheSliderValues()
        {
            _sliderCache.Clear();
            foreach (var entry in _entries)
            {
                _sliderCache.Add(entry.Key, entry.Value.SliderValue);
            }

            _entries.Clear();
        }

        void SetupUpgradableTroops (bool useCachedValues)
        {
            // The placeholder is shown first and hidden once a troop is yielded, so it stays
            // visible for an empty list and for a rally point pool, which returns early.
            _noUpgradableTroops.SetActive(true);
            _factionUIController.SetFaction(_factionIndex);

            // Can't upgrade troops from our recruit pool :( 
            if (_recruitmentPool is IRallyPointRecruitmentPoolComponent)
            {
                return;
            }
            
            foreach (var troop in GetUpgradeableTroops())
            {
                _noUpgradableTroops.SetActive(false);

                var entry = _upgradeEntryPool.Take ();
                entry.SetTroop (troop, _recruitmentPool);
                // Only the first entry per troop key is recorded; a duplicate still takes a pooled
                // entry on screen but can't be focused or cached.
                if (!_entries.ContainsKey (troop))
                {
                    _entries.Add (troop, entry);
                }

                // For example, a troop whose slider stood at 3 before the update gets 3 again;
                // troops new to the list keep what SetTroop gave them.
                if (useCachedValues && _sliderCache.ContainsKey(troop))
                {
                    entry.SliderValue = _sliderCache[troop];
                }
            }
        }

        public void RefreshSelection ()
        {
            UpgradeTroopsEntry targetSelectable = null;

            if (_lastSelectedTroopState == null || !_entries.TryGetValue (_lastSelectedTroopState, out targetSelectable))
            {
                // On an empty dictionary FirstOrDefault yields a default pair whose Value is null,
                // which the check below skips.
                var firstEntry = _entries.FirstOrDefault ();
                targetSelectable = firstEntry.Value;
                
            }

            if (targetSelectable != null)
            {
                targetSelectable.FocusOn ();
            }
        }

        IEnumerable<ITroopState> GetUpgradeableTroops ()
        {
            IEnumerable<ITroopState> allTroops = null;
            switch (_parentType)
            {
                case TroopParentType.Commander:
                    allTroops = _adventureFacade.Troops.GetForCommander (_parentId);
                    break;
                case TroopParentType.MapEntity:
                    allTroops = _adventureFacade.MapEntities.GetStoredTroops (_recruitmentPool.MapEntity);
                    break;
                default:
                    throw new ArgumentOutOfRangeException ();
            }

            // Keeps a troop whose upgrade type is lower than the one the pool offers for its
            // faction and unit: a troop at 0 with 1 on offer stays, and one already at 1 is
            // dropped. The query is deferred, so each enumeration reads fresh state.
            return allTroops.Where (t => t.Reference.UpgradeType < _recruitmentPool.GetTroopUpgradeType (t.Reference.FactionIndex, t.Reference.UnitIndex));
        }

        public void Clear ()
        {
            // _lastSelectedTroopState is not reset, so a later RefreshSelection can return to the
            // same troop.
            _entries.Clear ();

            if (_upgradeEntryPool != null)
            {
                _upgradeEntryPool.RecycleAll ();
            }
        }

        void OnEntrySelected (UpgradeTroopsEntry entry, bool selected)
        {
            // Deselection is ignored, so the recorded troop changes only when another entry gets
            // selected.
            if (!selected)
            {
                return;
            }

            _lastSelectedTroopState = entry.TroopState;
        }

        #region Pooling

        UpgradeTroopsEntry UpgradePoolCreator ()
        {
            // Instantiating through the container fills the entry's own injected fields and
            // parents it under the list's transform.
            var entry = _container.InstantiatePrefabForComponent<UpgradeTroopsEntry> (_upgradeEntryPrefab, _upgradeTroopsContainer.MonoTransform);
            // New entries start hidden and unsubscribed until the pool activates them.
            UpgradePoolDeactivator (entry);
            
            return entry;
        }

        void UpgradePoolActivator (UpgradeTroopsEntry obj)
        {
            obj.transform.gameObject.SetActive (true);
            // Each taken entry moves to the end, so row order follows the order of
            // GetUpgradeableTroops.
            obj.transform.SetAsLastSibling ();

            // The handler is attached only if gamepad mode is active when the entry is taken; the
            // deactivator removes it either way, and in C# removing a handler that is absent has
            // no effect.
            if (_inputManager.CurrentInputMode == InputManagement.InputMode.Gamepad)
            {
                obj.OnSelected += OnEntrySelected;
            }
        }

        void UpgradePoolDeactivator (UpgradeTroopsEntry obj)
        {
            obj.transform.gameObject.SetActive (false);
            obj.OnSelected -= OnEntrySelected;
        }

        void UpgradePoolDestructor (UpgradeTroopsEntry obj)
        {
            // Destroys the whole GameObject, not just the entry component.
            Destroy (obj.transform.gameObject);
        }

        #endregion
    }
}
