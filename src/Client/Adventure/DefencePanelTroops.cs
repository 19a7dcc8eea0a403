/*
 * Fills a defence panel for one map entity with its tower entries, a tally of level-one and
 * level-two towers, garrison and ballista troop slots, and buttons that mass-move troops between
 * the entity and its stored commander. Show stores the entity and then rebuilds everything from
 * the adventure facade, so every later handler acts on that stored entity. The tower pool is
 * created in the injection callback, emptied on each rebuild and on disable. With a gamepad,
 * submitting the entity's troop selection raises an event and opens a separate troop management
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class DefencePanelTroops : MonoBehaviour
    {
        [Header("Defending wielder")]

        [Header("Defending troops")]
        [SerializeField] private TroopHUD _mapEntityTroopHUD;
        [SerializeField] private GameObject _mapEntityTroopsContainer;
        [SerializeField] private UISelectable _mapEntityTroopSelection;
        [SerializeField] private UIButton _moveToDefenceButton;
        [SerializeField] private UIButton _moveToWielderButton;

        [Header("Defending troops(Optional)")]
        [SerializeField] private UIButton _purchaseTroopsButton;
        [SerializeField] private UIButton _upgradeTroopsButton;

        [Header("Towers")]
        [SerializeField] private List<TroopHUDEntry> _garrisonTroops;
        [SerializeField] private List<TroopHUDEntry> _ballistaTroops;
        [SerializeField] private Transform _towerContainer;
        [SerializeField] private DefenceTowerEntry _towerPrefab;
        [SerializeField] private GameObject _noTowersContainer;
        [SerializeField] private UITextMesh _towersLevelText;
        [SerializeField] private Color _noTowerTextColor;
        [SerializeField] private Color _levelTextColor;
        [SerializeField] private GameObject _towerInfoContainer;

        [Inject] DiContainer _diContainer;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private ITroopLookup _troopLookup;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IInputManager _inputManager;
        [Inject] private GamepadTroopManagementMenu _gamepadTroopManagement;
        
        public System.Action OnShowGamepadTroopManagement;

        private int _interactorId;
        /// <summary>
        /// Pooled tower entries parented under _towerContainer, one spawned per visible garrison
        /// child entity.
        /// </summary>
        private SimpleGameObjectPool<DefenceTowerEntry> _towerContainerPool;
        private IMapEntity _mapEntity;

        /// <summary>
        /// Zenject calls this after injection, so the pool exists before Show or OnDisable use it;
        /// OnDestroy removes the same three handlers.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _moveToDefenceButton.OnClicked += HandleMoveTroopsToDefenceClicked;
            _moveToWielderButton.OnClicked += HandleMoveTroopsToWielderClicked;
            _towerContainerPool = new SimpleGameObjectPool<DefenceTowerEntry>(_towerPrefab, _towerContainer, _diContainer);
            
            _mapEntityTroopSelection.onSubmit += HandleConfirmMapEntityTroops;
        }

        private void OnDisable()
        {
            _towerContainerPool.DespawnAll();
            _inputManager.Unregister(this);
        }

        private void OnDestroy()
        {
            _moveToDefenceButton.OnClicked -= HandleMoveTroopsToDefenceClicked;
            _moveToWielderButton.OnClicked -= HandleMoveTroopsToWielderClicked;
            _mapEntityTroopSelection.onSubmit -= HandleConfirmMapEntityTroops;
        }
        
        /// <summary>
        /// _mapEntity must be set first because SetupDefence and HasUpgradableTroops both read it.
        /// </summary>
        public void Show(IMapEntity mapEntity)
        {
            _mapEntity = mapEntity;
            
            SetupDefence();

            if (_upgradeTroopsButton != null)
            {
                _upgradeTroopsButton.gameObject.SetActive(HasUpgradableTroops(_mapEntity.Id));
            }
            
            _mapEntityTroopsContainer.gameObject.SetActive(mapEntity.HasComponent<ITroopStorageComponent>());
            if (mapEntity.HasComponent<ITroopStorageComponent>())
            {
                _mapEntityTroopsContainer.SetActive(true);
                _mapEntityTroopHUD.SetOwner(mapEntity.Id, TroopParentType.MapEntity);
            }
            else
            {
                _mapEntityTroopsContainer.SetActive(false);
            }

            // Both move buttons stay inactive when no commander is stored; otherwise each is
            // enabled only if the facade allows the mass move in that direction, entity to
            // commander for the wielder button and commander to entity for the defence button.
            var commanderState = _adventureFacade.MapEntities.GetStoredCommander(_mapEntity.Id);
            _moveToWielderButton.Active = commanderState != null && _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.MapEntity, mapEntity.Id, TroopParentType.Commander, commanderState.Id);
            _moveToDefenceButton.Active = commanderState != null && _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.Commander, commanderState.Id, TroopParentType.MapEntity, mapEntity.Id);

            if (_inputManager.CurrentInputMode ==  InputMode.Gamepad)
            {
                _purchaseTroopsButton.FocusOn();
                SetupGarrisonNavigation();
            }
        }

        private bool HasUpgradableTroops(int mapEntityId)
        {
            var allTroops = _adventureFacade.MapEntities.GetStoredTroops(mapEntityId);

            // False when the entity has no recruitment pool; otherwise true if any stored troop's
            // upgrade type is below the one the pool offers for that faction and unit, e.g. a
            // stored troop at the base type when the pool offers its upgrade.
            return _mapEntity.TryGetComponent(out IRecruitmentPoolComponent recruitmentPool)
                   && allTroops.Any(t => t.Reference.UpgradeType < recruitmentPool.GetTroopUpgradeType(t.Reference.FactionIndex, t.Reference.UnitIndex));
        }

        private void SetupDefence()
        {
            // Only children with a garrison component that are visible in game count as towers.
            var garrisonChildEntities = _adventureFacade.MapEntities.GetChildEntities(_mapEntity.Id)
                .Where(x => x.HasComponent<IGarrisonComponent>() && x.IsVisibleInGame);

            var totalTowersLevelOne = 0;
            var totalTowersLevelTwo = 0;

            // Clears entries from any earlier Show before spawning fresh ones.
            _towerContainerPool.DespawnAll();
            
            foreach (var child in garrisonChildEntities)
            {
                SpawnGarrisonMapEntity(child);
                // Any level other than 1 is added to the second tally.
                if (child.GetLevel() == 1)
                {
                    totalTowersLevelOne++;
                }
                else
                {
                    totalTowersLevelTwo++;
                }
            }

            // A tally of zero is drawn in the no-tower color, otherwise white; e.g. two level-one
            // towers and none of level two gives "2 <desc> 1  —  0 <desc> 2" with the 0 dimmed.
            var towersLevelOneColor = totalTowersLevelOne < 1 ? _noTowerTextColor : Color.white;
            var towersLevelTwoColor = totalTowersLevelTwo < 1 ? _noTowerTextColor : Color.white;
            var levelText = _localizationHandler.GetText("Adventure/TroopManagementMenu/DefendingTowerLevelDesc");
            _towersLevelText.Text = totalTowersLevelOne.ToString().Color(towersLevelOneColor) + " " + $"{levelText}".Color(_levelTextColor) + " 1".Color(_levelTextColor) +
                                    "  —  " +
                                    totalTowersLevelTwo.ToString().Color(towersLevelTwoColor) + " " + $"{levelText}".Color(_levelTextColor) + " 2".Color(_levelTextColor);

            // Any() evaluates the lazy query again, so it reflects the same filter as the loop
            // above.
            _noTowersContainer.SetActive(!garrisonChildEntities.Any());
            // Reads activeSelf right after it was set, so exactly one of the two containers is
            // shown.
            _towerInfoContainer.SetActive(!_noTowersContainer.activeSelf);
            
            var garrison = _adventureFacade.MapEntities.GetGarrison(_mapEntity.Id).ToArray();

            // Runs up to the larger of troop count and slot count: 3 troops in 5 slots fill slots
            // 0 to 2 and hide 3 and 4, while 6 troops in 5 slots log an error for index 5 and
            // leave it out.
            for (var i = 0; i < garrison.Length || i < _garrisonTroops.Count; i++)
            {
                if (i >= _garrisonTroops.Count)
                {
                    Debug.LogError("There are more troops in garrison than can fit in UI");
                    continue; 
                }
                
                if (i < garrison.Length)
                {
                    var troop = garrison[i];
                    // The unit is looked up with the troop's upgrade type so the slot shows the
                    // maximum stack size of that exact variant.
                    var troopUnit = _factionLookup.GetUnit(troop.FactionIndex, troop.UnitIndex, troop.UpgradeType);
                    
                    _garrisonTroops[i].SetGarrisonTroop(troop, _troopLookup, troopUnit.Stats.MaxTroopSize.GetValue());
                    _garrisonTroops[i].gameObject.SetActive(true);
                    continue;
                }
                
                _garrisonTroops[i].gameObject.SetActive(false);
            }
            
            var ballistaTotal = _adventureFacade.MapEntities.GetBallistas(_mapEntity.Id).ToArray();
            
            // Same fill-then-hide pass as the garrison loop, applied to the ballista slots.
            for (var i = 0; i < ballistaTotal.Length || i < _ballistaTroops.Count; i++)
            {
                if (i >= _ballistaTroops.Count)
                {
                    Debug.LogError("There are more ballistas than can fit in UI");
                    continue;
                }
                
                if (i < ballistaTotal.Length)
                {
                    var ballista = ballistaTotal[i];
                    var ballistaUnit = _factionLookup.GetUnit(ballista.FactionIndex, ballista.UnitIndex, ballista.UpgradeType);
                    
                    _ballistaTroops[i].SetGarrisonTroop(ballista, _troopLookup, ballistaUnit.Stats.MaxTroopSize.GetValue());
                    _ballistaTroops[i].gameObject.SetActive(true);

                    continue;
                }
                
                _ballistaTroops[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Every garrison and ballista slot, shown or hidden, gets automatic navigation without
        /// wrap-around so the gamepad can move between them.
        /// </summary>
        private void SetupGarrisonNavigation()
        {
            var navigation = new Navigation
            {
                mode = Navigation.Mode.Automatic,
                wrapAround = false
            };

            for (var i = 0; i < _garrisonTroops.Count; i++)
            {
                _garrisonTroops[i].SetNavigation(navigation);
            }

            for (var i = 0; i < _ballistaTroops.Count; i++)
            {
                _ballistaTroops[i].SetNavigation(navigation);
            }
        }

        private void SpawnGarrisonMapEntity(IMapEntity garrisonChildEntity)
        {
            _towerContainerPool.Spawn().Setup(garrisonChildEntity);
        }

        /// <summary>
        /// Fetches the stored commander at click time instead of keeping the one found in Show; the
        /// button is only active when Show found a commander.
        /// </summary>
        private void HandleMoveTroopsToWielderClicked()
        {
            var commanderState = _adventureFacade.MapEntities.GetStoredCommander(_mapEntity.Id);
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.MapEntity, _mapEntity.Id, TroopParentType.Commander, commanderState.Id);
        }

        private void HandleMoveTroopsToDefenceClicked()
        {
            var commanderState = _adventureFacade.MapEntities.GetStoredCommander(_mapEntity.Id);
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.Commander, commanderState.Id, TroopParentType.MapEntity, _mapEntity.Id);
        }
        
        private void HandleConfirmMapEntityTroops()
        {
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                ShowGamepadTroopManagement();
            }
        }
        
        /// <summary>
        /// The event fires before the menu opens, and the commander side is passed as null when no
        /// commander is stored, so the menu then gets only the map entity's troops.
        /// </summary>
        private void ShowGamepadTroopManagement()
        {
            OnShowGamepadTroopManagement?.Invoke();
            var commanderState = _adventureFacade.MapEntities.GetStoredCommander(_mapEntity.Id);

            var mapEntityTroopData = new TroopParentData(TroopParentType.MapEntity, _mapEntity.Id);
            TroopParentData? commanderTroopData = commanderState != null ? new TroopParentData(TroopParentType.Commander, commanderState.Id) : (TroopParentData?)null;
            _gamepadTroopManagement.Show(null, mapEntityTroopData, commanderTroopData);
        }
    }
}
