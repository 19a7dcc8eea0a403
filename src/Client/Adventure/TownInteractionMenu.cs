/*
 * Runs the town troop menu that a commander opens at a recruitment building, with a landing page
 * that leads to a purchase or an upgrade submenu and a back button that returns to it. Show
 * records the pool and commander, fills the header, background, defence panels and landing page,
 * pushes a selection layer and returns an Async that stays pending until Close completes it.
 * Permanent event handlers are attached in Initialize and removed in OnDestroy. Claim and round
 * events are attached on each Show and removed on each Close. Storing a local commander, a trade,
 * gamepad troop management, cancel or the close button all end in Close.
 */
using System;
using InputActions = SongsOfConquest.Client.InputManagement.InputActions;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Troops;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Troops.ReadOnlyData;

namespace SongsOfConquest.Client.Adventure
{
    public class TownInteractionMenu : AdventureMenuBackground
    {
        [Header("Town interaction settings")]
        [SerializeField] private WielderInteractHeader _wielderInteractHeader;
        [SerializeField] private UISelectionLayer _selectionLayer;

        [SerializeField] private UIButton _backToTopButton;
        [SerializeField] private AdventureMenuBackgroundImage _menuBackgroundImage;
        [SerializeField] private UIButton _tutorialButton;

        [FormerlySerializedAs("_landingPageConteiner")]
        [Header("Town presentation")]
        [SerializeField] private GameObject _landingPageContainer;
        [SerializeField] private UITextMesh _buildingName;

        [Header("Purchase troops")]
        [SerializeField] private UIButton _purchaseTroopsButton;
        [SerializeField] private PurchaseTroopPreview _purchaseTroopPreview;
        [SerializeField] private PurchaseTroopsSubMenu _purchaseTroopsSubMenu;
        [SerializeField] private UITextMesh _purchaseTroopsDescriptionText;

        [SerializeField] private UIImage _purchaseButtonShadow;

        [Header("Upgrade")]
        [SerializeField] private UIButton _upgradeTroopsButton;
        [SerializeField] private UpgradeTroopsSubMenu _upgradeTroopsSubMenu;
        [SerializeField] private GameObject _upgradesAvailableIndicator;
        [SerializeField] private UITextMesh _upgradesAvailableNumber;
        [SerializeField] private UITextMesh _upgraderTroopsDescriptionText;
        [SerializeField] private UIImage _upgradeButtonShadow;

        [Header("Defence")]
        [SerializeField] private TownInteractDefencePanel _defencePanelTroops;
        [SerializeField] private DefencePanelWielder _defencePanelWielder;

        [Inject] private ISoundManager _soundManager;
        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IUISelectionLayerStack _selectionLayerStack;
        [Inject] private IHUDActionSignals _hudActionSignals;
        [Inject] private ITutorialManager _tutorialManager;

        private IRecruitmentPoolComponent _recruitmentPool;
        /// <summary>
        /// Id of the commander who opened the menu; it is passed to both submenus and used to read
        /// the team faction for the preview and background.
        /// </summary>
        private int _interactingCommanderId;
        /// <summary>
        /// Pending while the menu is open. Close completes it and sets it to null, so a later Close
        /// skips completion.
        /// </summary>
        private Async _async;
        /// <summary>
        /// Cached from the pool in Show so that ShowTopLevel can reopen the defence panel on each
        /// return to the landing page.
        /// </summary>
        private IMapEntity _mapEntity;
        /// <summary>
        /// Zenject calls this after injection. It wires handlers that stay attached for the
        /// object's whole life; OnDestroy removes the same set.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _backToTopButton.OnClicked += HandleBackClicked;
            _purchaseTroopsButton.OnClicked += HandlePurchaseClicked;
            _upgradeTroopsButton.OnClicked += HandleUpgradeClicked;
            _tutorialButton.OnClicked += HandleTutorialClicked;

            _adventureFacade.Commands.OnCommanderStoredInBuilding += HandleStoredWielder;
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding += HandleEjectWielder;
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopUpdated;
            _defencePanelTroops.OnShowGamepadTroopManagement += HandleOnShowGamepadTroopManagement;
            _defencePanelWielder.OnShowGamepadTroopManagement += HandleOnShowGamepadTroopManagement;
            _wielderInteractHeader.OnCloseButtonClicked += HandleCloseClicked;

            _hudActionSignals.OnTradeInitiated += HandleTradeInitiated;
        }

