/*
 * Shows a defence and troop menu for one map entity as a modal that the caller follows through the
 * Async returned by Show, which Hide completes. Show fills the titles, reads the entity's
 * recruitment pool, listens for round and claim events, slides the panel in, pushes a selection
 * layer and opens the top level. From there the purchase and upgrade buttons swap in a sub-menu,
 * and back, exit or cancel input returns to the top level. Each page switch clears this object's
 * input callbacks before binding its own. Close, the blocker, battle start, losing the entity, a
 * commander ejection or the gamepad troop panel all end in Hide, which undoes the subscriptions
 * and the layer.
 */
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class DefenceMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _closeButton = null;
        [SerializeField] private UIButton _tutorialButton = null;
        [SerializeField] private UIButton _uiBlocker = null;
        [SerializeField] private CanvasGroup _topCanvasGroup;
        [SerializeField] private RectTransform _tweeningTransform;
        [SerializeField] private UITextMesh _mainTitle = null;
        [SerializeField] private UITextMesh _subTitle = null;
        [SerializeField] private GameObject _subPageHeader = null;
        [SerializeField] private UITextMesh _subPageHeaderText = null;
        [SerializeField] private CanvasGroup _backButtonCanvasGroup;
        [SerializeField] private UISelectionLayer _selectionLayer = null;
        [SerializeField] private DefencePanel _defencePanel = null;
        [Header("SubMenus")]
        [SerializeField] private PurchaseTroopsSubMenu _purchaseTroopsSubMenu = null;
        [SerializeField] private UpgradeTroopsSubMenu _upgradeTroopsSubMenu = null;
        [Header("Buttons")]
        [SerializeField] private UIButton _purchaseTroopsButton = null;
        [SerializeField] private UIButton _upgradeTroopsButton = null;
        [SerializeField] private UIButton _backButton = null;
        [Header("Banner")]
        [SerializeField] private CanvasGroup _bannerHolder = null;
        [SerializeField] private float _bannerAnimDuration;

        [Inject] private readonly UnityInputManager _inputManager = null;
        [Inject] private readonly ILocalizationHandler _localizationHandler = null;
        [Inject] private readonly ISoundManager _soundManager = null;
        [Inject] readonly IClientAdventureFacade _adventureFacade = null;
        [Inject] private readonly IUISelectionLayerStack _selectionLayerStack = null;
        [Inject] private readonly IClientSettings _clientSettings = null;
        [Inject] private readonly ITutorialManager _tutorialManager;

        /// <summary>
        /// Set only between Show and Hide. Awake and HandleEject use null here to mean the menu is
        /// not open.
        /// </summary>
        private Async _async = null;

        private IMapEntity _mapEntity = null;
        /// <summary>
        /// Read from the entity in Show and handed to both sub-menus.
        /// </summary>
        private IRecruitmentPoolComponent _recruitmentPool;

        #region SETUP
        private void Awake()
        {
            _closeButton.OnClicked += Hide;
            _tutorialButton.OnClicked += HandleTutorialClicked;
            _uiBlocker.OnClicked += Hide;
            _purchaseTroopsButton.OnClicked += HandlePurchaseTroopsClicked;
            _upgradeTroopsButton.OnClicked += HandleUpgradeTroopsClicked;
            _defencePanel.OnShowGamepadTroopManagement += HandleOnShowGamepadTroops;
            _backButton.OnClicked += ShowTopLevel;

            // Unlike the round and claim events, this one stays subscribed for the object's whole
            // life, so HandleEject must check whether the menu is open.
            _adventureFacade.Commands.OnCommanderEjectedFromBuilding += HandleEject;

            // Show activates the object through AnimateEntry, which runs Awake on first activation
            // with _async already set, so the menu stays visible. Without a Show first, the object
            // starts hidden.
            if (_async == null)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            _closeButton.OnClicked -= Hide;
            _tutorialButton.OnClicked -= HandleTutorialClicked;
            _uiBlocker.OnClicked -= Hide;
            _purchaseTroopsButton.OnClicked -= HandlePurchaseTroopsClicked;
            _upgradeTroopsButton.OnClicked -= HandleUpgradeTroopsClicked;
            _defencePanel.OnShowGamepadTroopManagement -= HandleOnShowGamepadTroops;
            _backButton.OnClicked -= ShowTopLevel;

            _adventureFacade.Commands.OnCommanderEjectedFromBuilding -= HandleEject;
        }
        #endregion

        #region SHOW
        public Async Show(IMapEntity mapEntity)
        {
            // A new Async is created for each opening. Hide completes it and clears it.
            _async = new Async();
            _mapEntity = mapEntity;
            _mainTitle.Text = _localizationHandler.GetText(_mapEntity.NameKey);
            // The subtitle uses the entity's custom name key if it has one, and otherwise repeats
            // the main title's key.
            _subTitle.Text = _localizationHandler.GetText(_mapEntity.TryGetCustomNameKey(out string customNameKey) ? customNameKey : _mapEntity.NameKey);
            // These two subscriptions last only while the menu is open. Hide removes them.
            _adventureFacade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
            _mapEntity.TryGetComponent(out _recruitmentPool);

            // AnimateEntry activates the object, so ShowTopLevel and the later calls act on a live
            // menu.
            AnimateEntry();
            ShowTopLevel();

            // The upgrade sub-menu gets its pool and owner now, though it is only shown from
            // HandleUpgradeTroopsClicked.
            _upgradeTroopsSubMenu.InitValues(_recruitmentPool, _mapEntity.Id, TroopParentType.MapEntity);

            // Hide pops this layer only if it is still on the stack.
            _selectionLayerStack.Push(_selectionLayer);
            
            _soundManager.PostEvent("Adventure_TroopsMenu_Open");
            
            _tutorialButton.gameObject.SetActive(_tutorialManager.TutorialsEnabled);

            return _async;
        }

        private void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
        {
            // Closes the menu once the local team in control is in a battle.
            ITurnData turnData = _adventureFacade.Teams.GetTurnData(_adventureFacade.Teams.LocalTeamInControlId);
            if (turnData.IsCurrentlyInBattle)
            {
                Hide();
            }
        }

        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload claimedPayload)
        {
            // Closes the menu when the entity is claimed away from the local team.
            if (claimedPayload.PreviousOwnerTeamId == _adventureFacade.Teams.LocalTeamInControlId)
            {
                Hide();
            }
        }
        #endregion

        private void HandleTutorialClicked()
        {
            _tutorialManager.ShowTutorial(TutorialType.Tutorial_TroopManagement, true);
        }
        private void AnimateEntry()
        {
            // Kills running tweens so a fade left over from an earlier open or hide does not fight
            // the new entry animation.
            _topCanvasGroup.DOKill();
            _tweeningTransform.DOKill();
            _bannerHolder.DOKill();
            
            gameObject.SetActive(true);
            _topCanvasGroup.alpha = 0f;
            _topCanvasGroup.DOFade(1, 0.2f);

            // Drops the panel by 15% of screen height, for example 162 units on a 1080-pixel
            // screen. It then slides up over 0.2 s to an anchored Y of 0 for Touch UI size or -100
            // otherwise.
            _tweeningTransform.localPosition += Vector3.down * Screen.height * 0.15f;
            _tweeningTransform.DOAnchorPosY(_clientSettings.UISize == UISize.Touch ? 0f : -100f, 0.2f).SetEase(Ease.OutCubic);
            _bannerHolder.DOFade(1f, _bannerAnimDuration);
        }
        
        private void ShowTopLevel()
        {
            // Clearing this object's callbacks first removes the sub-menu bindings, where exit
            // meant "back", before exit is bound to close.
            _inputManager.Unregister(this);
            _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.ExitMenu, Hide);
            
            // With a gamepad there is no close button. Cancel closes instead, and the tutorial
            // action is bound only when tutorials are enabled.
            _closeButton.gameObject.SetActive(_inputManager.CurrentInputMode != InputMode.Gamepad);
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.Cancel, Hide);
                if (_tutorialManager.TutorialsEnabled)
                {
                    _inputManager.AddInputCallback(InputLevel.UI, InputActions.Gamepad.Tutorial, HandleTutorialClicked);
                }
            }

            // The back button fades out and is deactivated only once the fade ends.
            _backButtonCanvasGroup.DOFade(0, _bannerAnimDuration).OnComplete(() => { _backButton.gameObject.SetActive(false); });
            
            _defencePanel.gameObject.SetActive(true);
            _purchaseTroopsSubMenu.gameObject.SetActive(false);
            _upgradeTroopsSubMenu.gameObject.SetActive(false);
            _subPageHeader.SetActive(false);
            _defencePanel.Show(_mapEntity);
            _bannerHolder.DOKill();
            // The banner shows on the top level and fades out on the sub-menus.
            _bannerHolder.DOFade(1f, _bannerAnimDuration);
        }

        private void HandleUpgradeTroopsClicked()
        {
            _inputManager.Unregister(this);
            // In a sub-menu, exit, and Cancel on a gamepad, return to the top level rather than
            // closing the whole menu.
            _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.ExitMenu, ShowTopLevel);
            
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.Cancel, ShowTopLevel);
                // The back button shows the Cancel input icon so gamepad players see which button
                // returns.
                _backButton.SetInputIcon(InputActions.UI.Cancel);
            }
            _backButton.gameObject.SetActive(true);
            _backButtonCanvasGroup.DOFade(1, _bannerAnimDuration);

            _defencePanel.gameObject.SetActive(false);
            _upgradeTroopsSubMenu.gameObject.SetActive(true);

            // The header text tells the upgrade page apart from the purchase page, which shares
            // the same header object.
            _subPageHeaderText.Text = _localizationHandler.GetText("Adventure/TroopManagementMenu/UpgradeDefendingTroops");
            _subPageHeader.SetActive(true);
            _upgradeTroopsSubMenu.Show(_recruitmentPool, _mapEntity.Id, TroopParentType.MapEntity);
            _bannerHolder.DOKill();
            _bannerHolder.DOFade(0f, _bannerAnimDuration);
        }

        private void HandlePurchaseTroopsClicked()
        {
            _inputManager.Unregister(this);
            // Same input rebinding as the upgrade page: exit and gamepad Cancel lead back to
            // ShowTopLevel.
            _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.ExitMenu, ShowTopLevel);
            
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.Cancel, ShowTopLevel);
                _backButton.SetInputIcon(InputActions.UI.Cancel);
            }
            _backButton.gameObject.SetActive(true);
            _backButtonCanvasGroup.DOFade(1, _bannerAnimDuration);
            
            _defencePanel.gameObject.SetActive(false);
            _purchaseTroopsSubMenu.gameObject.SetActive(true);
            
            _subPageHeaderText.Text = _localizationHandler.GetText("Adventure/TroopManagementMenu/DraftDefendingTroops");
            _subPageHeader.SetActive(true);
            // The owner id comes from the pool's own map entity here, while the upgrade page uses
            // _mapEntity.Id.
            _purchaseTroopsSubMenu.Show(_recruitmentPool, _recruitmentPool.MapEntity.Id, TroopParentType.MapEntity);
            _bannerHolder.DOKill();
            _bannerHolder.DOFade(0f, _bannerAnimDuration);
        }

        private void HandleOnShowGamepadTroops()
        {
            // Opening gamepad troop management from the defence panel closes this menu.
            Hide();
        }

        private void Hide()
        {
            // A parameterless overload so button and input events can close the menu with the
            // close sound.
            Hide(true);
        }

        private void HandleEject(int arg1, int arg2)
        {
            // The eject event also arrives while the menu is closed. Without this check Hide would
            // post the close sound and touch the UI needlessly.
            if (_async != null)
            {
                Hide();
            }
        }

        /// <summary>
        /// Can run more than once: the layer pop is guarded, and the Async is completed only when
        /// present.
        /// </summary>
        public void Hide(bool playSound = true)
        {
            _adventureFacade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
            if (_selectionLayerStack.IsLayerOnStack(_selectionLayer))
            {
                _selectionLayerStack.Pop(_selectionLayer);
            }
            
            // Drops every input callback this object registered, whichever page was open.
            _inputManager.Unregister(this);
            _purchaseTroopsSubMenu.gameObject.SetActive(false);
            _upgradeTroopsSubMenu.gameObject.SetActive(false);
            _bannerHolder.DOKill();
            _bannerHolder.DOFade(0f, _bannerAnimDuration);
            gameObject.SetActive(false);
            
            if (playSound)
            {
                _soundManager.PostEvent("Adventure_TroopsMenu_Close");
            }

            // Completing the Async lets the caller of Show go on. Clearing it makes later Hide
            // calls and HandleEject skip it.
            if (_async != null)
            {
                _async.Complete();
                _async = null;
            }
        }
    }
}
