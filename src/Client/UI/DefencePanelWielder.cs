/*
 * Shows the stored-wielder part of a map entity's defence panel and turns its buttons into
 * adventure commands. Show must run first: it reads the stored commander from the adventure facade
 * and caches it along with the map entity and the visiting commander, and the click handlers work
 * from those cached fields. Store, eject and trade go out through the facade's commands or the HUD
 * trade signal, each paired with a sound. A gamepad submit on the troop selection opens the
 * gamepad troop management menu for the visiting commander, the entity and the stored commander.
 */
using System;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Fennelia.Sound;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using SongsOfConquest.Client.InputManagement;

namespace SongsOfConquest.Client.UI
{
    public class DefencePanelWielder : MonoBehaviour
    {
        [SerializeField] private GameObject _storedWielderTopContainer;

        [SerializeField] private UIButton _storeButton;
        [SerializeField] private UISelectable _defendingWielderTroopSelection;
        [SerializeField] private GameObject _noStoredWielderContainer;

        [SerializeField] private GameObject _storedWielderContainer;
        [SerializeField] private UIButton _tradeButton;
        [SerializeField] private UIButton _ejectButton;

        [SerializeField] private Image _portraitImage;
        [SerializeField] private TroopHUD _troopHUD;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private ISoundManager _soundManager;
        [Inject] private GamepadTroopManagementMenu _gamepadTroopManagement;
        [Inject] private ISelectionHandler _selectionHandler;
        [Inject] private IHUDActionSignals _hudActionSignals;
        [Inject] private IInputManager _inputManager;

        private ICommanderState _storedCommander;
        private IFactionLookup _factionLookup;
        private IMapEntity _mapEntity;
        /// <summary>
        /// Set only when Show is called with a commander parent type; otherwise it is null, and the
        /// gamepad troop menu then opens without a visiting commander.
        /// </summary>
        private TroopParentData? _interactCommander;

        public Action OnShowGamepadTroopManagement;

        /// <summary>
        /// Hooks the four UI events for the object's life; OnDestroy removes the same handlers so
        /// no button calls back into a destroyed panel.
        /// </summary>
        private void Awake()
        {
            _storeButton.OnClicked += HandleStoreClicked;
            _ejectButton.OnClicked += HandleEjectClicked;
            _tradeButton.OnClicked += HandleTradeClicked;
            _defendingWielderTroopSelection.onSubmit += HandleTroopsGotSubmit;
        }

        private void OnDestroy()
        {
            _storeButton.OnClicked -= HandleStoreClicked;
            _ejectButton.OnClicked -= HandleEjectClicked;
            _tradeButton.OnClicked -= HandleTradeClicked;
            _defendingWielderTroopSelection.onSubmit -= HandleTroopsGotSubmit;
        }

        /// <summary>
        /// Rebuilds all visibility from current game state on every call, so the panel can be
        /// reused for different entities. commanderId is kept only when parentType is Commander.
        /// For example, Show(entity, Commander, 7) with a stored wielder shows store, eject and
        /// trade, while Show(entity, MapEntity) with none stored shows only the empty container.
        /// </summary>
        public void Show(IMapEntity mapEntity, TroopParentType parentType, int commanderId = -1)
        {
            gameObject.SetActive(true);

            _storedCommander = _adventureFacade.MapEntities.GetStoredCommander(mapEntity.Id);
            _mapEntity = mapEntity;

            _noStoredWielderContainer.gameObject.SetActive(_storedCommander == null);
            _storedWielderContainer.gameObject.SetActive(_storedCommander != null);

            _storeButton.gameObject.SetActive(parentType == TroopParentType.Commander);
            _ejectButton.gameObject.SetActive(_storedCommander != null);
            _tradeButton.gameObject.SetActive(_storedCommander != null && parentType == TroopParentType.Commander);

            // Hidden by default and re-enabled below only when a wielder is stored and input is
            // gamepad, the only mode in which its submit does anything.
            _defendingWielderTroopSelection.gameObject.SetActive(false);

            _interactCommander = parentType == TroopParentType.Commander ? new TroopParentData(parentType, commanderId) : default(TroopParentData?);

            if (_storedCommander != null)
            {
                _troopHUD.SetOwner(_storedCommander.Id, TroopParentType.Commander);

                var ownerInformation = _wielderLookup.Get(_storedCommander.Reference);
                // The portrait loads asynchronously, so the sprite is assigned in the callback and
                // may appear after the panel is already shown.
                ownerInformation.LoadPortrait(CommanderPortraitType.Small).Wait((sprite) =>
                {
                    _portraitImage.sprite = sprite;
                    CommanderHUDPortrait.SetupLargePortrait(_portraitImage);
                });

                if (_inputManager.CurrentInputMode == InputMode.Gamepad)
                {
                    _defendingWielderTroopSelection.gameObject.SetActive(true);
                }
            }
        }

        private void HandleEjectClicked()
        {
            if (_storedCommander != null)
            {
                var wielderDefinition = _wielderLookup.Get(_storedCommander.Reference);
                _soundManager.TryPlayUnityClipOrPostEvent(wielderDefinition.LoadCustomAudio(CommanderCustomAudio.Eject), "Adventure_HUDActionEjectCommander");
            }
            else
            {
                _soundManager.PostEvent("Adventure_HUDActionEjectCommander");
            }

            // The containers are swapped locally right after the command is sent instead of
            // waiting for Show to run again.
            _adventureFacade.Commands.EjectCommander(_mapEntity.Id);
            _noStoredWielderContainer.gameObject.SetActive(true);
            _storedWielderContainer.gameObject.SetActive(false);
        }

        private void HandleStoreClicked()
        {
            // SelectedCommander may be null here, so the store command is sent only when a hero is selected.
            if (_selectionHandler.SelectedCommander != null)
            {
                _adventureFacade.Commands.StoreCommander(_selectionHandler.SelectedCommander.Id, _mapEntity.Id);
            }

            // Passes the selected wielder's custom store audio with the generic event name as
            // fallback; with no selection only the generic event is posted.
            if (_selectionHandler.SelectedCommander != null)
            {
                var wielderDefinition = _wielderLookup.Get(_selectionHandler.SelectedCommander.Reference);
                _soundManager.TryPlayUnityClipOrPostEvent(wielderDefinition.LoadCustomAudio(CommanderCustomAudio.Store), "Adventure_StoreWielder");
            }
            else
            {
                _soundManager.PostEvent("Adventure_StoreWielder");
            }
        }

        private void HandleTradeClicked()
        {
            // Trade should be disabled when no wielder is stored
            if (_adventureFacade.MapEntities.GetStoredCommander(_mapEntity.Id) != null)
            {
                _hudActionSignals.OnTradeInitiated.Invoke(new TradeInitiatedPayload(_selectionHandler.SelectedCommander.Id, _storedCommander.Id));
            }
        }

        /// <summary>
        /// Runs only in gamepad mode. Listeners on OnShowGamepadTroopManagement are told first;
        /// then the troop menu opens with the entity as defender and the stored commander, if any,
        /// as the stored party.
        /// </summary>
        private void HandleTroopsGotSubmit()
        {
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
            {
                return;
            }

            OnShowGamepadTroopManagement?.Invoke();

            TroopParentData defending = new TroopParentData(TroopParentType.MapEntity, _mapEntity.Id);
            TroopParentData? storing = _storedCommander == null ? default(TroopParentData?) : new TroopParentData(TroopParentType.Commander, _storedCommander.Id);

            _gamepadTroopManagement.Show(_interactCommander, defending, storing);
        }
    }
}
