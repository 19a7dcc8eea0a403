/*
 * Builds and runs the research panel for the local team in control. Show makes one tab for each
 * large research building of the faction that the team isn't banned from,
 * HandleBuildingTabSwitched fills the chosen tab with category widgets and pooled stack buttons,
 * and Hide takes the panel down and completes the Async that Show returned. AddResearchBuilding
 * fills four collections in step, so one tab index names the same building in each of them and in
 * the tab group. Stack buttons come from one lazily built pool that subscribes and unsubscribes
 * their click handler, and each click becomes a BuyResearch command whose purchase event redraws
 * the active buttons.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Controlled.Kingdom;
using SongsOfConquest.Client.Menu.DialogueSystem;
using SongsOfConquest.Client.Menu.Multiplayer;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Missions;
using SongsOfConquest.Common.Research;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ResearchMenu : MonoBehaviour, IResearchMenu
    {
        [SerializeField] private GameObject _container;
        [SerializeField] private DynamicUITabGroup _buildingsTabGroup;
        [SerializeField] private UITransform _categoriesContainer;
        [SerializeField] private ResearchMenuBuildingTabButton _buildingTabButtonPrefab;
        [SerializeField] private ResearchMenuStackButton menuStackPrefab;
        [SerializeField] private ResearchMenuCategory _categoryPrefab;
        [SerializeField] private UIButton _uiBlocker;
        [SerializeField] private UIImage _selectedImage;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private RectTransform _gamepadStaticTooltipLocation;
        [SerializeField] private UIButton _tutorialButton;
        [SerializeField] private CanvasGroup _missinBuildingLabel;

        [Inject] DiContainer            _diContainer;
        [Inject] IClientAdventureFacade _facade;
        [Inject] IConvertTownTable      _convertTownTable;
        [Inject] IClientSettings        _clientSettings;
        [Inject] ITutorialManager       _tutorialManager;
        [Inject] IInputManager          _inputManager;
        [Inject] IAdventureHUDStateHandler _adventureHUDStateHandler;

        /// <summary>
        /// The panel counts as open while its container is active, so a blocker press on a hidden
        /// panel does nothing.
        /// </summary>
        private bool IsVisible => _container.activeSelf;

        /// <summary>
        /// Category widgets of the tab now shown; they are destroyed and rebuilt on every tab
        /// switch rather than pooled.
        /// </summary>
        private List<ResearchMenuCategory> _categories = new();
        /// <summary>
        /// Indexed by tab: the id of an owned, unpillaged instance whose parent is controlled, or
        /// -1 when there is none, which greys the tab and shows the missing-building label.
        /// </summary>
        private List<int> _tabIndexToMapEntityIdMap = new();
        /// <summary>
        /// Indexed by tab: every research category the building blueprint offers, unfiltered;
        /// IsStackAllowed is applied only when a tab is drawn.
        /// </summary>
        private List<List<ResearchCategory>> _tabIndexToCategoriesMap = new();
        private List<ResearchMenuBuildingTabButton> _allTabButtons = new();

        private SimplePool<ResearchMenuStackButton> _buttonPool;
        private Async _async;

        /// <summary>
        /// Entity id Show was asked to open at, or -1; AddResearchBuilding compares owned instances
        /// against it to work out openTabIndex.
        /// </summary>
        private int openTabMapEntityId;
        private int openTabIndex;

        /// <summary>
        /// Each subscription here is undone in OnDisable, so a disabled menu gets no purchase, tab
        /// or click events.
        /// </summary>
        private void OnEnable()
        {
            _uiBlocker.OnDown += HandleUIBlockerClicked;
            _facade.Commands.OnResearchPurchased += HandleResearchPurchased;
            _buildingsTabGroup.OnSwitchedTab += HandleBuildingTabSwitched;
            _tutorialButton.OnClicked += HandleTutorialClicked;
        }

        private void OnDisable()
        {
            _uiBlocker.OnDown -= HandleUIBlockerClicked;
            _facade.Commands.OnResearchPurchased -= HandleResearchPurchased;
            _buildingsTabGroup.OnSwitchedTab -= HandleBuildingTabSwitched;
            _tutorialButton.OnClicked -= HandleTutorialClicked;
        }

        /// <summary>
        /// The payload is not inspected, so any reported purchase redraws every stack button
        /// currently taken from the pool.
        /// </summary>
        private void HandleResearchPurchased(OnResearchPurchasedPayload data)
        {
            GetButtonPool().GetActive().ForEach(rb => rb.Refresh(true));
        }

        /// <summary>
        /// The purchase is sent for the local team in control at the entity id the button was set
        /// up with; the buttons are redrawn later, when OnResearchPurchased fires.
        /// </summary>
        private void HandleResearchButtonClicked(ResearchMenuStackButton button, ResearchTypes research, int mapEntityId)
        {
            _facade.Commands.BuyResearch(mapEntityId, research, _facade.Teams.LocalTeamInControlId);
            _tutorialManager.MarkAsShown(TutorialType.researchPanel);
        }

        private void HandleTutorialClicked()
        {
            _tutorialManager.ShowTutorial(TutorialType.ResearchMenu);
        }

        /// <summary>
        /// While an earlier Async is still pending, a second call only logs a warning and returns
        /// that same Async, so an open panel is never rebuilt underneath itself.
        /// </summary>
        public Async Show(int mapEntityId = -1)
        {
            if (_async != null && !_async.IsCompleted)
            {
                Debug.LogWarning("Research menu already open");
                return _async;
            }

            // Hide calls ShowHUD under the same size test, so hiding and restoring stay paired
            // while UISize is unchanged.
            if (_clientSettings.UISize >= UISizes.Medium)
            {
                _adventureHUDStateHandler.HideHUDElements(AdventureHUDElement.TeamQueue, AdventureHUDElement.EndTurn);
            }

            openTabIndex = 0;
            openTabMapEntityId = mapEntityId;

            // Tabs are rebuilt on every open, so ownership, pillaging and bans that changed since
            // the last open are picked up; the index-aligned collections are cleared together to
            // keep tab indices lined up.
            _buildingsTabGroup.RemoveAllTabs();
            _tabIndexToCategoriesMap.Clear();
            _tabIndexToMapEntityIdMap.Clear();
            _allTabButtons.Clear();

            var factionIndex = _facade.Teams.LocalTeamInControl.FactionIndex;
            // One tab candidate for each faction research building the team isn't banned from;
            // AddResearchBuilding still drops a candidate none of whose stacks is allowed.
            _convertTownTable.GetLargeResearchBuildings(factionIndex).Where(lrb => !_facade.Teams
                                        .IsBanned(_facade.Teams.LocalTeamInControlId, lrb)).Select(lrb => _facade.
                                           MapEntities.GetBlueprint((ushort)lrb))
                                       .ForEach(blueprint => AddResearchBuilding(blueprint));

            _uiBlocker.gameObject.SetActive(true);
            _container.SetActive(true);
            _selectedImage.Active = true;

            // The stored tab is forced only when a specific entity was requested; with -1 the tab
            // group keeps its current tab.
            if (_tabIndexToCategoriesMap.Count > 0 && openTabMapEntityId != -1)
            {
                _buildingsTabGroup.SetActiveTab(openTabIndex);
            }

            if (_buildingsTabGroup.Count > 0)
            {
                // Content is filled directly for the current tab, so the panel is populated
                // whether or not SetActiveTab raised OnSwitchedTab.
                HandleBuildingTabSwitched(_buildingsTabGroup.CurrentTab);
            }

            // Gamepad-only bindings at menu level: the switch-tab axis steps through tabs and,
            // when tutorials are enabled, the tutorial action opens the research tutorial.
            if (_inputManager.CurrentInputMode == InputMode.Gamepad)
            {
                _inputManager.AddInputCallback(InputLevel.Menu, new ClickAxisCallback(InputActions.UI.SwitchTab, HandleSwitchBuildingTab));

                if (_tutorialManager.TutorialsEnabled)
                {
                    _inputManager.AddInputCallback(InputLevel.Menu, InputActions.Gamepad.Tutorial,
                        HandleTutorialClicked);
                }
            }

            _tutorialButton.gameObject.SetActive(_tutorialManager.TutorialsEnabled);

            KingdomEntityOverviewMenu.AnimateKingdomMenuIn(_canvasGroup);

            // A new Async marks this open session; Hide completes it.
            _async = new();
            return _async;
        }

        /// <summary>
        /// Searches the team's owned instances of the blueprint for one that isn't pillaged and
        /// whose parent entity is controlled; the first such instance's id becomes the tab's entity
        /// id, or -1 if none qualifies.
        /// </summary>
        private void AddResearchBuilding(IMapEntityBlueprint blueprint)
        {
            var localTeamControlId = _facade.Teams.LocalTeamInControlId;

            var parentId = -1;

            foreach (var me in _facade.MapEntities.GetAllOwnedEntitiesOfType(localTeamControlId, blueprint.Id))
            {
                if (me.GetIsPillaged()) continue;
                if (!me.TryGetComponent<IIsChildComponent>(out var parentComp)) continue;
                var parent = _facade.MapEntities.Get(parentComp.ParentEntityId);
                if (!parent.TryGetComponent<IClaimableComponent>(out var comp)) continue;
                if (comp.Status != MapEntityClaimState.Controlled) continue;

                parentId = me.Id;

                // The first qualifying instance ends the search, and openTabIndex changes only
                // when it is the requested one. Example: with two tabs already added and a match,
                // openTabIndex becomes 2, the index this tab is about to take.
                if (parentId != openTabMapEntityId) break;
                
                openTabIndex = _tabIndexToCategoriesMap.Count;
                break;
            }

            // Second pass for a requested entity that is a later qualifying instance: the tab
            // still carries the first instance's id but becomes the tab to open.
            foreach (var me in _facade.MapEntities.GetAllOwnedEntitiesOfType(localTeamControlId, blueprint.Id))
            {
                if (me.GetIsPillaged()) continue;
                if (!me.TryGetComponent<IIsChildComponent>(out var parentComp)) continue;
                var parent = _facade.MapEntities.Get(parentComp.ParentEntityId);
                if (!parent.TryGetComponent<IClaimableComponent>(out var comp)) continue;
                if (comp.Status != MapEntityClaimState.Controlled) continue;

                if (me.Id != openTabMapEntityId) continue;
                openTabIndex = _tabIndexToCategoriesMap.Count;
            }


            var researchCategories = blueprint.GetComponentBlueprint<ActionProviderComponent>().ActionProviders
               .Where(x => x is BuyResearchActionProvider).SelectMany(brap => ((BuyResearchActionProvider)brap).Categories)
               .ToList();

            // A building with no allowed stack gets no tab, so tab indices count only the
            // buildings shown.
            if (!researchCategories.Any(c => c.Stacks.Any(IsStackAllowed))) return;

            // These adds and AddTab below run in the same order, keeping index i on the same
            // building in every list and in the tab group.
            _tabIndexToCategoriesMap.Add(researchCategories);
            _tabIndexToMapEntityIdMap.Add(parentId);

            var factionIndex = _facade.Teams.LocalTeamInControl.FactionIndex;
            var button = _diContainer.InstantiatePrefab(_buildingTabButtonPrefab).GetComponent<ResearchMenuBuildingTabButton>();
            // A parentId of -1 makes the button draw greyed, since no controlled instance was
            // found.
            button.SetBuilding(blueprint, factionIndex,parentId);
            button.gameObject.SetActive(true);
            _allTabButtons.Add(button);
            _buildingsTabGroup.AddTab(button.GetComponent<UIButton>());
        }

        public void Hide()
        {
            _inputManager.Unregister(this);
            if (_clientSettings.UISize >= UISizes.Medium)
            {
                _adventureHUDStateHandler.ShowHUD();
            }

            _container.SetActive(false);

            _uiBlocker.gameObject.SetActive(false);
            _selectedImage.Active = false;

            // The field is cleared before Complete, so anything reacting to completion that calls
            // Show again finds no pending Async and opens a new session instead of getting the
            // finished one back.
            if (_async != null)
            {
                var async = _async;
                _async = null;
                async.Complete();
            }
        }

        /// <summary>
        /// Unlike Show, this ignores ownership: it is true when the faction is a specific one other
        /// than DevilsFound and some research building blueprint the team isn't banned from offers
        /// an allowed stack, even if the team owns no such building.
        /// </summary>
        public bool HasContent()
        {
            var factionIndex = _facade.Teams.LocalTeamInControl.FactionIndex;
            var factionType = (FactionTypes)factionIndex;

            if (!factionType.IsSpecificFaction() || factionType == FactionTypes.DevilsFound)  return false;

            return _convertTownTable.GetLargeResearchBuildings(factionIndex).Where(lrb => !_facade.
                                              Teams.IsBanned(_facade.Teams.LocalTeamInControlId, lrb))
                                        .Select(lrb => _facade.MapEntities.GetBlueprint((ushort)lrb))
                                        .SelectMany(apc => apc.GetComponentBlueprint<ActionProviderComponent>()
                                                              .ActionProviders.Where(aap => aap
                                                                   is BuyResearchActionProvider)).SelectMany(
                                             brap => ((BuyResearchActionProvider)brap).Categories)
                                        .Any(category => category.Stacks.Any(IsStackAllowed));
        }

        private void HandleSwitchBuildingTab(int direction)
        {
            // Clamped, not wrapped: direction -1 on tab 0 stays on tab 0, and +1 on the last tab
            // stays there.
            _buildingsTabGroup.SetActiveTab(Mathf.Clamp(_buildingsTabGroup.CurrentTab + direction, 0, _buildingsTabGroup.Count - 1));
        }

        private void HandleBuildingTabSwitched(int tabIndex)
        {
            // Stack buttons go back to the pool and category widgets are destroyed first, so
            // nothing from the previous tab stays on screen.
            var buttonPool = GetButtonPool();
            buttonPool.RecycleAll();
            _categories.ForEach(category => Destroy(category.gameObject));
            _categories.Clear();

            // The cover line is shown on every tab button and then hidden on the chosen one only.
            foreach (var button in _allTabButtons)
            {
                button.SetAsActive(true);
            }

            _allTabButtons[tabIndex].SetAsActive(false);

            var mapEntityId = _tabIndexToMapEntityIdMap[tabIndex];
            UnityEngine.UI.Selectable firstSelectable = null;
            // A category whose stacks all fail IsStackAllowed produces no widget; the first
            // selectable among the widgets that are built gets gamepad focus.
            foreach (var category in _tabIndexToCategoriesMap[tabIndex])
            {
                var stacks = category.Stacks.Where(IsStackAllowed).ToList();
                if (stacks.Count == 0) continue;

                var researchCategory = _diContainer.InstantiatePrefab(_categoryPrefab).GetComponent<ResearchMenuCategory>();
                researchCategory.SetCategory(category, stacks, mapEntityId, buttonPool, out var selectable);
                researchCategory.transform.SetParent(_categoriesContainer.transform);
                researchCategory.gameObject.SetActive(true);
                _categories.Add(researchCategory);
                if (firstSelectable == null) firstSelectable = selectable;
            }

            if (_inputManager.CurrentInputMode == InputMode.Gamepad && firstSelectable != null)
            {
                firstSelectable.Select();
            }
            
            // With no controlled building, the label fades in from transparent over 0.4 s after a
            // 0.16 s delay; DOKill first stops any earlier fade, so quick tab switches neither
            // stack tweens nor leave the label half visible.
            if (mapEntityId == -1)
            {
                _missinBuildingLabel.alpha = 0;
                _missinBuildingLabel.DOKill();
                _missinBuildingLabel.DOFade(1, 0.4f).SetDelay(0.16f);
            }
            else
            {
                _missinBuildingLabel.DOKill();
                _missinBuildingLabel.alpha = 0;
            }
        }

        /// <summary>
        /// A stack is allowed only when every definition is in the active debug content profile and
        /// not banned for the team; a stack with no definitions passes.
        /// </summary>
        private bool IsStackAllowed(ResearchStack stack)
        {
            // IsBanned is given the team id here as well as in Show.
            var teamId = _facade.Teams.LocalTeamInControlId;
            foreach (var rd in stack.Definitions)
            {
                if (!_clientSettings.Debug.ContentProfile.IsIncludedInProfile(rd.ContentProfile) ||
                    _facade.Teams.IsBanned(teamId, rd.ResearchType))
                {
                    return false;
                }
            }

            return true;
        }

        private void HandleUIBlockerClicked(IUIButton uiButton)
        {
            if (IsVisible) Hide();
        }

        /// <summary>
        /// The pool is built on first use. Buttons taken from it are shown and subscribed to
        /// HandleResearchButtonClicked; recycled ones are parented back under the menu, hidden and
        /// unsubscribed, so a reused button never calls the handler twice.
        /// </summary>
        private SimplePool<ResearchMenuStackButton> GetButtonPool()
        {
            if (_buttonPool == null)
            {
                _buttonPool = new SimplePool<ResearchMenuStackButton>(() =>
                {
                    var button = _diContainer.InstantiatePrefab(menuStackPrefab);
                    button.transform.localScale = Vector3.one;
                    var researchButton = button.GetComponent<ResearchMenuStackButton>();
                    researchButton.GamepadStaticTooltipLocation = _gamepadStaticTooltipLocation;
                    return researchButton;
                },
                0,
                true,
                button =>
                {
                    button.transform.localScale = Vector3.one;
                    button.gameObject.SetActive(true);
                    button.OnClicked += HandleResearchButtonClicked;
                },
                button =>
                {
                    button.transform.SetParent(transform);
                    button.gameObject.SetActive(false);
                    button.OnClicked -= HandleResearchButtonClicked;
                },
                button => Destroy(button.gameObject)
                );
            }

            return _buttonPool;
        }
    }
}