        public Async Show(IRecruitmentPoolComponent recruitmentPool, int interactorId)
        {
            // Reopening while the previous Async is still pending only logs a warning; execution
            // continues and _async is overwritten below.
            if (_async != null && !_async.IsCompleted)
            {
                Debug.LogWarning("Town interaction was opened twice. Pls fix this");
            }

            _async = new Async();

            _interactingCommanderId = interactorId;
            _recruitmentPool = recruitmentPool;
            // Must be set before ShowTopLevel, which passes _mapEntity to the defence panel.
            _mapEntity = _recruitmentPool.MapEntity;

            _buildingName.Text = _localizationHandler.GetText(recruitmentPool.MapEntity.NameKey);
            _wielderInteractHeader.Setup(
                _adventureFacade.Commanders.Get(_interactingCommanderId),
                recruitmentPool.MapEntity,
                true);


            // Runs before ShowTopLevel, whose UpdateUpgradableView reads NumOfUpgradesAvailable
            // from this submenu.
            _upgradeTroopsSubMenu.InitValues(
                _recruitmentPool,
                _interactingCommanderId,
                TroopParentType.Commander);
            
            ShowTopLevel();
            AnimateEntry(true, true);

            // These two subscriptions exist only while the menu is open; Close removes them, so
            // each Show/Close pair leaves no extra handlers behind.
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
            _adventureFacade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;

            // Slashes are stripped so the name key can form part of an event name: a key "X/Y"
            // posts "Adventure_PurchaseTroopsOpen_XY".
            var cleanedBuildingName = _recruitmentPool.MapEntity.NameKey.Replace("/", "");
            _soundManager.PostEvent("Adventure_PurchaseTroopsOpen_" + cleanedBuildingName);

            var mapEntity = _recruitmentPool.MapEntity;
            var teamId = _adventureFacade.Commanders.Get(_interactingCommanderId).TeamFactionIndex;
            _purchaseTroopPreview.SetupTroopPreview(teamId);
            _menuBackgroundImage.SetupImage(teamId);

            RegisterTopLevelBindings();

            // The purchase button gets focus by default when the layer is pushed on the next line.
            _selectionLayer.DefaultSelectable = _purchaseTroopsButton.GetSelectable();

            _selectionLayerStack.Push(_selectionLayer);

            // The full defence panels are shown only when the building can store commanders or
            // troops. ShowTopLevel above has already called Show on the troop panel without this
            // check.
            if (mapEntity.HasComponent<ICommanderStorageComponent>() || mapEntity.HasComponent<ITroopStorageComponent>())
            {
                _defencePanelTroops.Show(mapEntity, TroopParentType.Commander);
                _defencePanelWielder.Show(mapEntity, TroopParentType.Commander, interactorId);
            }

            _tutorialButton.gameObject.SetActive(_tutorialManager.TutorialsEnabled);

            return _async;
        }

        /// <summary>
        /// Returns to the landing page. Removing the TownRecruitmentPage bindings leaves only the
        /// PopUpMenu ones from RegisterTopLevelBindings active. Both counts are refreshed here, so
        /// a purchase made in a submenu is reflected on return.
        /// </summary>
        private void ShowTopLevel()
        {
            _inputManager.Unregister(this, InputLevel.TownRecruitmentPage);

            // The back button is hidden at top level, so its gamepad cancel icon is cleared;
            // RegisterSubLevelBindings sets it again.
            _backToTopButton.SetInputIcon(null);
            _backToTopButton.gameObject.SetActive(false);
            _purchaseTroopsButton.gameObject.SetActive(true);
            _upgradeTroopsButton.gameObject.SetActive(true);
            _landingPageContainer.SetActive(true);
            _purchaseTroopsSubMenu.gameObject.SetActive(false);
            _upgradeTroopsSubMenu.gameObject.SetActive(false);

            UpdateUpgradableView();
            UpdatePurchaseView();

            _defencePanelTroops.Show(_mapEntity, TroopParentType.Commander);
        }

