/*
 * Builds the defence tab of a map entity's troop menu: it shows the entity's stored wielder, its
 * own troops, its garrison towers and the troops manning them, and turns button clicks into
 * adventure commands or outward events. Zenject calls Initialize, which wires the buttons and
 * builds the tower pool. Show must then run before any click, because it stores the recruitment
 * pool and interactor id that every handler reads. Show picks which controls are visible from the
 * TroopParentType it is given. Only TroopManager mode reveals the controls that act on the
 * selected commander.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Fennelia.Sound;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Tab view placed on a Unity object; its serialized fields are set in the inspector and its
    /// services come from Zenject injection.
    /// </summary>
    public class DefenceTab : MonoBehaviour
    {
        [Header("Defending wielder")]
        [SerializeField]
        private GameObject _storedWielderTopContainer;
        [SerializeField]
        private UIButton _storeButton;
        [SerializeField]
        private DefendMenuStoredWielder _defendingWielder;
        [SerializeField]
        private GameObject _noDefendingWielderContainer;
        [SerializeField]
        private GameObject _defendingWielderContainer;
        [SerializeField]
        private UIButton _tradeButton;
        [SerializeField]
        private UIButton _ejectButton;
        [SerializeField]
        private UIButton _moveToDefenceButton;
        [SerializeField]
        private UIButton _moveToWielderButton;

        [Header("Defending troops")]
        [SerializeField]
        private TroopHUD _mapEntityTroopHUD;
        [SerializeField]
        private GameObject _mapEntityTroopsContainer;
        [SerializeField]
        private UITextMesh _troopsText;
        [SerializeField]
        private UIButton _purchaseTroopsButton;
        [SerializeField]
        private UIButton _upgradeTroopsButton;

        [Header("Towers")]
        [SerializeField]
        private List<TroopHUDEntry> _garrisonTroops;
        [SerializeField]
        private List<TroopHUDEntry> _ballistaTroops;
        [SerializeField]
        private Transform _towerContainer;
        [SerializeField]
        private DefenceTowerEntry _towerPrefab;
        [SerializeField]
        private GameObject _noTowersContainer;
        [SerializeField]
        private UITextMesh _towersLevelText;
        [SerializeField]
        private Color _noTowerTextColor;
        [SerializeField]
        private Color _levelTextColor;
        [SerializeField]
        private GameObject _towerInfoContainer;

        [Inject]
        private DiContainer _diContainer;
        [Inject]
        private ISoundManager _soundManager;
        [Inject]
        private IClientAdventureFacade _adventureFacade;
        [Inject]
        private ISelectionHandler _selectionHandler;
        [Inject]
        private ILocalizationHandler _localizationHandler;
        [Inject]
        private ITroopLookup _troopLookup;
        [Inject]
        private IFactionLookup _factionLookup;

        /// <summary>
        /// Raised after the store command has been issued and its sound posted.
        /// </summary>
        public Action OnStoredWielder;
        public Action OnEjectWielder;
        public Action OnPurchaseTroops;
        public Action OnUpgradeTroops;
        /// <summary>
        /// Receives the selected commander's id first and the stored commander's id second.
        /// </summary>
        public Action<int, int> OnTradeInitiated;

        /// <summary>
        /// Set by Show and read by every click handler, so no handler can run correctly before
        /// Show.
        /// </summary>
        private IRecruitmentPoolComponent _recruitmentPool;
        /// <summary>
        /// Id passed to Show and used only as the commander to store when the store button is
        /// clicked.
        /// </summary>
        private int _interactorId;
        /// <summary>
        /// Pooled tower entries under _towerContainer, emptied on disable and at the start of each
        /// SetupDefence.
        /// </summary>
        private SimpleGameObjectPool<DefenceTowerEntry> _towerContainerPool;

        /// <summary>
        /// Zenject calls injected methods after field injection, so _diContainer is already set
        /// when the pool is built here.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _storeButton.OnClicked += HandleStoreClicked;
            _ejectButton.OnClicked += HandleEjectClicked;
            _tradeButton.OnClicked += HandleTradeClicked;

            _moveToDefenceButton.OnClicked += HandleMoveTroopsToDefenceClicked;
            _moveToWielderButton.OnClicked += HandleMoveTroopsToWielderClicked;

            _purchaseTroopsButton.OnClicked += HandlePurchaseTroopsClicked;
            _upgradeTroopsButton.OnClicked += HandleUpgradeTroopsClicked;

            _towerContainerPool = new SimpleGameObjectPool<DefenceTowerEntry>(_towerPrefab, _towerContainer, _diContainer);
        }

        private void OnDisable()
        {
            // Returns all tower entries to the pool so that a later Show starts from an empty
            // tower list.
            _towerContainerPool.DespawnAll();
        }

        /// <summary>
        /// Removes exactly the handlers added in Initialize, so the buttons keep no references to a
        /// destroyed tab.
        /// </summary>
        private void OnDestroy()
        {
            _storeButton.OnClicked -= HandleStoreClicked;
            _ejectButton.OnClicked -= HandleEjectClicked;
            _tradeButton.OnClicked -= HandleTradeClicked;

            _moveToDefenceButton.OnClicked -= HandleMoveTroopsToDefenceClicked;
            _moveToWielderButton.OnClicked -= HandleMoveTroopsToWielderClicked;

            _purchaseTroopsButton.OnClicked -= HandlePurchaseTroopsClicked;
            _upgradeTroopsButton.OnClicked -= HandleUpgradeTroopsClicked;
        }

        public void Show(IRecruitmentPoolComponent recruitmentPool, int interactorId, TroopParentType troopParentType)
        {
            _recruitmentPool = recruitmentPool;
            _interactorId = interactorId;

            // The move buttons act on the selected commander, so they appear only in TroopManager
            // mode, as do store and trade.
            _moveToDefenceButton.gameObject.SetActive(troopParentType == TroopParentType.TroopManager);
            _moveToWielderButton.gameObject.SetActive(troopParentType == TroopParentType.TroopManager);

            SetupDefence(recruitmentPool);

            _troopsText.gameObject.SetActive(troopParentType != TroopParentType.MapEntity);

            _purchaseTroopsButton.gameObject.SetActive(troopParentType == TroopParentType.MapEntity);
            // Runs after _recruitmentPool is assigned above, which HasUpgradableTroops reads.
            _upgradeTroopsButton.gameObject.SetActive(troopParentType == TroopParentType.MapEntity && HasUpgradableTroops(recruitmentPool.MapEntity.Id));

            // The wielder section exists only for entities that can store a commander; otherwise
            // it and the store button are hidden.
            if (_recruitmentPool.MapEntity.HasComponent<ICommanderStorageComponent>())
            {
                _storedWielderTopContainer.SetActive(true);

                _storeButton.gameObject.SetActive(troopParentType == TroopParentType.TroopManager);

                var storedWielder = _adventureFacade.MapEntities.GetStoredCommander(_recruitmentPool.MapEntity.Id);

                _noDefendingWielderContainer.gameObject.SetActive(storedWielder == null);
                _defendingWielderContainer.gameObject.SetActive(storedWielder != null);

                _ejectButton.gameObject.SetActive(storedWielder != null);
                
                // Trading needs both a stored wielder and a selected commander, so it requires
                // TroopManager mode as well.
                _tradeButton.gameObject.SetActive(storedWielder != null && troopParentType == TroopParentType.TroopManager);

                if (storedWielder != null)
                {
                    _defendingWielder.Show(storedWielder);
                }
                else
                {
                    _defendingWielder.Hide();
                }
            }
            else
            {
                _storedWielderTopContainer.SetActive(false);
                _storeButton.gameObject.SetActive(false);
            }

            _mapEntityTroopsContainer.gameObject.SetActive(_recruitmentPool.MapEntity.HasComponent<ITroopStorageComponent>());

            if (_recruitmentPool.MapEntity.HasComponent<ITroopStorageComponent>())
            {
                _mapEntityTroopsContainer.SetActive(true);
                // Points the HUD at the entity's own troop storage.
                _mapEntityTroopHUD.SetOwner(_recruitmentPool.MapEntity.Id, TroopParentType.MapEntity, false);
            }
            else
            {
                _mapEntityTroopsContainer.SetActive(false);
            }

            // SelectedCommander is read only in this mode. Each button is enabled only if the
            // facade allows a mass move in its direction.
            if (troopParentType == TroopParentType.TroopManager)
            {
                _moveToWielderButton.Interactable = _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.MapEntity, _recruitmentPool.MapEntity.Id, TroopParentType.TroopManager, _selectionHandler.SelectedCommander.Id);
                _moveToDefenceButton.Interactable = _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.TroopManager, _selectionHandler.SelectedCommander.Id, TroopParentType.MapEntity, _recruitmentPool.MapEntity.Id);
            }
        }

        /// <summary>
        /// True if any troop stored in the entity has an upgrade type below the level the
        /// recruitment pool offers for that faction and unit; for example, a stored troop at 0 when
        /// the pool reports 1 counts. An empty storage gives false.
        /// </summary>
        private bool HasUpgradableTroops(int mapEntityId)
        {
            return _adventureFacade.MapEntities.GetStoredTroops(mapEntityId).Any(t =>
            {
                return t.Reference.UpgradeType < _recruitmentPool.GetTroopUpgradeType(t.Reference.FactionIndex, t.Reference.UnitIndex);
            });
        }

        /// <summary>
        /// Rebuilds the tower list, the per-level tower counts and the garrison and ballista slots
        /// from the entity's current child entities and references.
        /// </summary>
        private void SetupDefence(IRecruitmentPoolComponent recruitmentPool)
        {
            // Child entities with a garrison component are the towers; the query is lazy and runs
            // again on each enumeration.
            IEnumerable<IMapEntity> garrisonChildEntities = _adventureFacade.MapEntities.GetChildEntities(recruitmentPool.MapEntity.Id).Where(x => x.HasComponent<IGarrisonComponent>());

            var level1Count = 0;
            var level2Count = 0;

            // Clears earlier entries so repeated calls to Show do not stack duplicate towers.
            _towerContainerPool.DespawnAll();

            foreach (var garrisonChildEntity in garrisonChildEntities)
            {
                SpawnGarrisonMapEntity(garrisonChildEntity);

                // Level 1 is counted on its own; every other level, whatever its value, is counted
                // in the second tally.
                if (garrisonChildEntity.GetLevel() == 1)
                {
                    level1Count++;
                }
                else
                {
                    level2Count++;
                }
            }

            // A count of zero is drawn in _noTowerTextColor and any other count in white, so empty
            // levels stand out.
            var level1TextColor = level1Count < 1 ? _noTowerTextColor : Color.white;
            var level2TextColor = level2Count < 1 ? _noTowerTextColor : Color.white;

            var levelDescText = _localizationHandler.GetText("Adventure/TroopManagementMenu/DefendingTowerLevelDesc");
            // With two level-one towers and none at other levels, this gives the two count, the
            // description and 1, a dash, then a zero count in the no-tower colour, the description
            // and 2.
            _towersLevelText.Text = level1Count.ToString().Color(level1TextColor) + " " + levelDescText.Color(_levelTextColor) + " 1".Color(_levelTextColor)
                + "  —  " + level2Count.ToString().Color(level2TextColor) + " " + levelDescText.Color(_levelTextColor) + " 2".Color(_levelTextColor);

            // The info area and the empty-state container are shown in turn, never together.
            _noTowersContainer.SetActive(!garrisonChildEntities.Any());
            _towerInfoContainer.SetActive(!_noTowersContainer.activeSelf);

            TroopReference[] references = _adventureFacade.MapEntities.GetGarrison(recruitmentPool.MapEntity.Id).ToArray();
            // Runs to the larger of the reference count and the slot count. With 3 references and
            // 5 slots, slots 0 to 2 are filled and 3 and 4 hidden. With 6 references and 5 slots,
            // the sixth only logs an error.
            for (var i = 0; i < references.Length || i < _garrisonTroops.Count; i++)
            {
                if (i >= _garrisonTroops.Count)
                {
                    Debug.LogError("There are more troops in garrison than can fit in UI");
                }
                else if (i < references.Length)
                {
                    var reference = references[i];
                    IUnitDefinition unitData = _factionLookup.GetUnit(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType);
                    // The slot's maximum comes from the unit definition for this faction, unit and
                    // upgrade type.
                    _garrisonTroops[i].SetGarrisonTroop(reference, _troopLookup, unitData.Stats.MaxTroopSize.GetValue());
                    _garrisonTroops[i].gameObject.SetActive(true);
                }
                else
                {
                    _garrisonTroops[i].gameObject.SetActive(false);
                }
            }

            TroopReference[] ballistaReferences = _adventureFacade.MapEntities.GetBallistas(recruitmentPool.MapEntity.Id).ToArray();
            // Same filling rule as the garrison loop, applied to the ballista references and
            // slots.
            for (var i = 0; i < ballistaReferences.Length || i < _ballistaTroops.Count; i++)
            {
                if (i >= _ballistaTroops.Count)
                {
                    Debug.LogError("There are more ballistas than can fit in UI");
                }
                else if (i < ballistaReferences.Length)
                {
                    var reference = ballistaReferences[i];
                    IUnitDefinition unitData = _factionLookup.GetUnit(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType);
                    _ballistaTroops[i].SetGarrisonTroop(reference, _troopLookup, unitData.Stats.MaxTroopSize.GetValue());
                    _ballistaTroops[i].gameObject.SetActive(true);
                }
                else
                {
                    _ballistaTroops[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Takes a tower entry from the pool and fills it from the garrison child entity.
        /// </summary>
        private void SpawnGarrisonMapEntity(IMapEntity garrisonChildEntity)
        {
            var tower = _towerContainerPool.Spawn();

            tower.Setup(garrisonChildEntity);
        }

        /// <summary>
        /// Moves all troops from the map entity to the selected commander. The button is shown only
        /// in TroopManager mode, so a commander is selected.
        /// </summary>
        private void HandleMoveTroopsToWielderClicked()
        {
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.MapEntity, _recruitmentPool.MapEntity.Id, TroopParentType.TroopManager, _selectionHandler.SelectedCommander.Id);
        }

        private void HandleMoveTroopsToDefenceClicked()
        {
            // Moves troops in the reverse direction: from the selected commander into the map
            // entity.
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.TroopManager, _selectionHandler.SelectedCommander.Id, TroopParentType.MapEntity,  _recruitmentPool.MapEntity.Id);
        }

        private void HandleTradeClicked()
        {
            // Looks up the stored commander again when clicked, so the ids sent reflect the
            // current state and nothing is raised if none is stored.
            var storedCommander = _adventureFacade.MapEntities.GetStoredCommander(_recruitmentPool.MapEntity.Id);
            if (storedCommander != null)
            {
                OnTradeInitiated?.SafeInvoke(_selectionHandler.SelectedCommander.Id, storedCommander.Id);
            }
        }

        private void HandleEjectClicked()
        {
            // After issuing the eject command, switches the wielder area to its empty state right
            // away instead of calling Show again, then tells listeners.
            _adventureFacade.Commands.EjectCommander(_recruitmentPool.MapEntity.Id);

            _noDefendingWielderContainer.gameObject.SetActive(true);
            _defendingWielderContainer.gameObject.SetActive(false);

            OnEjectWielder?.SafeInvoke();
        }

        private void HandleStoreClicked()
        {
            // Stores the commander given to Show as the interactor, not necessarily the selected
            // one, into this map entity.
            _adventureFacade.Commands.StoreCommander(_interactorId, _recruitmentPool.MapEntity.Id);
            _soundManager.PostEvent("Adventure_StoreWielder");
            OnStoredWielder?.SafeInvoke();
        }

        /// <summary>
        /// Upgrading is left to listeners; this tab only raises the event.
        /// </summary>
        private void HandleUpgradeTroopsClicked()
        {
            OnUpgradeTroops?.SafeInvoke();
        }

        /// <summary>
        /// Purchasing is likewise left to listeners through the event.
        /// </summary>
        private void HandlePurchaseTroopsClicked()
        {
            OnPurchaseTroops?.SafeInvoke();
        }
    }
}
