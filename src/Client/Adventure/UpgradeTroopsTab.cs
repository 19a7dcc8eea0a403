/*
 * Lists the troops of a commander or of a map entity's stored troops that the recruitment pool can
 * upgrade, with one pooled entry per troop. Setup records the pool, parent and faction, then
 * Refresh clears and rebuilds the entries. When a troop update arrives for the same parent while
 * the tab is active, each entry's slider value is cached by troop state, the entries are rebuilt,
 * and the cached values are restored. NumOfUpgradesAvailable applies the same filter that builds
 * the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class UpgradeTroopsTab : MonoBehaviour
    {

        [Header("Upgrade troops")]
        [SerializeField]
        private UITransform _upgradeTroopsContainer;

        [SerializeField]
        private UpgradeTroopsEntry _upgradeEntryPrefab;
        
        [SerializeField]
        private GameObject _noUpgradableTroops;
        
        [SerializeField] 
        private FactionUIController _factionUIController;
        
        [Inject]
        private IClientAdventureFacade _adventureFacade;
        [Inject]
        private DiContainer _container;
        
        /// <summary>
        /// This is recomputed on every read, with no caching.
        /// </summary>
        public int NumOfUpgradesAvailable => GetUpgradeableTroops().Count();
        
        private int _parentId;
        private int _factionIndex;
        private TroopParentType _parentType;

        private SimplePool<UpgradeTroopsEntry> _upgradeEntryPool;
        /// <summary>
        /// Slider values are restored only for a troop state that matches a cached key under the
        /// dictionary's equality.
        /// </summary>
        private Dictionary<ITroopState, float> _sliderCache = new Dictionary<ITroopState, float>();
        private Dictionary<ITroopState, UpgradeTroopsEntry> _entries = new Dictionary<ITroopState, UpgradeTroopsEntry>();
        private IRecruitmentPoolComponent _recruitmentPool;

        private void Awake()
        {
            // Awake and Setup both create the pool when it is missing, so Setup works even if it
            // runs before Awake.
            if (_upgradeEntryPool == null)
            {
                _upgradeEntryPool = new SimplePool<UpgradeTroopsEntry>(UpgradePoolCreator, 8, true,
                    UpgradePoolActivator, UpgradePoolDeactivator, UpgradePoolDestructor);
            }

            // Unlike the menu, which subscribes per Show, this subscription lasts until OnDestroy.
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;
        }

        private void OnDestroy()
        {
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;
        }

        public void Setup(IRecruitmentPoolComponent recruitmentPool, int parentId, TroopParentType troopParentType)
        {
            _recruitmentPool = recruitmentPool;
            _parentId = parentId;
            _parentType = troopParentType;
            
            // Any other parent type leaves the previous faction index in place.
            switch (troopParentType)
            {
                case TroopParentType.Commander:
                    ICommanderState commanderState = _adventureFacade.Commanders.Get(parentId);
                    // For a commander, the faction comes from the commander; for a map entity, from
                    // its owning team.
                    _factionIndex = commanderState.Faction;
                    break;
                case TroopParentType.MapEntity:
                    _factionIndex = _adventureFacade.Teams.Get(_adventureFacade.MapEntities.GetOwningTeamId(parentId)).FactionIndex;
                    break;
            }
            
            if (_upgradeEntryPool == null)
            {
                _upgradeEntryPool = new SimplePool<UpgradeTroopsEntry>(UpgradePoolCreator, 8, true,
                    UpgradePoolActivator, UpgradePoolDeactivator, UpgradePoolDestructor);
            }

            Refresh();
        }

        public void Refresh()
        {
            Clear();
            
            SetupUpgradableTroops(false);
        }

        private void HandleTroopsUpdated(OnTroopsUpdatedPayload payload) => HandleTroopsUpdated(payload.ParentId, payload.ParentType);

        private void HandleTroopsUpdated(int parentId, TroopParentType parentType)
        {
            // The rebuild happens only for this tab's own parent and only while the tab is visible
            // in the hierarchy.
            if (_parentId == parentId && gameObject.activeInHierarchy)
            {
                CacheSliderValues();
                Clear();
                SetupUpgradableTroops(true);
            }
        }

        private void CacheSliderValues()
        {
            _sliderCache.Clear();

            foreach (var entry in _entries)
            {
                // Keys come from a dictionary, so Add cannot meet a duplicate here.
                _sliderCache.Add(entry.Key, entry.Value.SliderValue);
            }

            // _entries is emptied here so that SetupUpgradableTroops can refill it.
            _entries.Clear();
        }

        private void SetupUpgradableTroops(bool useCachedValues)
        {
            // The placeholder starts visible and is hidden when the first upgradable troop is
            // found. A rally point pool returns below with the placeholder still showing and no
            // entries.
            _noUpgradableTroops.SetActive(true);
            
            _factionUIController.SetFaction(_factionIndex);

            if (_recruitmentPool is IRallyPointRecruitmentPoolComponent)
            {
                return;
            }

            foreach (ITroopState troop in GetUpgradeableTroops())
            {
                _noUpgradableTroops.SetActive(false);

                UpgradeTroopsEntry newEntry = _upgradeEntryPool.Take();
                newEntry.SetTroop(troop, _recruitmentPool);
                
                // If the same troop appears twice, both entries are shown, but only the first is
                // tracked for slider caching.
                if (!_entries.ContainsKey(troop))
                {
                    _entries.Add(troop, newEntry);
                }

                if (useCachedValues && _sliderCache.ContainsKey(troop))
                {
                    newEntry.SliderValue = _sliderCache[troop];
                }
            }
        }

        private IEnumerable<ITroopState> GetUpgradeableTroops()
        {
            IEnumerable<ITroopState> troops;
            switch (_parentType)
            {
                case TroopParentType.Commander:
                    troops = _adventureFacade.Troops.GetForCommander(_parentId);
                    break;
                case TroopParentType.MapEntity:
                    troops = _adventureFacade.MapEntities.GetStoredTroops(_recruitmentPool.MapEntity.Id);
                    break;
                default:
                    // The switch runs when this method is called, not lazily, so any other parent
                    // type throws immediately.
                    throw new ArgumentOutOfRangeException();
            }
            
            // A troop qualifies when its upgrade type is below the pool's upgrade type for its
            // faction and unit. For example, a troop at 0 where the pool offers 1 is listed, and a
            // troop already at 1 is not.
            return troops.Where(t => t.Reference.UpgradeType < _recruitmentPool.GetTroopUpgradeType(t.Reference.FactionIndex, t.Reference.UnitIndex));
        }

        public void Clear()
        {
            _entries.Clear();
            
            if (_upgradeEntryPool != null)
            {
                // RecycleAll hands every taken entry back to the pool, which reuses it on the next
                // Take.
                _upgradeEntryPool.RecycleAll();
            }
        }
        
        private UpgradeTroopsEntry UpgradePoolCreator()
        {
            // Instantiating through the DiContainer fills the entry's injected fields and parents
            // it under the list container.
            var newTroop = _container.InstantiatePrefabForComponent<UpgradeTroopsEntry>(_upgradeEntryPrefab, _upgradeTroopsContainer.MonoTransform);
            // New entries start inactive, and the activator turns them on when they are taken.
            UpgradePoolDeactivator(newTroop);
            
            return newTroop;
        }

        private void UpgradePoolActivator(UpgradeTroopsEntry obj)
        {
            obj.transform.gameObject.SetActive(true);
            // Moving each taken entry to the end keeps the on-screen order the same as the troop
            // enumeration order.
            obj.transform.SetAsLastSibling();
        }

        private void UpgradePoolDeactivator(UpgradeTroopsEntry obj)
        {
            obj.transform.gameObject.SetActive(false);
        }

        private void UpgradePoolDestructor(UpgradeTroopsEntry obj)
        {
            Destroy(obj.transform.gameObject);
        }
    }
}
