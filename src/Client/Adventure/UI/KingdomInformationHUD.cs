/*
 * Drives the adventure-map kingdom HUD: a row of tab buttons (owned entities, troop income,
 * research, marketplace, co-op player menu) that each open one menu, with at most one menu shown
 * at a time as tracked by _activeTab. Button clicks, hotkeys and HUD signals all go through the
 * same toggle handlers into OpenMenu, which hides the current menu, shows the new one and waits on
 * its Async so HandleMenuClosed can reset the state. Hotkeys are rebound through
 * ReregisterHotKeys, at ClientInput while idle and at ModalInput once a menu is open or the
 * gamepad has focus on the HUD. A separate gamepad selection mode, mirrored by the UIBlocker,
 * moves focus onto the buttons. Game events from the facade re-run EvaluateButtons so each
 * button's interactability, icon colour and tooltip follow what the local team owns.
 */
using System;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Chat;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    /// <summary>
    /// Zenject calls Initialize after construction and Dispose at teardown; every subscription
    /// added in Initialize has a matching removal in Dispose, so a new subscription needs both.
    /// </summary>
    public class KingdomInformationHUD : IInitializable, IDisposable
    {
        /// <summary>
        /// Each non-None value must have a case in both hide switches (OpenMenu and
        /// HandleCloseHotkey), whose default throws NotImplementedException, and in the show switch
        /// of OpenMenu, which otherwise shows nothing.
        /// </summary>
        public enum KingdomInformationType
        {
            /// <summary>
            /// No menu open; this is the only state in which the gamepad hotkey icon can be
            /// visible.
            /// </summary>
            None = 0,
            TroopOverview = 1,
            EntityOverview = 2,
            Research = 3,
            Marketplace = 4,
            Coop = 5
        }

        /// <summary>
        /// Holds the scene references and colours the HUD works on; [Serializable] lets Unity
        /// serialize these fields.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public UIButton OwnedEntitiesButton;
            public UIButton ResearchButton;
            public UIButton TroopIncomeButton;
            public UIButton MarketplaceButton;
            public UIButton PlayerButton;
            public UIButton BugReportButton;

            public UIImage OwnedEntitiesIcon;
            public UIImage ResearchIcon;
            public UIImage TroopIncomeIcon;
            public UIImage MarketplaceIcon;

            /// <summary>
            /// Applied to the tab icons by the Evaluate methods: active when the matching button is
            /// usable, inactive otherwise.
            /// </summary>
            public Color activeIconColor;
            public Color inActiveIconColor;

            public MarketplaceMenu MarketplaceMenu;
            /// <summary>
            /// Shown only in gamepad mode while no tab is open and the HUD is not focused, as set
            /// in SetGamepadSelectionActive.
            /// </summary>
            public InputManagement.Icons.InputIcon HotkeyInputIcon;

            /// <summary>
            /// Active exactly while _gamepadSelectionActive is true; clicking it leaves gamepad
            /// selection.
            /// </summary>
            public UIButton UIBlocker;
            /// <summary>
            /// Instantiated under PingParent at the player button's position on a non-aggression
            /// ping in gamepad mode.
            /// </summary>
            public GameObject PingPrefab;
            public Transform PingParent;
        }

        private Settings _settings;

        private readonly IClientAdventureFacade _facade;
        private readonly IInputManager _inputManager;
        private readonly IResearchMenu _researchMenu;
        private readonly IKingdomTroopOverviewMenu _troopOverviewMenu;
        private readonly IHUDActionSignals _hudActionSignals;
        private readonly IKingdomEntityOverviewMenu _entityOverviewMenu;
        private readonly IAdventurePlayerMenu _adventurePlayerMenu;
        private readonly Fennelia.Sound.ISoundManager _soundManager;
        private readonly IGameConfig _gameConfig;
        private readonly IMarketplaceSystem _marketplaceSystem;
        private readonly IClientChatSystem _clientChatSystem;
        private readonly ILocalizationHandler _localizationHandler;
        /// <summary>
        /// Which menu is shown now; changed only by OpenMenu and HandleMenuClosed.
        /// </summary>
        private KingdomInformationType _activeTab;
        /// <summary>
        /// True while gamepad focus is on the HUD buttons; set only through
        /// SetGamepadSelectionActive.
        /// </summary>
        private bool _gamepadSelectionActive;

        /// <summary>
        /// -1 when no local team is in control; passed to the menus' Show calls and compared
        /// against owners in the entity and research handlers.
        /// </summary>
        private int _currentTeamId = -1;

        [Inject]
        public KingdomInformationHUD(Settings settings,
            IClientAdventureFacade facade,
            IInputManager inputManager,
            IResearchMenu researchMenu,
            IKingdomTroopOverviewMenu troopOverviewMenu,
            IHUDActionSignals hudHUDActionSignals,
            IKingdomEntityOverviewMenu entityOverviewMenu,
            IAdventurePlayerMenu adventurePlayerMenu,
            Fennelia.Sound.ISoundManager soundManager,
            IGameConfig gameConfig,
            IMarketplaceSystem marketplaceSystem,
            IClientChatSystem clientChatSystem,
            ILocalizationHandler localizationHandler)
        {
            _settings = settings;
            _facade = facade;
            _inputManager = inputManager;
            _researchMenu = researchMenu;
            _troopOverviewMenu = troopOverviewMenu;
            _hudActionSignals = hudHUDActionSignals;
            _entityOverviewMenu = entityOverviewMenu;
            _adventurePlayerMenu = adventurePlayerMenu;
            _soundManager = soundManager;
            _gameConfig = gameConfig;
            _marketplaceSystem = marketplaceSystem;
            _clientChatSystem = clientChatSystem;
            _localizationHandler = localizationHandler;
        }

        public void Initialize()
        {
            _settings.OwnedEntitiesButton.OnClicked += HandleOwnedEntitiesClicked;
            _settings.ResearchButton.OnClicked += HandleResearchButtonClicked;
            _settings.MarketplaceButton.OnClicked += HandleMarketplaceButtonClicked;
            _settings.TroopIncomeButton.OnClicked += HandleTroopIncomeButtonClicked;
            _settings.PlayerButton.OnClicked += HandlePlayerMenuButtonClicked;
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnConstructionCompleted += HandleConstructionCompleted;
            _facade.Commands.OnResearchStateChanged += HandleResearchStateChanged;
            _facade.Commands.OnMapEntityClaimed += HandleEntityClaimed;
            _facade.Commands.OnMapEntityCreated += HandleEntityCreated;
            _facade.Commands.OnMapEntityDestroyed += HandleMapEntityDestroyed;
            _facade.Commands.OnMapEntityDisabled += HandleMapEntityDisabled;
            _facade.Commands.OnCommanderAttackInitiated += HandleCommanderAttackInitiated;

            _hudActionSignals.OnOpenResearchMenu += HandleResearchButtonClicked;
            _hudActionSignals.OnOpenMarketplace += HandleMarketplaceButtonClicked;
            _hudActionSignals.OnNonAggressionPing += HandleNonAggressionPing;
            _clientChatSystem.OnChatOpened += HandleChatOpened;
            _settings.BugReportButton.OnClicked += HandleBugReportButtonClicked;
            
            _hudActionSignals.OnNotificationEntrySelected += HandleNotificationEntrySelected;
            
            // The blocker starts hidden to match _gamepadSelectionActive starting false.
            _settings.UIBlocker.OnClicked += HandleUIBlockerClicked;
            _settings.UIBlocker.Active = false;

            // Falls back to -1 when no local team is in control.
            _currentTeamId = _facade.Teams.LocalTeamInControl?.Id ?? -1;

            _inputManager.OnControlsChanged += OnControlsChanged;
            
            // Starts idle: tab hotkeys at ClientInput with no close bindings.
            ReregisterHotKeys();
            
            // Sets the initial button state before any game event arrives.
            EvaluateButtons();
        }

        /// <summary>
        /// Unregister(this) is the same call ReregisterHotKeys uses to clear its callbacks before
        /// adding them again.
        /// </summary>
        public void Dispose()
        {
            _settings.OwnedEntitiesButton.OnClicked -= HandleOwnedEntitiesClicked;
            _settings.ResearchButton.OnClicked -= HandleResearchButtonClicked;
            _settings.MarketplaceButton.OnClicked -= HandleMarketplaceButtonClicked;
            _settings.TroopIncomeButton.OnClicked -= HandleTroopIncomeButtonClicked;
            _settings.PlayerButton.OnClicked -= HandlePlayerMenuButtonClicked;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnConstructionCompleted -= HandleConstructionCompleted;
            _facade.Commands.OnResearchStateChanged -= HandleResearchStateChanged;
            _facade.Commands.OnMapEntityClaimed -= HandleEntityClaimed;
            _facade.Commands.OnMapEntityCreated -= HandleEntityCreated;
            _facade.Commands.OnMapEntityDestroyed -= HandleMapEntityDestroyed;
            _facade.Commands.OnMapEntityDisabled -= HandleMapEntityDisabled;
            _facade.Commands.OnCommanderAttackInitiated -= HandleCommanderAttackInitiated;

            _hudActionSignals.OnOpenResearchMenu -= HandleResearchButtonClicked;
            _hudActionSignals.OnOpenMarketplace -= HandleMarketplaceButtonClicked;
            _hudActionSignals.OnNonAggressionPing -= HandleNonAggressionPing;
            _clientChatSystem.OnChatOpened -= HandleChatOpened;
            _settings.BugReportButton.OnClicked -= HandleBugReportButtonClicked;

            _hudActionSignals.OnNotificationEntrySelected -= HandleNotificationEntrySelected;
            
            _settings.UIBlocker.OnClicked -= HandleUIBlockerClicked;

            _inputManager.OnControlsChanged -= OnControlsChanged;
            _inputManager.Unregister(this);
        }

        /// <summary>
        /// Only in gamepad mode; places a ping instance on the player button so the ping shows
        /// where the co-op menu is.
        /// </summary>
        private void HandleNonAggressionPing()
        {
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
                return;

            Transform pingT = GameObject.Instantiate(_settings.PingPrefab, _settings.PingParent.transform).transform;
            pingT.position = _settings.PlayerButton.transform.position;
        }

        /// <summary>
        /// On a switch of input device, hides any open menu and leaves gamepad selection, then
        /// rebinds so the gamepad-only bindings match the new mode.
        /// </summary>
        private void OnControlsChanged()
        {
            HandleCloseHotkey();
            ReregisterHotKeys();
        }

        /// <summary>
        /// Only the defending commander's team matters; when it is local, any open menu and HUD
        /// focus are closed. The other arguments are ignored.
        /// </summary>
        private void HandleCommanderAttackInitiated(ICommanderState attackingCommander, ICommanderState defendingCommander, MapFormat arg3, int[] arg4, int[] arg5)
        {
            if (_facade.Teams.GetIsLocal(defendingCommander.TeamId))
            {
                HandleCloseHotkey();
            }
        }

        /// <summary>
        /// Always clears this object's callbacks first, so repeated calls replace rather than stack
        /// bindings. The five tab hotkeys use inputLevel; ExitMenu and Cancel are added only when
        /// registerClose is set, i.e. while a menu is open or the HUD is focused.
        /// </summary>
        private void ReregisterHotKeys(bool registerClose = false, InputLevel inputLevel = InputLevel.ClientInput)
        {
            _inputManager.Unregister(this);
            _inputManager.AddInputCallback(inputLevel, InputActions.Adventure.KingdomOverviewOwnedEntities, HandleHotkeyOwnedEntities);
            _inputManager.AddInputCallback(inputLevel, InputActions.Adventure.KingdomOverviewTroopIncome, HandleHotkeyTroopIncome);
            _inputManager.AddInputCallback(inputLevel, InputActions.Adventure.KingdomOverviewResearch, HandleHotkeyResearch);
            _inputManager.AddInputCallback(inputLevel, InputActions.Adventure.KingdomOverviewMarketplace, HandleHotkeyMarketplace);
            _inputManager.AddInputCallback(inputLevel, InputActions.Adventure.KingdomOverviewCoop, HandleHotkeyCoop);

            if (registerClose)
            {
                _inputManager.AddInputCallback(inputLevel, InputActions.UI.ExitMenu, HandleCloseHotkey);
                _inputManager.AddInputCallback(inputLevel, InputActions.UI.Cancel, HandleCloseHotkey);
            }

            // With keyboard and mouse the method stops here: the select and deselect bindings
            // exist only for the gamepad.
            if (_inputManager.CurrentInputMode != InputMode.Gamepad)
                return;

            // While focused, SelectWielderList leaves the HUD; otherwise SelectKingdomHUD enters
            // it.
            if (_gamepadSelectionActive)
            {
                _inputManager.AddInputCallback(inputLevel, InputActions.Gamepad.SelectWielderList, HandleHotkeyDeselectKingdomHUD);
            }
            else
            {
                // Registered at ClientInput regardless of inputLevel, since it is only added when
                // the HUD is not focused.
                _inputManager.AddInputCallback(InputLevel.ClientInput, InputActions.Gamepad.SelectKingdomHUD, HandleHotkeySelectKingdomHUD);
            }
        }

        /// <summary>
        /// Leaves gamepad selection and restores the idle ClientInput bindings.
        /// </summary>
        private void HandleBugReportButtonClicked()
        {
            SetGamepadSelectionActive(false);
            ReregisterHotKeys();
        }

        /// <summary>
        /// Enters gamepad selection; SetGamepadSelectionActive refuses this outside gamepad mode.
        /// </summary>
        private void HandleNotificationEntrySelected()
        {
            SetGamepadSelectionActive(true);
        }

        /// <summary>
        /// SetGamepadSelectionActive(false) does not rebind, so the idle bindings are restored
        /// here.
        /// </summary>
        private void HandleUIBlockerClicked()
        {
            SetGamepadSelectionActive(false);
            ReregisterHotKeys();
        }
        
        /// <summary>
        /// Refreshes the team id; when a team is in control, closes any open tab and re-evaluates
        /// buttons. With no team in control (-1), the open tab and buttons are left as they are.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            _currentTeamId = _facade.Teams.LocalTeamInControl?.Id ?? -1;
            if (_currentTeamId != -1)
            {
                OpenMenu(KingdomInformationType.None);
                EvaluateButtons();
            }
        }
        
        private void HandleChatOpened()
        {
            HandleCloseHotkey();
        }

        /// <summary>
        /// Toggle: pressing the tab that is already open closes it. The button is then re-evaluated
        /// because its tooltip differs while the marketplace tab is open.
        /// </summary>
        private void HandleMarketplaceButtonClicked()
        {
            // The same toggle pattern is used by every tab handler below.
            OpenMenu(_activeTab == KingdomInformationType.Marketplace
                ? KingdomInformationType.None
                : KingdomInformationType.Marketplace);
            
            EvaluateMarketplaceButton();
        }

        private void HandleTroopIncomeButtonClicked()
        {
            OpenMenu(_activeTab == KingdomInformationType.TroopOverview
                ? KingdomInformationType.None
                : KingdomInformationType.TroopOverview);
        }

        private void HandlePlayerMenuButtonClicked()
        {
            OpenMenu(_activeTab == KingdomInformationType.Coop
                ? KingdomInformationType.None
                : KingdomInformationType.Coop);
        }

        private void HandleOwnedEntitiesClicked()
        {
            OpenMenu(_activeTab == KingdomInformationType.EntityOverview
                ? KingdomInformationType.None
                : KingdomInformationType.EntityOverview);
        }

        private void HandleResearchButtonClicked()
        {
            OpenMenu(_activeTab == KingdomInformationType.Research
                ? KingdomInformationType.None
                : KingdomInformationType.Research);
        }
        
        /// <summary>
        /// Passes mapEntityId through OpenMenu to the research menu's Show; -1 is the value used
        /// when no entity is given, as the hotkey does.
        /// </summary>
        private void HandleResearchButtonClicked(int mapEntityId)
        {
            OpenMenu(_activeTab == KingdomInformationType.Research
                ? KingdomInformationType.None
                : KingdomInformationType.Research, mapEntityId);
        }
        
        /// <summary>
        /// Hotkey handlers ignore the key while the button is not interactable, so hotkeys follow
        /// the same enablement as clicks.
        /// </summary>
        private void HandleHotkeyMarketplace()
        {
            if (!_settings.MarketplaceButton.Interactable)
                return;

            HandleMarketplaceButtonClicked();
        }

        private void HandleHotkeyCoop()
        {
            // Also checks Active because EvaluateCoopButton hides the player button instead of
            // disabling it.
            if (!_settings.PlayerButton.Active || !_settings.PlayerButton.Interactable)
                return;

            HandlePlayerMenuButtonClicked();
        }

        private void HandleHotkeyTroopIncome()
        {
            if (!_settings.TroopIncomeButton.Interactable)
                return;
            
            HandleTroopIncomeButtonClicked();
        }

        private void HandleHotkeyOwnedEntities()
        {
            if (!_settings.OwnedEntitiesButton.Interactable)
                return;

            HandleOwnedEntitiesClicked();
        }

        private void HandleHotkeyResearch()
        {
            if (!_settings.ResearchButton.Interactable)
                return;

            HandleResearchButtonClicked(-1);
        }

        /// <summary>
        /// Focuses the first interactable button in the fixed order owned entities, troop income,
        /// marketplace, research; the player button is never chosen. If none is usable, plays a
        /// negative beep and stays unfocused.
        /// </summary>
        private void HandleHotkeySelectKingdomHUD()
        {
	        Selectable selectable;

            if (_settings.OwnedEntitiesButton.Interactable)
            {
                selectable = _settings.OwnedEntitiesButton.GetSelectable();
            }
            else if (_settings.TroopIncomeButton.Interactable)
            {
                selectable = _settings.TroopIncomeButton.GetSelectable();
            }
            else if (_settings.MarketplaceButton.Interactable)
            {
	            selectable = _settings.MarketplaceButton.GetSelectable();
            }
            else if (_settings.ResearchButton.Interactable)
            {
                selectable = _settings.ResearchButton.GetSelectable();
            }
            else
            {
                _soundManager.PostEvent("Common_NegativeBeep");
                return;
            }
			
            // Focus moves to the chosen button before selection mode starts, which then rebinds at
            // ModalInput with close bindings.
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            SetGamepadSelectionActive(true);
        }

        private void HandleHotkeyDeselectKingdomHUD()
        {
            // Without this guard a stale deselect callback would rebind hotkeys while the HUD is
            // not focused.
            if (!_gamepadSelectionActive) // this check is here because sometimes the callback is called even if it has been "Unregistered"
                return;

            SetGamepadSelectionActive(false);
            ReregisterHotKeys();
        }

        /// <summary>
        /// The hotkey icon is updated on every call, even when the state does not change. The rest
        /// runs only on an actual change, and activation is refused outside gamepad mode.
        /// Deactivation clears the EventSystem selection but does not rebind, so callers follow it
        /// with ReregisterHotKeys. Example: calling true with a keyboard hides the icon and returns
        /// with the mode unchanged.
        /// </summary>
        private void SetGamepadSelectionActive(bool active)
        {
            _settings.HotkeyInputIcon.SetVisible(!active && _activeTab == KingdomInformationType.None && _inputManager.CurrentInputMode == InputMode.Gamepad);

            if (_gamepadSelectionActive == active)
                return;
            
            if (active && _inputManager.CurrentInputMode != InputMode.Gamepad)
                return;

            _gamepadSelectionActive = active;
            _settings.UIBlocker.Active = _gamepadSelectionActive;
            if (active)
            {
                // Focused mode takes ModalInput with ExitMenu and Cancel bound to
                // HandleCloseHotkey, and polls buttons at that level.
                ReregisterHotKeys(true, InputLevel.ModalInput);
                _inputManager.RegisterAsButtonPoller(this, InputLevel.ModalInput);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            // Raised only on an actual change of mode.
            _hudActionSignals.OnKingdomInfoHUDGamepadSelectionActive?.Invoke(active);
        }

        /// <summary>
        /// No-op when the requested tab is already active, so None to None does nothing. Hides the
        /// current menu, records the new tab, leaves gamepad selection, then shows the new menu
        /// with the current team id or mapEntityId.
        /// </summary>
        private void OpenMenu(KingdomInformationType newMenu, int mapEntityId = -1)
        {
            if (newMenu == _activeTab)
                return;

            switch (_activeTab)
            {
                case KingdomInformationType.TroopOverview:
                    _troopOverviewMenu.Hide();
                    break;
                case KingdomInformationType.EntityOverview:
                    _entityOverviewMenu.Hide();
                    break;
                case KingdomInformationType.Research:
                    _researchMenu.Hide();
                    break;
                case KingdomInformationType.Marketplace:
                    _settings.MarketplaceMenu.Hide();
                    break;
                case KingdomInformationType.Coop:
                    _adventurePlayerMenu.Hide();
                    break;
                case KingdomInformationType.None:
                    break;
                default: throw new NotImplementedException($"Missing implementation for {_activeTab}");
            }

            // Set before SetGamepadSelectionActive so the hotkey icon visibility uses the new tab:
            // it can show only when the new tab is None.
            _activeTab = newMenu;

            SetGamepadSelectionActive(false);

            Async showOperation = null;
            switch (_activeTab)
            {
                case KingdomInformationType.TroopOverview:
                    showOperation = _troopOverviewMenu.Show(_currentTeamId);
                    break;
                case KingdomInformationType.EntityOverview:
                    showOperation = _entityOverviewMenu.Show(_currentTeamId);
                    break;
                case KingdomInformationType.Research:
                    showOperation = _researchMenu.Show(mapEntityId);
                    break;
                case KingdomInformationType.Marketplace:
                    showOperation = _settings.MarketplaceMenu.Show(MarketplaceType.Market, _currentTeamId);
                    break;
                case KingdomInformationType.Coop:
                    showOperation = _adventurePlayerMenu.Show(_currentTeamId);
                    break;
            }

            // HandleMenuClosed runs when the shown menu's operation finishes; for None there is no
            // operation to wait on.
            showOperation?.Wait(HandleMenuClosed);
            
            // Opening a tab moves hotkeys to ModalInput with close bindings; closing to None does
            // not rebind here.
            if (newMenu != KingdomInformationType.None)
            {
                ReregisterHotKeys(true, InputLevel.ModalInput);
            }
        }

        /// <summary>
        /// First leaves gamepad selection and restores idle bindings, then hides the current menu.
        /// It never changes _activeTab itself; only OpenMenu and HandleMenuClosed do.
        /// </summary>
        private void HandleCloseHotkey()
        {
	        if (_gamepadSelectionActive)
	        {
		        EventSystem.current.SetSelectedGameObject(null);
		        SetGamepadSelectionActive(false);
		        ReregisterHotKeys();
	        }
	        
            switch (_activeTab)
            {
                case KingdomInformationType.TroopOverview:
                    _troopOverviewMenu.Hide();
                    break;
                case KingdomInformationType.EntityOverview:
                    _entityOverviewMenu.Hide();
                    break;
                case KingdomInformationType.Research:
                    _researchMenu.Hide();
                    break;
                case KingdomInformationType.Marketplace:
                    _settings.MarketplaceMenu.Hide();
                    break;
                case KingdomInformationType.Coop:
                    _adventurePlayerMenu.Hide();
                    break;
                case KingdomInformationType.None:
                    break;
                default: throw new NotImplementedException($"Missing implementation for {_activeTab}");
            }
        }

        /// <summary>
        /// Interactable when any owned entity is both enabled and visible in game. With no local
        /// team in control, the button is left unchanged.
        /// </summary>
        private void EvaluateOwnedEntitiesButton()
        {
            if (_facade.Teams.LocalTeamInControl != null)
            {
                var ownedEntities = _facade.MapEntities.GetAllOwnedEntities(_facade.Teams.LocalTeamInControlId);
                bool isActive = ownedEntities.Any(x => x.IsEnabled && x.IsVisibleInGame);
                _settings.OwnedEntitiesButton.Interactable = isActive;
                // The colour follows the Interactable value just set.
                _settings.OwnedEntitiesIcon.SpriteColor = _settings.OwnedEntitiesButton.Interactable?_settings.activeIconColor : _settings.inActiveIconColor;	
            }
        }

        /// <summary>
        /// Unlike the owned-entity and troop checks, this one also runs with no team in control and
        /// then disables the button.
        /// </summary>
        private void EvaluateResearchButton()
        {
            bool hasResearch = _facade.Teams.LocalTeamInControl != null && _researchMenu.HasContent();
            _settings.ResearchButton.Interactable = hasResearch;
            _settings.ResearchIcon.SpriteColor = hasResearch?_settings.activeIconColor : _settings.inActiveIconColor;
        }

        private void EvaluateMarketplaceButton()
        {
            // Queried before the null check, so with no team in control the count is still read
            // but anyOwned is false.
            int amountOwnedMarketPlaces = _marketplaceSystem.GetOwnedMarketPlaces(_facade.Teams.LocalTeamInControlId);
            bool anyOwned = _facade.Teams.LocalTeamInControl != null && amountOwnedMarketPlaces > 0;
            _settings.MarketplaceButton.Interactable = anyOwned;
            _settings.MarketplaceIcon.SpriteColor = anyOwned ? _settings.activeIconColor : _settings.inActiveIconColor;

            // While the marketplace tab is open, the tooltip shows the localized owned-count text;
            // otherwise it shows either the open text or the disabled text.
            if (_activeTab == KingdomInformationType.Marketplace)
            {
	            string marketplacesOwned = _localizationHandler.GetText("GameActions/Adventure/HUDActionOpenMarketplace/Owned", amountOwnedMarketPlaces, 5);
	            _settings.MarketplaceButton.Tooltip = new TooltipDescription(marketplacesOwned);
            }
            else
            {
	            _settings.MarketplaceButton.Tooltip = anyOwned
		            ? new TooltipDescription(_localizationHandler.GetText("GameActions/Adventure/HUDActionOpenMarketplace"))
		            : new TooltipDescription(_localizationHandler.GetText("GameActions/Adventure/HUDActionOpenMarketplace/Disabled"));
            }
        }

        /// <summary>
        /// Searches Control entities first, then Residential ones only if none had income, stopping
        /// at the first hit. With no local team in control, the button is left unchanged.
        /// </summary>
        private void EvaluateTroopIncomeButton()
        {
            if (_facade.Teams.LocalTeamInControl != null)
            {
                int teamId = _facade.Teams.LocalTeamInControlId;
                var hasTroopIncome = false;

                foreach (var control in _facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Control))
                {
                    if (HasTroopIncome(control))
                    {
                        hasTroopIncome = true;
                        break;
                    }
                }

                if (!hasTroopIncome)
                {
                    foreach (var stronghold in _facade.MapEntities.GetAllOwnedEntitiesWithinCategory(teamId, MapEntityCategory.Residential))
                    {
                        if (HasTroopIncome(stronghold))
                        {
                            hasTroopIncome = true;
                            break;
                        }
                    }
                }
                
                _settings.TroopIncomeButton.Interactable = hasTroopIncome;
                _settings.TroopIncomeIcon.SpriteColor =  hasTroopIncome? _settings.activeIconColor : _settings.inActiveIconColor;	
            }
        }

        /// <summary>
        /// Controls visibility (Active) rather than interactability, which is why HandleHotkeyCoop
        /// checks both.
        /// </summary>
        private void EvaluateCoopButton()
        {
	        
	        bool Eval()
	        {
		        if (_facade.Teams.LocalTeamInControl == null)
			        return false;
		        
		        if (_facade.Level.StartInfo.Mode == AdventureGameMode.Adversarial)
			        return false;
        
		        // Needs at least two non-neutral teams; for example, one player team plus neutral
		        // teams counts 1, so the button is hidden.
		        if (_facade.Teams.All.Count(team => !team.GetIsNeutral()) <= 1)
			        return false;

		        return true;
	        }

            _settings.PlayerButton.Active = Eval();
        }

        /// <summary>
        /// True if the entity's recruitment pool lists any incomes; otherwise true if any child
        /// entity with an income generator currently yields troops. False when neither holds.
        /// </summary>
        private bool HasTroopIncome(IMapEntity entity)
        {
            if (entity.GetComponent<ITownRecruitmentPoolComponent>().AllIncomes.Length != 0)
                return true;

            foreach (IMapEntity child in _facade.MapEntities.GetChildEntities(entity.Id))
            {
                if (child.TryGetComponent(out IIncomeGeneratorComponent incomeComponent))
                {
                    if (incomeComponent.GetCurrentIncome().Troops.Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Construction, claims, disabling and destruction can all change what the local team owns,
        /// so each simply re-evaluates every button.
        /// </summary>
        private void HandleConstructionCompleted(OnConstructionCompletedPayload payload)
        {
            EvaluateButtons();
        }
        
        private void HandleEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            EvaluateButtons();
        }
        
        private void HandleMapEntityDisabled(int entityId)
        {
            EvaluateButtons();
        }

        private void HandleMapEntityDestroyed(OnMapEntityDestroyedPayload payload)
        {
            EvaluateButtons();
        }

        /// <summary>
        /// Created entities trigger re-evaluation only when owned by the current team.
        /// </summary>
        private void HandleEntityCreated(int entityId)
        {
            int teamId = _facade.MapEntities.GetOwningTeamId(entityId);
            if (teamId == _currentTeamId)
            {
                EvaluateButtons();
            }
        }
        
        /// <summary>
        /// Research changes matter only when the research belongs to the current team.
        /// </summary>
        private void HandleResearchStateChanged(int researchId, bool isEnabled) 
        {
            int teamId = _facade.Research.Get(researchId).OwnerId;
            
            if (teamId == _currentTeamId)
            {
                EvaluateButtons();
            }
        }
        
        /// <summary>
        /// Each check reads the facade independently, so the order does not matter to the results.
        /// </summary>
        private void EvaluateButtons()
        {
            EvaluateMarketplaceButton();
            EvaluateOwnedEntitiesButton();
            EvaluateTroopIncomeButton();
            EvaluateResearchButton();
            EvaluateCoopButton();
        }

        /// <summary>
        /// Restores idle ClientInput bindings, then resets the tab before
        /// SetGamepadSelectionActive(false) so the gamepad hotkey icon can reappear now that no tab
        /// is open.
        /// </summary>
        private void HandleMenuClosed()
        {
	        ReregisterHotKeys();
	        _activeTab = KingdomInformationType.None;
            SetGamepadSelectionActive(false);
        }
    }
}
