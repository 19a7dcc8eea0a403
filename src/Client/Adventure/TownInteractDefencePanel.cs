/*
 * Fills a town's defence panel: garrison and ballista slots are loaded from the adventure facade
 * for the map entity passed to Show, the entity's own troop HUD appears only when it stores
 * troops, and two buttons move all troops at once between the selected commander and the entity.
 * Show must run first, because the click and submit handlers read the entity it stores. In gamepad
 * mode the move buttons are hidden, slot navigation is set up, and submitting on the entity's
 * troop selection opens the gamepad troop management menu instead.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class TownInteractDefencePanel: MonoBehaviour
    {
        /// <summary>
        /// HUD for the map entity's own stored troops. It is bound to the entity in Show only when
        /// the entity has a troop storage component.
        /// </summary>
        [Header("Defending troops")] [SerializeField]
        private TroopHUD _mapEntityTroopHUD;

        [SerializeField] private GameObject _mapEntityTroopsContainer;
        [SerializeField] private UISelectable _mapEntityTroopSelection;
        [SerializeField] private UIButton _moveToDefenceButton;
        [SerializeField] private UIButton _moveToWielderButton;

        /// <summary>
        /// Slot lists are fixed in the inspector, and their counts cap how many garrison troops and
        /// ballistas can be displayed.
        /// </summary>
        [Header("Towers")] [SerializeField] private List<TroopHUDEntry> _garrisonTroops;
        [SerializeField] private List<TroopHUDEntry> _ballistaTroops;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private ISelectionHandler _selectionHandler;
        [Inject] private ITroopLookup _troopLookup;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IInputManager _inputManager;
        [Inject] private GamepadTroopManagementMenu _gamepadTroopManagement;
        /// <summary>
        /// Raised just before the gamepad troop management menu is shown.
        /// </summary>
        public System.Action OnShowGamepadTroopManagement;

        private int _interactorId;
        private TroopParentType _troopParentType;
        private IMapEntity _mapEntity;

        /// <summary>
        /// Zenject calls this injection method once. The three subscriptions made here are removed
        /// in OnDestroy.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _moveToDefenceButton.OnClicked += HandleMoveTroopsToDefenceClicked;
            _moveToWielderButton.OnClicked += HandleMoveTroopsToWielderClicked;
            _mapEntityTroopSelection.onSubmit += HandleConfirmMapEntityTroops;
        }

        /// <summary>
        /// Releases the input manager's hold on this panel each time the panel is disabled.
        /// </summary>
        private void OnDisable()
        {
            _inputManager.Unregister(this);
        }

        private void OnDestroy()
        {
            _moveToDefenceButton.OnClicked -= HandleMoveTroopsToDefenceClicked;
            _moveToWielderButton.OnClicked -= HandleMoveTroopsToWielderClicked;
            _mapEntityTroopSelection.onSubmit -= HandleConfirmMapEntityTroops;
        }

        /// <summary>
        /// The move buttons exist only when the panel is opened for a commander. In that case a
        /// commander must be selected, because its Id is read further down.
        /// </summary>
        public void Show(IMapEntity mapEntity, TroopParentType troopParentType)
        {
            _mapEntity = mapEntity;
            _troopParentType = troopParentType;
            _moveToDefenceButton.gameObject.SetActive(troopParentType == TroopParentType.Commander);
            _moveToWielderButton.gameObject.SetActive(troopParentType == TroopParentType.Commander);

            SetupDefence();
            _mapEntityTroopsContainer.gameObject.SetActive(mapEntity.HasComponent<ITroopStorageComponent>());
            // The HUD owner is assigned only for entities that store troops, so the HUD never
            // binds to an entity without storage.
            if (mapEntity.HasComponent<ITroopStorageComponent>())
            {
                _mapEntityTroopsContainer.SetActive(true);
                _mapEntityTroopHUD.SetOwner(mapEntity.Id, TroopParentType.MapEntity);
            }
            else
            {
                _mapEntityTroopsContainer.SetActive(false);
            }

            if(troopParentType == TroopParentType.Commander)
            {
                // Each button is enabled only if the facade allows that mass move. The wielder
                // button moves troops from the entity to the commander, and the defence button
                // moves them the other way.
                _moveToWielderButton.Interactable = 
                    _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.MapEntity, mapEntity.Id, TroopParentType.Commander, _selectionHandler.SelectedCommander.Id);
                _moveToDefenceButton.Interactable = 
                    _adventureFacade.Commands.CanMassMoveTroops(TroopParentType.Commander, _selectionHandler.SelectedCommander.Id, TroopParentType.MapEntity, mapEntity.Id);
            }

            // In gamepad mode both move buttons are hidden whatever the parent type, which
            // overrides the visibility set at the top of Show.
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _moveToWielderButton.gameObject.SetActive(_inputManager.CurrentInputMode != InputMode.Gamepad);
                _moveToDefenceButton.gameObject.SetActive(_inputManager.CurrentInputMode != InputMode.Gamepad);
                SetupGarrisonNavigation();
            }
        }

        /// <summary>
        /// Each loop runs to the larger of the troop count and the slot count. With 3 garrison
        /// troops and 5 slots, slots 0 to 2 are filled and shown and slots 3 and 4 are hidden. With
        /// 7 troops and 5 slots, indices 5 and 6 each log an error and those troops are not shown.
        /// </summary>
        private void SetupDefence()
        {
            TroopReference[] garrisonedTroops = _adventureFacade.MapEntities.GetGarrison(_mapEntity.Id).ToArray();
            for (int i = 0; i < garrisonedTroops.Length || i < _garrisonTroops.Count; i++)
            {
                if (i >= _garrisonTroops.Count)
                {
                    Debug.LogError("There are more troops in garrison than can fit in UI");
                }
                else if (i < garrisonedTroops.Length)
                {
                    TroopReference troopRef = garrisonedTroops[i];
                    var unit = _factionLookup.GetUnit(troopRef.FactionIndex, troopRef.UnitIndex, troopRef.UpgradeType);
                    // The slot's capacity is the unit's maximum troop size. The unit is looked up
                    // by faction, unit index and upgrade type.
                    _garrisonTroops[i].SetGarrisonTroop(troopRef, _troopLookup, unit.Stats.MaxTroopSize.GetValue());
                    _garrisonTroops[i].gameObject.SetActive(true);
                }
                else
                {
                    _garrisonTroops[i].gameObject.SetActive(false);
                }
            }

            // Ballistas use the same fill, hide and overflow scheme with their own slot list.
            TroopReference[] guardedBallistas = _adventureFacade.MapEntities.GetBallistas(_mapEntity.Id).ToArray();
            for (int i = 0; i < guardedBallistas.Length || i < _ballistaTroops.Count; i++)
            {
                if (i >= _ballistaTroops.Count)
                {
                    Debug.LogError("There are more ballistas than can fit in UI");
                }
                else if (i < guardedBallistas.Length)
                {
                    TroopReference troopRef = guardedBallistas[i];
                    var unit = _factionLookup.GetUnit(troopRef.FactionIndex, troopRef.UnitIndex, troopRef.UpgradeType);
                    _ballistaTroops[i].SetGarrisonTroop(troopRef, _troopLookup, unit.Stats.MaxTroopSize.GetValue());
                    _ballistaTroops[i].gameObject.SetActive(true);
                }
                else
                {
                    _ballistaTroops[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Every slot shares one automatic navigation setting without wrap-around, so gamepad focus
        /// follows the layout and stops at the edges.
        /// </summary>
        private void SetupGarrisonNavigation()
        {
            UnityEngine.UI.Navigation navigation = new UnityEngine.UI.Navigation();
            navigation.mode = UnityEngine.UI.Navigation.Mode.Automatic;
            navigation.wrapAround = false;
            for (int i = 0; i < _garrisonTroops.Count; i++)
            {
                _garrisonTroops[i].SetNavigation(navigation);
            }
            for (int i = 0; i < _ballistaTroops.Count; i++)
            {
                _ballistaTroops[i].SetNavigation(navigation);
            }
        }

        /// <summary>
        /// Moves all of the entity's troops to the selected commander in one command.
        /// </summary>
        private void HandleMoveTroopsToWielderClicked()
        {
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.MapEntity, _mapEntity.Id, TroopParentType.Commander, _selectionHandler.SelectedCommander.Id);
        }

        /// <summary>
        /// Moves all of the selected commander's troops into the entity's defence.
        /// </summary>
        private void HandleMoveTroopsToDefenceClicked()
        {
            _adventureFacade.Commands.MassMoveTroops(TroopParentType.Commander, _selectionHandler.SelectedCommander.Id, TroopParentType.MapEntity, _mapEntity.Id);
        }

        private void HandleConfirmMapEntityTroops()
        {
            // Submit only has an effect under gamepad input. Other input modes use the move
            // buttons instead.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad) return;
            ShowGamepadTroopManagement();
        }

        private void ShowGamepadTroopManagement()
        {
            OnShowGamepadTroopManagement?.Invoke();
            var storedCommander = _adventureFacade.MapEntities.GetStoredCommander(_mapEntity.Id);
            // Commander data is passed only when the panel was opened for a commander and one is
            // still selected. Otherwise the menu gets null.
            TroopParentData? commanderTroopData = _troopParentType == TroopParentType.Commander && _selectionHandler.SelectedCommander != null ? new TroopParentData(TroopParentType.Commander, _selectionHandler.SelectedCommander.Id) : (TroopParentData?)null;
            TroopParentData mapEntityTroopData = new TroopParentData(TroopParentType.MapEntity, _mapEntity.Id);
            // Data for a commander stored inside the entity is included only if the facade reports
            // one. The entity's own data is always passed.
            TroopParentData? storedCommanderTroopData = storedCommander != null ? new TroopParentData(TroopParentType.Commander, storedCommander.Id) : (TroopParentData?)null;
            _gamepadTroopManagement.Show(commanderTroopData, mapEntityTroopData, storedCommanderTroopData);
        }
    }
}
