/*
 * Runs the dwelling recruitment menu that a commander opens on the adventure map. Show stores the
 * recruitment pool and commander, sets up the header, pushes a selection layer, subscribes to
 * claim and round events and returns an Async that Close completes. The menu switches between a
 * top-level purchase view and an upgrade view, with ShowTopLevel and HandleUpgradeClicked toggling
 * which submenu and buttons are active. Close undoes what Show set up, and OnDestroy removes the
 * handlers added in Start and then calls Close silently.
 */
using System.Linq;
using System.Text;
using System;
using JetBrains.Annotations;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.UI.Feedback;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine.Pool;
using UnityEngine.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class DwellingInteractionMenu : AdventureMenuBackground
    {
        [SerializeField] WielderInteractHeader _wielderInteractHeader;
        
        [Header("Dwelling basic settings"), SerializeField] RectTransform _containerTransform;
        
        [SerializeField] UISelectionLayer _selectionLayer;
        [SerializeField] UIButton _backToTopButton;
        [SerializeField] UITextMesh _buildingName;
        [SerializeField] AdventureMenuBackgroundImage _menuBackgroundImage;
        
        [Header("Purchase troops"), SerializeField] PurchaseTroopsSubMenu _purchaseTroopsSubMenu;

        [Header("Upgrade"), SerializeField] UIButton _upgradeTroopsButton;
        [SerializeField] UpgradeTroopsSubMenu _upgradeTroopsSubMenu;
        [SerializeField] GameObject _upgradesAvailableIndicator;
        [SerializeField] UITextMesh _upgradesAvailableNumber;
        [SerializeField] UITextMesh _upgradeTroopsLabel;

        [Inject] ISoundManager _soundManager;
        [Inject] IClientAdventureFacade _adventureFacade;
        [Inject] ILocalizationHandler _localizationHandler;
        [Inject] IUISelectionLayerStack _selectionLayerStack;

        /// <summary>
        /// Set by each Show call and read by every later handler, so the handlers use the pool of
        /// the most recent Show.
        /// </summary>
        IRecruitmentPoolComponent _recruitmentPool;
        int _interactingCommanderId;

        /// <summary>
        /// Pending result of the current Show; Close completes it and sets it to null, so callers
        /// awaiting Show resume when the menu closes.
        /// </summary>
        [CanBeNull] Async _async;
        /// <summary>
        /// Captured in Start so that each resize starts from the designed size rather than from a
        /// size set by an earlier Show.
        /// </summary>
        Vector2 _originalContainerSize;

        protected override void Start()
        {
            base.Start();
            _backToTopButton.OnClicked += HandleBackClicked;
            _upgradeTroopsButton.OnClicked += HandleUpgradeClicked;
            _wielderInteractHeader.OnCloseButtonClicked += HandleCloseClicked;

            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopUpdated;

            // Read before any Show call, so the size stored here is the one set in the editor.
            _originalContainerSize = _containerTransform.sizeDelta;
        }

        public Async Show(IRecruitmentPoolComponent recruitmentPool, int commanderId)
        {
            if (_async != null && !_async.IsCompleted)
            {
                Debug.LogWarning("Dwelling interaction was opened twice. Pls fix this");
            }
            _async = new Async();
            
            _interactingCommanderId = commanderId;
            _recruitmentPool = recruitmentPool;
            // For example, a key "A/B" gives the sound event "Adventure_PurchaseTroopsOpen_AB"
            // further down.
            _buildingName.Text = _localizationHandler.GetText(recruitmentPool.MapEntity.NameKey);
            _wielderInteractHeader.Setup(_adventureFacade.Commanders.Get(_interactingCommanderId), recruitmentPool.MapEntity);
            if (_recruitmentPool.IsNeutral)
            {
                _wielderInteractHeader.ForceCustomName(_localizationHandler.GetText("Common/Neutral"), 16);
            }
            // Initialised here so that UpdateUpgradeButton, called from ShowTopLevel, can already
            // read NumOfUpgradesAvailable.
            _upgradeTroopsSubMenu.InitValues(_recruitmentPool, _interactingCommanderId, TroopParentType.Commander);

            _selectionLayerStack.Push(_selectionLayer);
            
            ShowTopLevel();
            AnimateEntry();
            // These handlers stay subscribed only while the menu is open; Close removes them.
            _adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
            _adventureFacade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;

            var assetName = _recruitmentPool.MapEntity.NameKey.Replace("/", "");
            _soundManager.PostEvent("Adventure_PurchaseTroopsOpen_" + assetName);
            
            _menuBackgroundImage.SetupImage(_adventureFacade.Commanders.Get(_interactingCommanderId).TeamFactionIndex);

            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.Cancel, HandleUICancel);
                _inputManager.AddInputCallback(InputLevel.Menu, InputActions.Gamepad.UIExtraButton1, HandleUpgradeClicked);
                // The pooled builder goes back to the pool when this scope ends, and clearing
                // Length drops any text left from its previous use.
                using var _ = GenericPool<StringBuilder>.Get(out var tempStringBuilder);
                tempStringBuilder.Length = 0;
                tempStringBuilder.Append(_localizationHandler.GetText("Adventure/TroopManagementMenu/Tabs/Upgrade"));
                tempStringBuilder.Append(' ');
                tempStringBuilder.Append(UIStringCache.GetInputActionTag(InputActions.Gamepad.UIExtraButton1));
                _upgradeTroopsLabel.SetText(tempStringBuilder);
            }
            return _async;
        }

        void ShowTopLevel()
        {
            // Drops the PopUp-level callbacks that HandleUpgradeClicked registered, so Cancel and
            // ExitMenu stop routing to HandleBackClicked.
            _inputManager.Unregister(this, InputLevel.PopUp);
            _backToTopButton.SetInputIcon(default);
            _backToTopButton.gameObject.SetActive(false);
            _purchaseTroopsSubMenu.gameObject.SetActive(true);
            _upgradeTroopsSubMenu.gameObject.SetActive(false);
            UpdateUpgradeButton();
            var entryCount = _purchaseTroopsSubMenu.Show(_recruitmentPool, _interactingCommanderId, TroopParentType.Commander);
            SetWindowSizeDependingOnEntryCount(entryCount);
        }

        void SetWindowSizeDependingOnEntryCount(int entryCount)
        {
            // fallback
            _containerTransform.sizeDelta = _originalContainerSize;

            // only do this for neutral
            if (!_recruitmentPool.IsNeutral) return;
            
            // For example, with 8 entries and a RowCount of 2 this gives 4 cells, which lies
            // inside the 3 to 5 clamp, so the x size becomes EntryWidth * 4 + 64.
            var cellCount = Mathf.CeilToInt(entryCount / _purchaseTroopsSubMenu.RowCount);
            var height = _purchaseTroopsSubMenu.EntryWidth * Mathf.Max(3, Mathf.Min(5, cellCount));
            // The value in height is used as the x size; the y size stays at the original when
            // there are two or more rows and drops to 63 percent of it for a single row.
            _containerTransform.sizeDelta = new Vector2(height + 64, _purchaseTroopsSubMenu.RowCount >= 2 ? _originalContainerSize.y : _originalContainerSize.y * 0.63f);
        }

        /// <summary>
        /// A troop counts as upgradable when its UpgradeType is lower than the one this pool offers
        /// for its faction and unit index.
        /// </summary>
        bool HasUpgradableTroops() => _adventureFacade.Troops.GetForCommander(_interactingCommanderId).Any(t => t.Reference.UpgradeType < _recruitmentPool.GetTroopUpgradeType(t.Reference.FactionIndex, t.Reference.UnitIndex));

        void HandleBackClicked() => ShowTopLevel();

        void HandleUpgradeClicked()
        {
            // Without this check the upgrade view could open with no troop to upgrade.
            if (!HasUpgradableTroops()) return;

            // Registered at PopUp level so that exit and cancel return to the purchase view rather
            // than closing the whole menu.
            _inputManager.AddInputCallback(InputLevel.PopUp, InputActions.UI.ExitMenu, HandleBackClicked);
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.PopUp, InputActions.UI.Cancel, HandleBackClicked);
                _backToTopButton.SetInputIcon(InputActions.UI.Cancel);
            }
            _backToTopButton.gameObject.SetActive(true);
            _upgradeTroopsButton.gameObject.SetActive(false);
            _purchaseTroopsSubMenu.gameObject.SetActive(false);
            _upgradesAvailableIndicator.SetActive(false);

            _upgradeTroopsSubMenu.Show(_recruitmentPool, _interactingCommanderId, TroopParentType.Commander);
        }

        void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
        {
            // Closes the menu once the local team in control is in a battle.
            if (_adventureFacade.Teams.GetTurnData(_adventureFacade.Teams.LocalTeamInControlId).IsCurrentlyInBattle)
            {
                Close();
            }
        }

        void HandleMapEntityClaimed(OnMapEntityClaimedPayload claimedPayload)
        {
            // Reacts to any claimed entity whose previous owner was the local team in control,
            // without comparing it to this dwelling.
            if (claimedPayload.PreviousOwnerTeamId == _adventureFacade.Teams.LocalTeamInControlId)
            {
                Close();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _wielderInteractHeader.OnCloseButtonClicked -= HandleCloseClicked;
            _backToTopButton.OnClicked -= HandleBackClicked;
            _upgradeTroopsButton.OnClicked -= HandleUpgradeClicked;

            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopUpdated;
            // Closes without a sound, so the selection layer is popped and a pending Async is
            // completed even when the object is destroyed while open.
            Close(false, false);
        }

        void HandleTroopUpdated(OnTroopsUpdatedPayload obj)
        {
            // The upgrade view hides the upgrade button, so the button and indicator are refreshed
            // only while the purchase view is showing.
            if (_purchaseTroopsSubMenu.gameObject.activeSelf) UpdateUpgradeButton();
        }

        void HandleCloseClicked() => Close();

        void UpdateUpgradeButton()
        {
            _upgradeTroopsButton.gameObject.SetActive(HasUpgradableTroops());
            _upgradesAvailableIndicator.SetActive(_upgradeTroopsSubMenu.NumOfUpgradesAvailable > 0);
            _upgradesAvailableNumber.Text = _upgradeTroopsSubMenu.NumOfUpgradesAvailable.ToString();
        }

        void HandleOnShowGamepadTroopManagement()
        {
            Close();
        }

        string HasCustomName(IMapEntity entity)
        {
            // Returns the entity's own custom name key if it has one; otherwise the parent's
            // lookup writes into key, and with no parent the first lookup's out value is returned.
            if (entity.TryGetCustomNameKey(out var key)) return key;

            var p = _adventureFacade.MapEntities.GetParentEntity(entity);
            p?.TryGetCustomNameKey(out key);
            return key;
        }

        void HandleUICancel()
        {
            Close();
        }

        public override void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            // Checked first so that a second Close, such as the one from OnDestroy after a normal
            // close, does not pop the layer again.
            if (_selectionLayerStack.IsLayerOnStack(_selectionLayer)) _selectionLayerStack.Pop(_selectionLayer);

            if (playCloseSound)
            {
                _soundManager.PostEvent("Adventure_TroopsMenu_Close");
            }
            _adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
            _adventureFacade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;

            // Clearing the field lets the next Show start without hitting its "opened twice"
            // warning.
            if (_async != null)
            {
                _async.Complete();
                _async = null;
            }
            
            base.Close(triggerCloseAction, playCloseSound);
        }
    }
}