        /// <summary>
        /// Adds bindings only in gamepad mode: Cancel closes the whole menu, and the tutorial
        /// action is added only when tutorials are enabled. The mode is read once, when Show runs.
        /// </summary>
        private void RegisterTopLevelBindings()
        {
            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                _inputManager.AddInputCallback(InputLevel.PopUpMenu, InputActions.UI.Cancel, HandleUICancel);

                if (_tutorialManager.TutorialsEnabled)
                {
                    _inputManager.AddInputCallback(InputLevel.PopUpMenu, InputActions.Gamepad.Tutorial,
                        HandleTutorialClicked);
                }

            }
        }

        /// <summary>
        /// Bound at the TownRecruitmentPage level so ShowTopLevel can remove them together.
        /// ExitMenu goes back in every input mode, while Cancel goes back only on gamepad. At top
        /// level, Cancel instead closes the menu through HandleUICancel.
        /// </summary>
        private void RegisterSubLevelBindings()
        {
            _inputManager.AddInputCallback(InputLevel.TownRecruitmentPage, InputActions.UI.ExitMenu, HandleBackClicked);

            if (_inputManager.CurrentInputMode == InputMode.GamePad)
            {
                _inputManager.AddInputCallback(InputLevel.TownRecruitmentPage, InputActions.UI.Cancel, HandleBackClicked);
                if (_tutorialManager.TutorialsEnabled)
                {
                    _inputManager.AddInputCallback(InputLevel.TownRecruitmentPage, InputActions.Gamepad.Tutorial,
                        HandleTutorialClicked);
                }

                _backToTopButton.SetInputIcon(InputActions.UI.Cancel);
            }
        }

        private void UpdatePurchaseView()
        {
            // The button stays enabled unless all four hold: the pool is a town pool, the mode is
            // TeamsAdvanced, the map does not show the full roster, and the pool has zero entries.
            // A town pool with 3 entries in TeamsAdvanced is therefore still enabled.
            if (!(_recruitmentPool is ITownRecruitmentPoolComponent) 
                || _adventureFacade.Level.StartInfo.Mode != AdventureGameMode.TeamsAdvanced ||
                (_adventureFacade.Level.GetMap().Metadata.ShowFullTroopRosterInTowns || _recruitmentPool.AllEntries.Length > 0))
            {
                _purchaseTroopsDescriptionText.Text = _localizationHandler.GetText("Adventure/TroopInteraction/DraftTroops/Description").Sand();
                _purchaseTroopsButton.Interactable = true;
                _purchaseButtonShadow.Active = true;
            }
            else
            {
                _purchaseTroopsDescriptionText.Text = _localizationHandler.GetText("Adventure/TroopInteraction/DraftTroops/DescriptionNoTroops").WarmStone();
                _purchaseTroopsButton.Interactable = false;
                _purchaseButtonShadow.Active = false;
            }

        }

        /// <summary>
        /// The badge, description, button and shadow all follow NumOfUpgradesAvailable. For
        /// example, 2 shows the badge with "2" and enables the button, while 0 hides the badge and
        /// disables the button.
        /// </summary>
        private void UpdateUpgradableView()
        {
            var numOfUpgrades = _upgradeTroopsSubMenu.NumOfUpgradesAvailable;

            if (numOfUpgrades > 0)
            {
                _upgradesAvailableIndicator.SetActive(true);
                _upgradesAvailableNumber.Text = numOfUpgrades.ToString();
                _upgraderTroopsDescriptionText.Text = _localizationHandler.GetText("Adventure/TroopInteraction/UpgradableTroops").Sand();
                _upgradeTroopsButton.Interactable = true;
                _upgradeButtonShadow.Active = true;
            }
            else
            {
                _upgradesAvailableIndicator.SetActive(false);
                // The number text is reset to "0" even though the badge holding it is hidden.
                _upgradesAvailableNumber.Text = "0";
                _upgraderTroopsDescriptionText.Text = _localizationHandler.GetText("Adventure/TroopInteraction/NoUpgradableTroops").WarmStone();
                _upgradeTroopsButton.Interactable = false;
                _upgradeButtonShadow.Active = false;
            }
        }

        private void HandleBackClicked()
        {
            ShowTopLevel();
        }

        /// <summary>
        /// Unlike HandleUpgradeClicked, this does not hide the upgrade submenu, because the upgrade
        /// button is only reachable from the landing page, where ShowTopLevel has already hidden
        /// it.
        /// </summary>
        private void HandlePurchaseClicked()
        {
            RegisterSubLevelBindings();
            _backToTopButton.gameObject.SetActive(true);
            _purchaseTroopsSubMenu.Show(_recruitmentPool, _interactingCommanderId, TroopParentType.Commander);
            _purchaseTroopsButton.gameObject.SetActive(false);
            _upgradeTroopsButton.gameObject.SetActive(false);
            _landingPageContainer.SetActive(false);
        }

        private void HandleUpgradeClicked()
        {
            RegisterSubLevelBindings();
            _backToTopButton.gameObject.SetActive(true);
            _purchaseTroopsButton.gameObject.SetActive(false);
            _upgradeTroopsButton.gameObject.SetActive(false);
            _landingPageContainer.SetActive(false);
            _purchaseTroopsSubMenu.gameObject.SetActive(false);

            _upgradeTroopsSubMenu.Show(_recruitmentPool, _interactingCommanderId, TroopParentType.Commander);
        }

        /// <summary>
        /// When the local team in control is in battle at a round update, the menu closes without
        /// its close action but with the close sound.
        /// </summary>
        private void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
        {
            var teamTurnData = _adventureFacade.Teams.GetTurnData(_adventureFacade.Teams.LocalTeamInControlId);

            if (teamTurnData.IsCurrentlyInBattle)
            {
                Close(false, true);
            }
        }

        /// <summary>
        /// Closes when the claimed entity's previous owner was the local team. The payload is not
        /// compared with this menu's building, so any such claim closes it.
        /// </summary>
        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload claimedPayload)
        {
            if (claimedPayload.PreviousOwnerTeamId == _adventureFacade.Teams.LocalTeamInControlId)
            {
                Close(false, true);
            }
        }

        private void HandleTutorialClicked()
        {
            _tutorialManager.ShowTutorial(TutorialType.Troop_PurchaseMenu, true);
        }

        /// <summary>
        /// Mirrors Initialize's subscriptions. The Show-time subscriptions and the selection layer
        /// are handled by the silent Close at the end.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            _adventureFacade.Commands.OnCommanderStoredInBuilding -= HandleStoredWielder;
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding -= HandleEjectWielder;
            _hudActionSignals.OnTradeInitiated -= HandleTradeInitiated;
            _defencePanelTroops.OnShowGamepadTroopManagement -= HandleOnShowGamepadTroopManagement;
            _defencePanelWielder.OnShowGamepadTroopManagement -= HandleOnShowGamepadTroopManagement;
            _wielderInteractHeader.OnCloseButtonClicked -= HandleCloseClicked;

            _backToTopButton.OnClicked -= HandleBackClicked;
            _purchaseTroopsButton.OnClicked -= HandlePurchaseClicked;
            _upgradeTroopsButton.OnClicked -= HandleUpgradeClicked;
            _tutorialButton.OnClicked -= HandleTutorialClicked;

            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopUpdated;

            Close(false, false);
        }
        /// <summary>
        /// Only the upgrade count is refreshed on troop changes. The purchase view is refreshed
        /// when ShowTopLevel runs.
        /// </summary>
        private void HandleTroopUpdated(OnTroopsUpdatedPayload payload)
        {
            UpdateUpgradableView();
        }

        private void HandleEjectWielder(int commanderId, int buildingId)
        {
        }
        private void HandleCloseClicked()
        {
            Close();
        }

        /// <summary>
        /// Closes when any commander of the local team is stored. The building id is not compared
        /// with this menu's building.
        /// </summary>
        private void HandleStoredWielder(int commanderId, int buildingId)
        {
            if (_adventureFacade.Commanders.Get(commanderId).TeamId == _adventureFacade.Teams.LocalTeamInControlId)
            {
                Close();
            }


        }
        private void HandleTradeInitiated(TradeInitiatedPayload payload)
        {
            Close();
        }

        private void HandleOnShowGamepadTroopManagement()
        {
            Close();
        }
        private void HandleUICancel()
        {
            Close();
        }

        /// <summary>
        /// Each step is guarded or repeatable, so Close can run more than once, for example from a
        /// handler and then from OnDestroy. The layer is popped only if it is still on the stack,
        /// and the Async is completed only once.
        /// </summary>
        public override void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            if (_selectionLayerStack.IsLayerOnStack(_selectionLayer))
                _selectionLayerStack.Pop(_selectionLayer);

            if (playCloseSound)
            {
                _soundManager.PostEvent("Adventure_TroopsMenu_Close");

            }

            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
            _adventureFacade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;

            // Completing the Async resumes whatever awaited Show. Setting it to null keeps a
            // warning from firing on the next Show.
            if (_async != null)
            {
                _async.Complete();
                _async = null;
            }

            base.Close(triggerCloseAction, playCloseSound);
        }
    }
}
