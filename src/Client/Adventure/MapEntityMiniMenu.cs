/*
 * Shows a pop-up menu over a clicked map entity and returns an Async that completes with the HUD
 * action the player picks, or with Cancel. Show reads the entity's state and fills in the name,
 * custom name, description, level slots, stored commander and siege status. It also registers
 * input callbacks, pushes a selection layer, moves the camera and starts the entry animation. Hide
 * undoes those steps, clears the fields and completes the pending Async. While the menu is open,
 * it follows the entity's screen position on every canvas render. Game events, button presses and
 * clicks outside the menu close it through Hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Entities.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Image = UnityEngine.UI.Image;
using Screen = UnityEngine.Screen;

namespace SongsOfConquest.Client.Adventure 
{
    public class MapEntityMiniMenu : MonoBehaviour, IMapEntityMiniMenu
    {
        /// <summary>
        /// Pushed onto the selection layer stack by Show so that gamepad navigation starts on the
        /// first interactable action button; popped again by Hide.
        /// </summary>
        [SerializeField] private UISelectionLayer _selectionLayer = default;
        /// <summary>
        /// Root of the visible menu. Its active state is what HandleRenderCanvas checks before
        /// moving it to the entity's screen position.
        /// </summary>
        [SerializeField] private RectTransform _topContainer = default;
        [SerializeField] private UITextMesh _nameText = default;
        [SerializeField] private UITextMesh _customNameText = default;
        [SerializeField] private GameObject _upgradesParent = default;
        [SerializeField] private MapEntityHUDUpgradeSlot _slotPrefab = default;
        [SerializeField] private MiniMenuDescription _description = default;
        [SerializeField] private MiniMenuActions _actions = default;
        [SerializeField] private CanvasGroup _subContainerCanvasGroup = default;
        [SerializeField] private UITransform _subContainerTransform = default;
        [SerializeField] private GameObject _customNameContainer = default;
        [SerializeField] private UIImage _storedWielderImage = default;
        [SerializeField] private UIButton _storedWielderButton = default;
        [SerializeField] private UITextMesh _descriptionText = default;
        [SerializeField] private GameObject _descriptionTextContainer = default;
        [SerializeField] private RectTransform _gamepadTooltipPosition = default;

        [Header("Siege & Pillage")]
        [SerializeField] private GameObject _siegeStateDescriptionContainer = default;
        [SerializeField] private UITextMesh _siegeStateDescription = default;
        [SerializeField] private UIImage _siegeTooltipImage = default;
        [SerializeField] private Image _siegeIcon = default;
        [SerializeField] private GameObject _siegeIconContainer = default;
        [SerializeField] private TownStatusController _townStatusController = default;
        [SerializeField] private Sprite _siegeIconRazed = default;
        [SerializeField] private Sprite _siegeIconOccupy = default;
        [SerializeField] private Sprite _siegeIconConvert = default;
        [SerializeField] private Sprite _siegeIconPillage = default;

        [Header("Screen edge padding")]
        [SerializeField] private float _leftPadding = 0.1f;
        [SerializeField] private float _rightPadding = 0.1f;
        [SerializeField] private float _topPadding = 0.3f;
        [SerializeField] private float _bottomPadding = 0.2f;

        [Inject] private IClientAdventureFacade _adventureFacade = default;
        [Inject] private ILocalizationHandler _localization = default;
        [Inject] private IInputManager _inputManager = default;
        [Inject] private ISelectionHandler _selectionHandler = default;
        [Inject] private ICameraLookup _cameraLookup = default;
        [Inject] private IAdventureMapEntityViewManager _viewManager = default;
        [Inject] private ICameraController _cameraController = default;
        [Inject] private IBacteriaLookup _bacteriaLookup = default;
        [Inject] private IHumanAdventureController _humanAdventureController = default;
        [Inject] private IWielderLookup _wielderLookup = default;
        [Inject] private ISoundManager _soundManager = default;
        [Inject] private IUISelectionLayerStack _selectionLayerStack = default;
        [Inject] private IHUDActionSignals _actionSignals = default;
        [Inject] private IClientSettings _clientSettings = default;
        [Inject] private ITutorialManager _tutorialManager = default;
        
        /// <summary>
        /// Entity currently shown. Show assigns it before any helper that reads it runs, and Hide
        /// resets it to null.
        /// </summary>
        private IMapEntity _entity = null;
        /// <summary>
        /// World position of the entity view's MenuNode. It is converted to a screen point on entry
        /// and on every canvas render.
        /// </summary>
        private Vector3 _targetPosition = Vector3.zero;
        private bool _isVisible = false;
        /// <summary>
        /// Pool of upgrade slot instances. It only grows; SetLevel hides the slots it does not need
        /// instead of destroying them.
        /// </summary>
        private List<MapEntityHUDUpgradeSlot> _slots = new List<MapEntityHUDUpgradeSlot>();
        
        /// <summary>
        /// Result handed to the caller of Show. Only one can be pending: Show completes an earlier
        /// one with Cancel, and Hide completes and drops it.
        /// </summary>
        private Async<HUDActionType> _async = null;

        private IMapEntity _parentEntity = null;
        /// <summary>
        /// Set by Show and cleared when the next primary screen input ends; while it is set,
        /// HandleClickedOutside does not close the menu.
        /// </summary>
        private bool _hackIgnoreClickedOutsideUntilNextHeldEnd = false;
        
        /// <summary>
        /// Every subscription made here is removed again in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _adventureFacade.Commands.OnWinConditionComplete += HandleWinConditionComplete;
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
            _adventureFacade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _storedWielderButton.OnClicked += HandleEjectWielderClicked;

            Canvas.willRenderCanvases += HandleRenderCanvas;
            _subContainerTransform.OnDraggedOutside += HandleClickedOutside;
            _subContainerTransform.OnRightDraggedOutside += HandleClickedOutside;
            // Starts hidden so that HandleRenderCanvas skips repositioning until Show activates
            // the container.
            _topContainer.gameObject.SetActive(false);

            _actions.OnClickedAction += HandleActionClicked;
        }

        /// <summary>
        /// Closes the open menu when any team mapping in the round update belongs to the local team
        /// in control, so actions offered for the old round are not left on screen.
        /// </summary>
        private void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
        {
            if (_isVisible && roundData.Mappings.Any(x => x.TeamId == _adventureFacade.Teams.LocalTeamInControlId))
            {
                Hide();
            }
        }

        /// <summary>
        /// Closes the menu only for claims that move an entity to or from the local team in
        /// control; claims between other teams leave it open.
        /// </summary>
        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            if (_isVisible)
            {
                if (payload.NewTeamId == _adventureFacade.Teams.LocalTeamInControlId ||
                    payload.PreviousOwnerTeamId == _adventureFacade.Teams.LocalTeamInControlId)
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Removes the handlers added in Awake so events raised after destruction do not reach this
        /// object.
        /// </summary>
        private void OnDestroy()
        {
            _adventureFacade.Commands.OnWinConditionComplete -= HandleWinConditionComplete;
            Canvas.willRenderCanvases -= HandleRenderCanvas;
            _subContainerTransform.OnDraggedOutside -= HandleClickedOutside;
            _subContainerTransform.OnRightDraggedOutside -= HandleClickedOutside;
            _actions.OnClickedAction -= HandleActionClicked;
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
            _adventureFacade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _storedWielderButton.OnClicked -= HandleEjectWielderClicked;
        }

        /// <summary>
        /// Ejects only if CanEjectCommander reports success; otherwise the click does nothing and
        /// the menu stays open. The Hide after ejecting completes the Async with Cancel.
        /// </summary>
        private void HandleEjectWielderClicked()
        {
            if (_adventureFacade.Commands.CanEjectCommander(_entity.Id).success)
            {
                _soundManager.PostEvent("Adventure_HUDActionEjectCommander");
                _adventureFacade.Commands.EjectCommander(_entity.Id);
                Hide();
            }
        }

        private void HandleActionClicked(HUDActionType actionType)
        {
            // Squelches Confirm for the rest of the frame so that the press that chose this action
            // is not also handled by whatever gains input next. Hide then passes the action type
            // to the caller of Show.
            _inputManager.SquelchBoundButtonUntilEndOfFrame(InputActions.UI.Confirm);
            Hide(actionType);
            
            if (actionType == HUDActionType.EndTurn)
            {
                _tutorialManager.MarkAsShown(TutorialType.EndTurn);
            }
        }
        
        private void HandleWinConditionComplete(AdventureGameResult payload)
        {
            Hide();
        }

        /// <summary>
        /// A fresh Async is created even on the early return; any pending one is first completed
        /// with Cancel so its caller still gets a result.
        /// </summary>
        public Async<HUDActionType> Show(int entityId)
        {
            if (_async != null)
            {
                _async.Complete(HUDActionType.Cancel);
            }
            _async = new Async<HUDActionType>();
            // Reopening for the entity that is already shown keeps the current state and returns
            // the new, still pending Async; Hide completes it later.
            if (_isVisible && _entity != null && _entity.Id == entityId)
            {
                Debug.LogWarning("Map entity mini menu already open");
                return _async;
            }

            // Unregistering before the callbacks are added again stops them from piling up when
            // Show runs while the menu is open for another entity.
            _inputManager.Unregister(this);

            // Hack to avoid the mouse click from one screen being the same ones from the other screen after re registering the buttons
            // The callback on this screen happens on the next frame while the other part of the code assigns them same frame
            // Performance wise this is not really an expensive hack and it doesn't hurt the flow it only adds a few more checks,
            // since what we check for is simple, and when this is called the screen is already transitioned.
            _hackIgnoreClickedOutsideUntilNextHeldEnd = true;
            _inputManager.Screen.Primary.OnEnd += HandleScreenPrimaryInputEnd;

            _isVisible = true;
            _entity = _adventureFacade.MapEntities.Get(entityId);
            IMapEntityBlueprint entityBlueprint = _adventureFacade.MapEntities.GetBlueprint(_entity.BlueprintId);
            if (entityBlueprint.ShowDescriptionInMinimenu)
            {
                _descriptionText.Text = _localization.GetText(entityBlueprint.DescriptionKey);
                // An empty localized text hides the container instead of showing an empty box.
                _descriptionTextContainer.SetActive(_descriptionText.Text.Length > 0);
            }
            else
            {
                _descriptionTextContainer.SetActive(false);
            }
            
            // Both are reset here because SetupSiegeContent only turns them on for siege states.
            _siegeIconContainer.SetActive(false);
            _townStatusController.gameObject.SetActive(false);
            _topContainer.gameObject.SetActive(true);
            _description.SetDetails(_entity);

            ICommanderState storedCommanderState = _adventureFacade.MapEntities.GetStoredCommander(entityId);
            // The eject button appears only when a commander is stored in this entity.
            _storedWielderButton.gameObject.SetActive(storedCommanderState != null);
            if (storedCommanderState != null)
            {
                _storedWielderImage.SetDetails(_adventureFacade.Commanders.GetDetails(storedCommanderState.Id));
                // The portrait loads asynchronously, so the sprite is set in the callback once
                // loading finishes.
                _wielderLookup.Get(storedCommanderState.Reference).LoadPortrait(CommanderPortraitType
                    .Large).Wait(sprite =>
                {
                    _storedWielderImage.Sprite = sprite;
                    CommanderHUDPortrait.SetupLargePortrait(_storedWielderImage.GetImage());
                });
            }

            // A build site shows the name of the blueprint being constructed rather than its own
            // name.
            if (_entity.GetIsConstructing())
            {
                var component = _entity.GetComponent<IIsBuildSiteComponent>();
                _nameText.Text = _localization.GetText(_adventureFacade.MapEntities
                    .GetBlueprint(component.EntityBeingConstructed).NameKey);
            }
            else
            {
                _nameText.Text = _localization.GetText(_entity.NameKey);
            }
            

            string customName = HasCustomName();
            // HasCustomName returns a key, and an empty key means no custom name, so the container
            // stays hidden.
            if (customName != string.Empty)
            {
                _customNameText.Text = _localization.GetText(customName);
                _customNameContainer.SetActive(true);
            }
            else
            {
                _customNameContainer.SetActive(false);
            }
            
            // All callbacks sit at Menu level; ExitMenu and Cancel both close the menu with
            // Cancel. Hide removes them through Unregister.
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.ExitMenu, Hide);
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Cancel, Hide);
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.Adventure.NextCommander, HideAndSelectNextCommander);
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.Adventure.NextTown, SelectNextTown);
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.Common.EndTurn, HandleEndTurn);
            _inputManager.RegisterAsButtonPoller(this, InputLevel.Menu);

            // False means the slots show the current level without playing the fill animation.
            SetLevel(false);

            _actions.SetActions(_entity);

            _targetPosition = _viewManager.GetView(entityId).MenuNode.position;
            // Moves the camera so the menu node lies within the padded screen area before the menu
            // animates in.
            _cameraController.MoveToIncludePosition(_targetPosition, _leftPadding, _rightPadding, _topPadding,
                _bottomPadding);

            SetupSiegeContent();
            
            // Runs after _targetPosition is set, because AnimateEntry places the top container
            // from it right away.
            AnimateEntry();

            // Gamepad tooltips for every active action button are anchored to one fixed point in
            // the menu.
            foreach (MiniMenuActionButton activeEntry in _actions.ActiveEntries)
            {
                activeEntry.GetComponent<StaticTooltipLocation>().GamepadLocation = _gamepadTooltipPosition;
            }

            // The layer is pushed only if it is not on the stack already. Its default selectable
            // is the first interactable action, and when there is none, RequiresSelectable is
            // turned off.
            if (!_selectionLayerStack.IsLayerOnStack(_selectionLayer))
            {
                Selectable defaultSelectable = null;
                foreach (MiniMenuActionButton miniMenuActionButton in _actions.ActiveEntries)
                {
                    Selectable selectable = miniMenuActionButton.GetSelectable();
                    if (selectable.interactable)
                    {
                        defaultSelectable = selectable;
                        break;
                    }
                }

                _selectionLayer.RequiresSelectable = defaultSelectable != null;
                _selectionLayer.DefaultSelectable = defaultSelectable;
                _selectionLayerStack.Push(_selectionLayer);
            }

            return _async;
        }

        private void SelectNextTown()
        {
            _humanAdventureController.TrySelectNextTown();
        }

        private void HideAndSelectNextCommander()
        {
            Hide();
            _humanAdventureController.TrySelectNextIdleCommander();
        }

        /// <summary>
        /// Ends the turn only when the input mode is not Menu; otherwise the key is ignored and the
        /// menu stays open.
        /// </summary>
        private void HandleEndTurn()
        {
            if (_inputManager.CurrentInputMode != InputMode.Menu)
            {
                Hide();
                _actionSignals.TrySetEndTurnReady(true);
            }
        }

        /// <summary>
        /// Slides the sub container up from 10% of the screen height below its place while fading
        /// it in over 0.2 s. For example, at 1080 px it starts 108 units lower. Raycasts stay
        /// blocked until the move completes so that clicks during the animation do not reach the
        /// buttons.
        /// </summary>
        private void AnimateEntry()
        {
            _subContainerCanvasGroup.blocksRaycasts = false;
            _subContainerCanvasGroup.transform.localPosition = Vector3.down * (Screen.height * 0.1f);
            _subContainerCanvasGroup.alpha = 0;
            _subContainerCanvasGroup.DOFade(1, 0.2F);
            _subContainerCanvasGroup.transform.DOLocalMoveY(0, 0.2F).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                _subContainerCanvasGroup.blocksRaycasts = true;
            });

            // The top container is placed at the entity's screen point at once, so it is in the
            // right place before the next canvas render.
            Vector3 position = _cameraLookup.GetBrainCamera().WorldToScreenPoint(_targetPosition);
            _topContainer.position = position;
        }

        public void Hide()
        {
            Hide(HUDActionType.Cancel);
        }
        
        /// <summary>
        /// The teardown runs only while the menu is visible. The Async is completed either way, so
        /// one returned by the early exit in Show still gets its result.
        /// </summary>
        private void Hide(HUDActionType hudActionType)
        {
            if (_isVisible)
            {
                // Squelches Cancel so that a press that closed the menu is not also handled by
                // another Cancel listener in the same frame.
                _inputManager.SquelchBoundButtonUntilEndOfFrame(InputActions.UI.Cancel);
                _selectionLayerStack.TryPop(_selectionLayer);
                // Clears the map selection only when it still points at this menu's entity, so a
                // selection made elsewhere is kept.
                if (_selectionHandler.SelectedMapEntity?.Id == _entity.Id)
                {
                    _selectionHandler.ClearMapEntity();
                }

                _inputManager.Screen.Primary.OnEnd -= HandleScreenPrimaryInputEnd;
                _inputManager.Unregister(this);
                _topContainer.gameObject.SetActive(false);

                _townStatusController.Clear();
                _description.Clear();

                _isVisible = false;
                _entity = null;
            }

            if (_async != null)
            {
                _async.Complete(hudActionType);
                _async = null;
            }
        }

        /// <summary>
        /// Adds inactive slots only for the levels beyond the pool's size. For example, with 2
        /// pooled slots and maxLevel 4, two new slots are created; with maxLevel 2 or less, nothing
        /// is created.
        /// </summary>
        private void GenerateUpgradeSlots(int maxLevel)
        {
            if (maxLevel <= _slots.Count)
            {
                return;
            }

            for (int i = _slots.Count; i < maxLevel; i++)
            {
                MapEntityHUDUpgradeSlot slot = Instantiate(_slotPrefab, _upgradesParent.transform);
                slot.gameObject.SetActive(false);
                _slots.Add(slot);
            }
        }

        /// <summary>
        /// Hides every pooled slot, then shows the first maxLevel slots, filling those at or below
        /// the current level. For example, Level 2 with maxLevel 3 gives two filled slots and one
        /// empty one. When isLevelUp is true, the slot at the current level plays its fill
        /// animation.
        /// </summary>
        private void SetLevel(bool isLevelUp)
        {
            if (_entity.TryGetComponent(out ILevelComponent levelComponent))
            {
                _upgradesParent.SetActive(true);
                for (int i = 0; i < _slots.Count; i++)
                {
                    _slots[i].gameObject.SetActive(false);
                }
                
                int maxLevel = GetMaxLevel(levelComponent);
                GenerateUpgradeSlots(maxLevel);

                for (var i = 0; i < Mathf.Min(maxLevel, _slots.Count); i++)
                {
                    MapEntityHUDUpgradeSlot slot = _slots[i];
                    slot.gameObject.SetActive(true);
                    slot.SetFilled(levelComponent.Level >= i + 1);
                    
                    if (isLevelUp && levelComponent.Level == i + 1)
                    {
                        _slots[i].FilledSlotAnimation();
                    }
                }

                // The row stays hidden when the pool holds one slot or none.
                if (_slots.Count <= 1)
                {
                    _upgradesParent.SetActive(false);
                }
            }
            else
            {
                _upgradesParent.SetActive(false);
            }
        }

        /// <summary>
        /// An unclaimed entity, or one with no claimable component, uses the component's MaxLevel.
        /// For a claimed one, the first level banned for the owning team caps the result one below
        /// it. For example, with MaxLevel 3 and level 3 banned, the result is 2; if level 1 is
        /// banned, it is 0.
        /// </summary>
        private int GetMaxLevel(ILevelComponent levelComponent)
        {
            IClaimableComponent claimable = _entity.GetComponent<IClaimableComponent>();
            if (claimable == null)
            {
                return levelComponent.MaxLevel;   
            }

            if (claimable.ClaimedTeamId < 0)
            {
                return levelComponent.MaxLevel;
            }

            IMapEntityBlueprint entityBlueprint = _adventureFacade.MapEntities.GetBlueprint(_entity.BlueprintId);
            for (int i = 1; i <= levelComponent.MaxLevel; i++)
            {
                if (_adventureFacade.Teams.IsBanned(claimable.ClaimedTeamId, entityBlueprint, i))
                {
                    return i - 1;
                }
            }

            return levelComponent.MaxLevel;
        }

        /// <summary>
        /// Each state is checked in turn, and later blocks overwrite the text and icon of earlier
        /// ones. So an entity that is both razed and pillaged shows the pillaged text and icon. The
        /// income tooltip is active only when the entity is occupied.
        /// </summary>
        private void SetupSiegeContent()
        {
            IClaimableComponent claimable = _entity.GetComponent<IClaimableComponent>();
            // With no claimable component, the null-conditional comparisons all come out false, so
            // only pillaging can turn the siege content on.
            bool isRazed = claimable?.Status == MapEntityClaimState.Razed;
            bool isOccupied = claimable?.Status == MapEntityClaimState.Occupied;
            bool isConverted = claimable?.Status == MapEntityClaimState.Converted;
            bool isPillaged = _entity.GetIsPillaged();

            _siegeStateDescriptionContainer.SetActive(isRazed || isOccupied || isConverted || isPillaged);
            _siegeIconContainer.SetActive(isRazed || isOccupied || isConverted || isPillaged);
            _siegeTooltipImage.Active = isOccupied;
            // Clears details left from an earlier entity; only the occupied branch fills them in
            // again.
            _siegeTooltipImage.SetDetails(null);

            if (isConverted)
            {
                _siegeStateDescription.Text = _localization.GetText("Adventure/MapEntityHUD/Convert");
                _siegeIcon.sprite = _siegeIconConvert;
                _townStatusController.SetMapEntity(_entity);
                _townStatusController.gameObject.SetActive(true);
            }

            if (isRazed)
            {
                _siegeStateDescription.Text = _localization.GetText("Adventure/MapEntityHUD/Raze");
                _siegeIcon.sprite = _siegeIconRazed;
                _townStatusController.SetMapEntity(_entity);
                _townStatusController.gameObject.SetActive(true);
            }

            if (isOccupied)
            {
                _siegeStateDescription.Text = _localization.GetText("Adventure/MapEntityHUD/Occupied");
                _siegeIcon.sprite = _siegeIconOccupy;
                int faction = _adventureFacade.Teams.Get(claimable.ClaimedTeamId).FactionIndex;
                string occupiedIncomeText = _localization.GetOccupiedIncomeText(_entity, faction, _bacteriaLookup);
                _siegeTooltipImage.SetDetails(new PlainTextDetails
                {
                    Text = occupiedIncomeText
                });
            }

            if (isPillaged)
            {
                _siegeStateDescription.Text = _localization.GetText("Adventure/MapEntityHUD/Pillaged");
                _siegeIcon.sprite = _siegeIconPillage;
            }
            
            // The generic description is shown only when no siege description is active.
            _description.gameObject.SetActive(!_siegeStateDescriptionContainer.activeSelf);
        }

        /// <summary>
        /// Returns a localization key rather than a flag. The entity's own custom name key is used
        /// first and the parent entity's key after it; Show treats an empty result as no custom
        /// name.
        /// </summary>
        private string HasCustomName()
        {
            string customNameKey = String.Empty;
            if (_entity.TryGetCustomNameKey(out customNameKey))
            {
                return customNameKey;
            }

            IMapEntity parentEntity = _adventureFacade.MapEntities.GetParentEntity(_entity);
            if (parentEntity != null)
            {
                parentEntity.TryGetCustomNameKey(out customNameKey);
            }

            return customNameKey;
        }

        /// <summary>
        /// A click outside is also ignored while an action button is waiting for confirmation, so a
        /// confirm step does not close the menu.
        /// </summary>
        private void HandleClickedOutside()
        {
            // Ignore this upon transitioning from another menu or screen because these events can persist and will not have a fast enough turn around.
            if (!_actions.IsWaitingForConfirm && !_hackIgnoreClickedOutsideUntilNextHeldEnd)
            {
                Hide();
            }
        }

        /// <summary>
        /// Runs before every canvas render, so the menu stays over the entity while the camera
        /// moves.
        /// </summary>
        private void HandleRenderCanvas()
        {
            if (_topContainer.gameObject.activeSelf)
            {
                Vector3 position = _cameraLookup.GetBrainCamera().WorldToScreenPoint(_targetPosition);
                _topContainer.position = position;
            }
        }
        // Hack to avoid the mouse click from one screen being the same ones from the other screen after re registering the buttons
        // The callback on this screen happens on the next frame while the other part of the code assigns them same frame
        // Performance wise this is not really an expensive hack and it doesn't hurt the flow it only adds a few more checks,
        // since what we check for is simple, and when this is called the screen is already transitioned.
        private void HandleScreenPrimaryInputEnd()
        {
            _hackIgnoreClickedOutsideUntilNextHeldEnd = false;
        }
    }
}
