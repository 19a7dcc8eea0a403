/*
 * Runs the troop menu opened on a map entity's recruitment pool, either for a visiting commander
 * or for the entity itself. Show records the interactor and parent type, fills in the header and
 * names, picks a default tab and disables tabs based on the entity's components, subscribes to
 * troop updates, and returns an Async that completes when Close runs. Tab switches and troop
 * updates feed back into the purchase and upgrade tabs. The defence tab's store, eject and trade
 * events and the header's close button all end in Close, which clears both tabs, completes the
 * pending Async and unsubscribes from troop updates.
 */
using System;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class TroopManagementMenu : AdventureMenuBackground
    {
        [SerializeField]
        private UITabGroup _tabGroup;

        [FormerlySerializedAs("_purchaseTroopsMenu")]
        [SerializeField]
        private PurchaseTroopsTab _purchaseTroopsTab;
        
        [FormerlySerializedAs("_upgradeTroopsMenu")]
        [SerializeField]
        private UpgradeTroopsTab _upgradeTroopsTab;
        
        [FormerlySerializedAs("_defendMenu")]
        [SerializeField]
        private DefenceTab _defenceTab;

        [SerializeField]
        private WielderInteractHeader _wielderInteractHeader;
        
        [SerializeField]
        private UITextMesh _buildingName;
        [SerializeField]
        private UITextMesh _customName;
        
        [SerializeField]
        private GameObject _upgradesAvailableIndicator;
        [SerializeField]
        private UITextMesh _upgradesAvailableNumber;

        [Inject]
        private ISoundManager _soundManager;
        [Inject]
        private IClientAdventureFacade _adventureFacade;
        [Inject]
        private ILocalizationHandler _localizationHandler;
        [Inject]
        private ITutorialManager _tutorialManager;

        public Action<int, int> OnRequestTrade;
        
        private Async _async;
        private IRecruitmentPoolComponent _recruitmentPool;
        private int _interactorId;
        private TroopParentType _parentType;
        
        public Async Show(IRecruitmentPoolComponent recruitmentPool, int interactorId, TroopParentType troopParentType)
        {
            // A pending Async means the menu is already open. The same Async is handed back, so a
            // second caller waits on the open menu and its state is not reset.
            if (_async != null && !_async.IsCompleted)
            {
                Debug.LogWarning("Purchase Troop popup is already open");
                return _async;
            }
            
            _interactorId = interactorId;
            _parentType = troopParentType;
            
            _async = new Async();
            
            _recruitmentPool = recruitmentPool;
            
            _buildingName.Text = _localizationHandler.GetText(recruitmentPool.MapEntity.NameKey);

            // The custom name label is shown only when the lookup returns a key other than the
            // empty string.
            string customNameKey = HasCustomName(recruitmentPool.MapEntity);
            if (customNameKey != string.Empty)
            {
                _customName.gameObject.SetActive(true);
                _customName.Text = _localizationHandler.GetText(customNameKey);
            }
            else
            {
                _customName.gameObject.SetActive(false);
            }
            
            // Tab indices follow HandleSwitchedTab: 0 is purchase, 1 is upgrade and 2 is defence.
            // A commander opens on purchase with the wielder header shown. The entity on its own
            // opens on defence with no header.
            if (_parentType == TroopParentType.Commander)
            {
                _tabGroup.DefaultTab = 0;
                
                _wielderInteractHeader.gameObject.SetActive(true);
                
                _wielderInteractHeader.Setup(_adventureFacade.Commanders.Get(_interactorId));
            }
            else
            {
                _tabGroup.DefaultTab = 2;
                _wielderInteractHeader.gameObject.SetActive(false);
            }
            
            // Both entry flags are true only when a commander is the interactor.
            AnimateEntry(troopParentType == TroopParentType.Commander, troopParentType == TroopParentType.Commander);
            
            // Close removes this handler, and the open guard above keeps Show from adding it twice
            // while the menu is open.
            _adventureFacade.Commands.OnTroopsUpdated += HandleTroopsUpdated;

            // The event name is built from the name key with every slash removed. For example, key
            // "a/b" posts "Adventure_PurchaseTroopsOpen_ab".
            string soundId = _recruitmentPool.MapEntity.NameKey.Replace("/", "");
            _soundManager.PostEvent("Adventure_PurchaseTroopsOpen_" + soundId);

            IMapEntity entity = _recruitmentPool.MapEntity;

            // All tabs are re-enabled first, so tabs disabled during an earlier Show do not stay
            // disabled. The checks below then disable the tabs that do not apply.
            _tabGroup.ShowAllTabs();
            
            // A rally point pool keeps the purchase tab but disables the upgrade tab, and that
            // tab's Setup is skipped.
            if (entity.HasComponent<IRecruitmentPoolComponent>())
            {
                _purchaseTroopsTab.Setup(_recruitmentPool, _interactorId, _parentType);

                if (entity.HasComponent<IRallyPointRecruitmentPoolComponent>())
                {
                    _tabGroup.DisableTab(1);
                }
                else
                {
                    _upgradeTroopsTab.Setup(_recruitmentPool, _interactorId, _parentType);
                }
            }
            else
            {
                _tabGroup.DisableTab(0);
                _tabGroup.DisableTab(1);
            }

            // The defence tab stays enabled only when the entity can store commanders or troops,
            // and only then is the commander info tutorial requested.
            if (entity.HasComponent<ICommanderStorageComponent>() || entity.HasComponent<ITroopStorageComponent>())//buildings that can store and raining can atleast see this tab
            {
                _tutorialManager.ShowTutorial(TutorialType.commander_info_button);
            }
            else
            {   
                _tabGroup.DisableTab(2);
            }
            
            // This runs after the upgrade tab's Setup, so the count uses the pool and parent just
            // recorded.
            RefreshUpgradesAvailableIndicator();
            
            return _async;
        }

        /// <summary>
        /// The handlers added here are removed in OnDestroy, so each one is attached once for the
        /// component's lifetime.
        /// </summary>
        private void Start()
        {
            _tabGroup.OnSwitchedTab += HandleSwitchedTab;
            _defenceTab.OnStoredWielder += HandleStoredWielder;
            _defenceTab.OnEjectWielder += HandleEjectWielder;
            _defenceTab.OnTradeInitiated += HandleTradeInitiated;
            
            _wielderInteractHeader.OnCloseButtonClicked += HandleWielderCloseClicked;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _tabGroup.OnSwitchedTab -= HandleSwitchedTab;
            _defenceTab.OnStoredWielder -= HandleStoredWielder;
            _defenceTab.OnEjectWielder -= HandleEjectWielder;
            _defenceTab.OnTradeInitiated -= HandleTradeInitiated;
            
            _wielderInteractHeader.OnCloseButtonClicked -= HandleWielderCloseClicked;
            // Closing on destroy completes any pending Async and drops the troop update
            // subscription.
            Close();
        }

        private void HandleEjectWielder()
        {
            Close();
        }
        
        private void HandleWielderCloseClicked()
        {
            Close();
        }

        private void HandleStoredWielder()
        {
            Close();
        }

        /// <summary>
        /// The defence tab is filled only when it is switched to. The other two tabs were set up in
        /// Show and only recompute here.
        /// </summary>
        private void HandleSwitchedTab(int newTab)
        {
            switch (newTab)
            {
                case 0:
                    _purchaseTroopsTab.RecalculateValuesForExistingEntries();
                    break;
                case 1:
                    _upgradeTroopsTab.Refresh();
                    break;
                case 2:
                    _defenceTab.Show(_recruitmentPool, _interactorId, _parentType);
                    break;
            }
        }
        
        private void HandleTroopsUpdated(OnTroopsUpdatedPayload payload) => HandleTroopsUpdated(payload.ParentId, payload.ParentType);

        /// <summary>
        /// The parent id and type are ignored, so every troop update refreshes the purchase tab and
        /// the indicator. The upgrade tab does its own parent filtering.
        /// </summary>
        private void HandleTroopsUpdated(int parentId, TroopParentType troopParentType)
        {
            Refresh();
        }

        private void Refresh()
        {
            _purchaseTroopsTab.Refresh();
            RefreshUpgradesAvailableIndicator();
        }

        private void RefreshUpgradesAvailableIndicator()
        {
            // Each read of NumOfUpgradesAvailable re-runs the upgrade filter, so the troop list is
            // enumerated twice here.
            _upgradesAvailableIndicator.SetActive(_upgradeTroopsTab.NumOfUpgradesAvailable > 0);
            _upgradesAvailableNumber.Text = _upgradeTroopsTab.NumOfUpgradesAvailable.ToString();
        }

        private void HandleTradeInitiated(int leftCommanderId, int rightCommanderId)
        {
            // Close runs first, so the menu's Async is already complete when the trade request
            // goes out.
            Close();
            OnRequestTrade.Invoke(leftCommanderId, rightCommanderId);
        }

        /// <summary>
        /// Returns the key, not a flag. It tries the entity's own custom name first and falls back
        /// to its parent entity's custom name.
        /// </summary>
        private string HasCustomName(IMapEntity entity)
        {
            string customNameKey = string.Empty;

            //try to get from the built entity
            if (entity.TryGetCustomNameKey(out customNameKey))
            {
                return customNameKey;
            }

            //try to get the name of the region
            //region == base + pavilions (if present)
            //base == castle etc aka standard building

            IMapEntity parent = _adventureFacade.MapEntities.GetParentEntity(entity);

            if (parent != null)
            {
                parent.TryGetCustomNameKey(out customNameKey);
            }

            return customNameKey;
        }
        
        public override void Close(bool triggerCloseAction = false, bool playCloseSound = true)
        {
            if (_async != null)
            {
                _purchaseTroopsTab.Clear();
                _upgradeTroopsTab.Clear();

                // _async is cleared before Complete. Code that reacts to completion then finds the
                // menu closed and can call Show again without hitting the open guard. A repeated
                // Close also skips this block.
                Async copyAsync = _async;
                _async = null;
                copyAsync.Complete();
            }

            if (playCloseSound)
            {
                _soundManager.PostEvent("Adventure_TroopsMenu_Close");
            }

            // Removing a handler that is not attached leaves a C# event unchanged, so Close is
            // harmless when Show never ran.
            _adventureFacade.Commands.OnTroopsUpdated -= HandleTroopsUpdated;
            
            base.Close(triggerCloseAction, playCloseSound);
        }
    }
}
