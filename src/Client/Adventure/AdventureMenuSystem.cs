/*
 * Coordinates the adventure-map client's menus, popups and notifications so that at most one
 * interactive menu is up at a time while the player is steered through it. Most public entry
 * points follow one pattern: HideAll closes every other menu, the human controller is disabled,
 * the HUD is hidden or trimmed, the close-up camera may focus on a map entity or commander view,
 * and a step attached to the menu's Async with Then restores the HUD, camera and controller when
 * the menu finishes. Notification methods skip that pattern and only forward to the notification
 * service, playing a positional sound through PlaySoundKeyForMapEntity when a view exists. The
 * constructor registers the instance with the menu system manager and subscribes to controller,
 * saver and HUD signals; Dispose undoes both in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Adventure.Menu;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Adventure.UI.Trading;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Entities.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.UI.AdventureUI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.DataTypes;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Entities.Components;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Statistics;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Async = Fennelia.Utilities.Async;
using Random = UnityEngine.Random;

namespace SongsOfConquest.Client.Adventure
{
	/// <summary>
	/// Registered with the menu system manager at construction and cleared from it in Dispose, so
	/// the manager only refers to a live instance between those two calls.
	/// </summary>
	public class AdventureMenuSystem : IAdventureMenuSystem, IDisposable
    {
        /// <summary>
        /// Effect id passed to the special effects manager to play the buff effect on a commander
        /// view when a notification asks for it.
        /// </summary>
        private const ushort BuffEffectId = 46;
        /// <summary>
        /// Effect id played on the commander view at the start of ShowPickupAndWinSequence.
        /// </summary>
        private const ushort PickupEffectId = 49;

        /// <summary>
        /// Each menu field below is closed by HideAllExcept unless named as an exception, which is
        /// how opening one menu closes any other.
        /// </summary>
        private readonly TeleportMenu _teleportMenu;
        private readonly ArtifactMarketMenu _artifactMarketMenu;
        private readonly AdventureNewRoundPopup _adventureNewRoundPopup;
        private readonly RallyPointInteractionMenu _rallyInteractionMenu;
        private readonly DwellingInteractionMenu _dwellingInteractionMenu;
        private readonly TownInteractionMenu _townInteractionMenu;
        private readonly DefenceMenu _defenceMenu;
        private readonly ICommanderLevelUpMenu _commanderLevelUpMenu;
        private readonly ITradingMenu _tradingMenu;
        private readonly IAdventureBattleMenu _battleMenu;
        private readonly IClaimMenu _claimMenu;        
        private readonly IWorldChoiceMenu _worldChoiceMenu;
        private readonly IWorldConfirmMenu _worldConfirmMenu;
        
        /// <summary>
        /// Map entity views supply the camera node, menu node and sound position for entity-bound
        /// menus; a missing view makes most callers skip the camera focus or bail out.
        /// </summary>
        private readonly IAdventureMapEntityViewManager _mapEntityViewManager;
        private readonly IWorldLorePanel _worldLorePanel;
        private readonly IClientAdventureFacade _facade;
        private readonly IAdventureNotification _notifications;
        private readonly IAdventureFocusCameraSystem _cameraSystem;
        private readonly IAdventureHUDStateHandler _hudStateHandler;
        private readonly ILetterboxStoryText _letterboxStoryText;
        private readonly IStoryText _storyText;
        private readonly IMapMessagePopup _mapMessagePopup;
        private readonly IHumanAdventureController _humanAdventureController;
        private readonly IDialogue _dialogue;
        private readonly ISoundManager _soundManager;
        private readonly IRandomEventMenu _randomEventMenu;
        private readonly IDialogueMenu _dialogueMenu;
        private readonly IHostileJoinMenu _hostileJoinMenu;
        private readonly IGameSaver _gameSaver;
        private readonly ICommanderViewManager _commanderViewManager;
        private readonly IOnlineClientMenu _onlineClientMenu;
        private readonly ISpecialEffectsManager _effectsManager;
        private readonly IPostAdventureMenu _postAdventureMenu;
        
        /// <summary>
        /// Filled by Zenject field injection after the constructor runs, so it cannot be used
        /// inside the constructor; HideAll relies on it to turn the name info mode off.
        /// </summary>
        [Inject]
        private readonly AdventureNameViewer _nameViewer;
        
        private readonly IMapEntityMiniMenu _miniMenu;
        private readonly IBuildMenu _buildMenu;
        private readonly PurchaseWielderMenu _purchaseWielderMenu;
        private readonly GamepadTroopManagementMenu _gamepadTroopManagement;
        private readonly ISelectionHandler _selectionHandler;
        private readonly IHUDActionSignals _hudActionSignals;
        private readonly IClientSettings _clientSettings;
        private readonly ICameraController _cameraController;

        /// <summary>
        /// Not readonly because Dispose sets it to null, which is why ShowOnlineClientMenu reaches
        /// it with the null-conditional operator.
        /// </summary>
        private IMenuSystemManager _menuSystemManager;
        
        /// <summary>
        /// Injected after construction like the name viewer; used to close the main menu and to
        /// check the game mode and campaign validity for the victory screen.
        /// </summary>
        [Inject] private readonly IMenuSystem _menuSystem;
        
        private InputMode? _lastInputMode;
        private readonly ICustomMessageMenu _customMessageMenu;
        
        /// <summary>
        /// Raised at the end of every HideAll call, after all menus have been told to close, so
        /// listeners can tear down their own state at the same moment.
        /// </summary>
        public Action OnHideAll { get; set; }

        /// <summary>
        /// Takes every menu and service by injection and stores them; the order of assignments does
        /// not matter except that the manager is stored before Set(this) is called on it.
        /// </summary>
        public AdventureMenuSystem(
            TownInteractionMenu purchaseTroopsMenu, 
            ICommanderLevelUpMenu commanderLevelUpMenu, 
            ITradingMenu tradingMenu, 
            IAdventureBattleMenu battleMenu, 
            IClaimMenu claimMenu, 
            IWorldChoiceMenu worldChoiceMenu, 
            IWorldConfirmMenu worldConfirmMenu,
            IAdventureMapEntityViewManager mapEntityViewManager, 
            IWorldLorePanel worldLorePanel, 
            IClientAdventureFacade facade, 
            IAdventureNotification notifications, 
            IMenuSystemManager menuSystemManager, 
            IAdventureFocusCameraSystem cameraSystem, 
            IAdventureHUDStateHandler hudStateHandler, 
            ILetterboxStoryText letterboxStory,
            IStoryText storyText,
            IMapMessagePopup mapMessagePopup,
            IHumanAdventureController humanAdventureController,
            IDialogue dialogue,
            ISoundManager soundManager,
            IRandomEventMenu randomEventMenu,
            IDialogueMenu dialogueMenu,
            IHostileJoinMenu hostileJoinMenu,
            IGameSaver gameSaver, 
            ICommanderViewManager commanderViewManager,
            IOnlineClientMenu onlineClientMenu,
            ISpecialEffectsManager effectsManager,
            IPostAdventureMenu postAdventureMenu,
            IMapEntityMiniMenu minimenu,
            IBuildMenu buildMenu,
            PurchaseWielderMenu purchaseWielderMenu,
            GamepadTroopManagementMenu gamepadTroopManagement,
            ISelectionHandler selectionHandler,
            IHUDActionSignals hudActionSignals,
            IClientSettings clientSettings,
            ICameraController cameraController,
            DefenceMenu defenceMenu,
            RallyPointInteractionMenu rallyInteractionMenu,
            DwellingInteractionMenu dwellingInteractionMenu,
            AdventureNewRoundPopup adventureNewRoundPopup,
            ArtifactMarketMenu artifactMarketMenu,
            TeleportMenu teleportMenu,
            ICustomMessageMenu customMessageMenu)
        {
            _miniMenu = minimenu;
            _buildMenu = buildMenu;
            _purchaseWielderMenu = purchaseWielderMenu;
            _selectionHandler = selectionHandler;
            _battleMenu = battleMenu;
            _claimMenu = claimMenu;
            _townInteractionMenu = purchaseTroopsMenu;
            _commanderLevelUpMenu = commanderLevelUpMenu;
            _tradingMenu = tradingMenu;
            _worldChoiceMenu = worldChoiceMenu;
            _worldConfirmMenu = worldConfirmMenu;
            _mapEntityViewManager = mapEntityViewManager;
            _worldLorePanel = worldLorePanel;
            _facade = facade;
            _notifications = notifications;
            _cameraSystem = cameraSystem;
            _hudStateHandler = hudStateHandler;
            _letterboxStoryText = letterboxStory;
            _storyText = storyText;
            _mapMessagePopup = mapMessagePopup;
            _humanAdventureController = humanAdventureController;
            _dialogue = dialogue;
            _soundManager = soundManager;
            _randomEventMenu = randomEventMenu;
            _dialogueMenu = dialogueMenu;
            _hostileJoinMenu = hostileJoinMenu;
            _gameSaver = gameSaver;
            _commanderViewManager = commanderViewManager;
            _onlineClientMenu = onlineClientMenu;
            _effectsManager = effectsManager;
            _postAdventureMenu = postAdventureMenu;
            _hudActionSignals = hudActionSignals;
            _clientSettings = clientSettings;
            _cameraController = cameraController;
            _defenceMenu = defenceMenu;
            _rallyInteractionMenu = rallyInteractionMenu;
            _dwellingInteractionMenu = dwellingInteractionMenu;
            _adventureNewRoundPopup = adventureNewRoundPopup;
            _artifactMarketMenu = artifactMarketMenu;
            _teleportMenu = teleportMenu;
            _gamepadTroopManagement = gamepadTroopManagement;
            _customMessageMenu = customMessageMenu;
            _menuSystemManager = menuSystemManager;
            // Hands this instance to the menu system manager so other systems can reach adventure
            // menus through it; Dispose passes null to undo this.
            _menuSystemManager.Set(this);
            
            // Each subscription here has a matching removal in Dispose; adding a handler here
            // without removing it there leaves the event source holding this instance after
            // disposal.
            _humanAdventureController.OnDeniedEntityInteraction += HandleDeniedEntityInteraction;
            _humanAdventureController.OnDeniedMove += HandleDeniedMove;
            _humanAdventureController.OnTradeInitiated += HandleTradeInitiated;

            // A finished save shows a centered notification with the localization key for a saved
            // game.
            _gameSaver.OnGameSaved += HandleGameSaved;
            
            // Opening research or the marketplace from the HUD only hides the mini menu; the menus
            // themselves are opened elsewhere.
            _hudActionSignals.OnOpenResearchMenu += HandleOpenResearchMenu;
            _hudActionSignals.OnOpenMarketplace += HandleOpenMarketPlace;
            
            _hudActionSignals.OnToggleInventory += HandleInventoryToggle;
            _hudActionSignals.OnToggleSpellbook += HandleSpellbookToggle;
            // Trades can start from the human controller or from the HUD, and both paths run the
            // same handler.
            _hudActionSignals.OnTradeInitiated += HandleTradeInitiated;
            _hudActionSignals.OnKingdomInfoHUDGamepadSelectionActive += HandleKingdomInfoHUDGamepadSelectionActive;
            // The HUD signal carries no translation parameters, so it is routed through a
            // two-argument wrapper that calls ShowCommanderNotification with an empty parameter
            // list.
            _hudActionSignals.ShowCommanderNotification += ShowCommanderNotificationSimple;
            
            _hudActionSignals.OnShowHud += ShowHud;
            _hudActionSignals.OnHideHud += HideHud;
        }

        /// <summary>
        /// Opening the spellbook closes all menus first; at UI size Medium or larger the whole HUD
        /// is hidden, and at smaller sizes only the DetailsClosed element stays visible.
        /// </summary>
        private void HandleSpellbookToggle(bool isOpen)
        {
            HideAll();

            if (isOpen)
            {
                if (_clientSettings.UISize >= HUDSmall.HUDUISize.Medium)
                {
                    _hudStateHandler.HideHUD();
                }
                else
                {
                    _hudStateHandler.HideAllExcept(AdventureHUDElement.DetailsClosed);
                }
            }
            else
            {
                // On close the HUD is restored only when the local team is not in battle, so
                // closing the spellbook during a battle does not bring the adventure HUD back over
                // it.
                var localTurnData = _facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId);
                if (!localTurnData.IsCurrentlyInBattle)
                {
                    _hudStateHandler.ShowHUD();
                }
            }
        }

        /// <summary>
        /// Same flow as the spellbook toggle: close everything, hide the HUD by UI size when
        /// opening, and restore it on close only outside battle.
        /// </summary>
        private void HandleInventoryToggle(bool isOpen)
        {
            HideAll();
            
            if (isOpen)
            {
                if (_clientSettings.UISize >= HUDSmall.HUDUISize.Medium)
                {
                    _hudStateHandler.HideHUD();
                }
                else
                {
                    _hudStateHandler.HideAllExcept(AdventureHUDElement.DetailsClosed);
                }
            }
            else
            {
                var localTurnData = _facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId);
                if (!localTurnData.IsCurrentlyInBattle)
                {
                    _hudStateHandler.ShowHUD();
                }
            }
        }

        /// <summary>
        /// Reverses the constructor: the manager reference is cleared first, then each event
        /// subscription is removed.
        /// </summary>
        public void Dispose()
        {
            // The cast picks the Set overload for the adventure menu system so the manager's
            // adventure slot is the one cleared.
            _menuSystemManager.Set((IAdventureMenuSystem)null);
            _menuSystemManager = null;
            
            _humanAdventureController.OnDeniedEntityInteraction -= HandleDeniedEntityInteraction;
            _humanAdventureController.OnDeniedMove -= HandleDeniedMove;
            _humanAdventureController.OnTradeInitiated -= HandleTradeInitiated;
            
            _gameSaver.OnGameSaved -= HandleGameSaved;
            
            _hudActionSignals.OnOpenResearchMenu -= HandleOpenResearchMenu;
            _hudActionSignals.OnOpenMarketplace -= HandleOpenMarketPlace;

            _hudActionSignals.OnToggleInventory -= HandleInventoryToggle;
            _hudActionSignals.OnToggleSpellbook -= HandleSpellbookToggle;
            _hudActionSignals.OnTradeInitiated -= HandleTradeInitiated;
            _hudActionSignals.OnKingdomInfoHUDGamepadSelectionActive -= HandleKingdomInfoHUDGamepadSelectionActive;
            _hudActionSignals.ShowCommanderNotification -= ShowCommanderNotificationSimple;
            
            _hudActionSignals.OnShowHud -= ShowHud;
            _hudActionSignals.OnHideHud -= HideHud;
        }

        /// <summary>
        /// Handler for the saver's OnGameSaved event.
        /// </summary>
        private void HandleGameSaved()
        {
            _notifications.ShowCenteredNotification("Common/GameSaved");
        }

        /// <summary>
        /// Maps each denied-move reason to a localization key and shows it at the cursor; any
        /// reason without a case throws ArgumentOutOfRangeException, so a new enum member must get
        /// a case here.
        /// </summary>
        public void HandleDeniedMove(DeniedMoveReason reason)
        {
            // Starts empty, but every branch that reaches ShowCursorNotification assigns a key;
            // the default branch throws before it is used.
            var key = "";
            switch (reason)
            {
                case DeniedMoveReason.OutOfMoves:
                    key = "Common/OutOfMovesNotification";
                    break;
                case DeniedMoveReason.BattlefieldOccupied:
                    key = "Common/DeniedMoveNotification/BattlefieldIsOccupied";
                    break;
                case DeniedMoveReason.NotYourTurn:
                    key = "Common/DeniedMoveNotification/NotYourTurn";
                    break;
                case DeniedMoveReason.NoPath:
                    key = "Common/DeniedMoveNotification/NoPath";
                    break;
                case DeniedMoveReason.Unexplored:
                    key = "Common/DeniedMoveNotification/Unexplored";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
            }
            ShowCursorNotification(key);
        }

        /// <summary>
        /// The payload chooses between a small notification attached to the entity and a full world
        /// lore panel; the lore panel path passes an empty effects string and no sound key.
        /// </summary>
        private void HandleDeniedEntityInteraction(OnDeniedEntityInteractionPayload payload)
        {
            if (payload.UseSmallerNotification)
            {
                ShowEntityNotification(payload.LocalizedMessage, payload.EntityId);
            }
            else
            {
                ShowWorldNotification(payload.EntityId, payload.CommanderId, payload.LocalizedEntityName, payload.LocalizedMessage, "");
            }
        }

        /// <summary>
        /// Opens either the gamepad troop manager or the trading menu for a trade between two
        /// commanders, with the HUD hidden and input disabled until it finishes.
        /// </summary>
        private void HandleTradeInitiated(TradeInitiatedPayload payload)
        {
            HideAll();
            _hudStateHandler.HideHUD();
            _humanAdventureController.DisableController();

            Async tradeItemAsync;
            // For a troop trade both commanders are passed as troop parents, the trading commander
            // first and the target second.
            if (payload.TradeTroops)
            {
                var firstParent = new TroopParentData(TroopParentType.Commander, payload.TradingCommanderId);
                var secondParent = new TroopParentData(TroopParentType.Commander, payload.TradeTargetCommanderId);
                tradeItemAsync = _gamepadTroopManagement.Show(firstParent, secondParent);
            }
            else
            {
                tradeItemAsync = _tradingMenu.Open(payload);
            }

            // After either menu completes, the HUD is set for the local player, input comes back,
            // and a Tutor command is sent with the trading and target commander ids in that order.
            tradeItemAsync.Then(() =>
            {
                _hudStateHandler.SetHUDStateForLocalPlayer();
                _humanAdventureController.EnableController();
                _facade.Commands.Tutor(payload.TradingCommanderId, payload.TradeTargetCommanderId);
            });
        }

        /// <summary>
        /// While the kingdom info HUD has gamepad selection, all HUD elements except the kingdom
        /// overview, notifications, utility buttons, chat button and end turn are hidden; losing
        /// selection resets the HUD for the local player.
        /// </summary>
        private void HandleKingdomInfoHUDGamepadSelectionActive(bool active)
        {
            if (active)
            {
                _hudStateHandler.HideAllExcept(AdventureHUDElement.KingdomOverview,
                    AdventureHUDElement.Notification, AdventureHUDElement.UtilityButtons, AdventureHUDElement.ChatButton, AdventureHUDElement.EndTurn);
            }
            else
            {
                _hudStateHandler.SetHUDStateForLocalPlayer();
            }
        }

        private void HandleOpenResearchMenu(int mapEntityId)
        {
            _miniMenu.Hide();
        }

        private void HandleOpenMarketPlace()
        {
            _miniMenu.Hide();
        }
        
        /// <summary>
        /// Shows the defeat screen with HUD and input off; nothing here restores them, since the
        /// post-adventure menu takes over.
        /// </summary>
        public void ShowLoseMenu(int teamId, string loseConditionText = "", string customText = "")
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();

            _postAdventureMenu.ShowDefeat(teamId, loseConditionText, customText);
        }

        /// <summary>
        /// Shows the victory screen after closing menus and disabling HUD and input.
        /// </summary>
        public void ShowWinMenu(AdventureGameResult payload)
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();

            // In a campaign whose state the menu system reports as invalid, the method returns
            // without showing victory, leaving HUD and input off; if the game mode cannot be read,
            // victory is shown.
            if (_menuSystem.TryGetGameModeForCurrentGame(out var gameMode))
            {
                if (gameMode == AdventureGameMode.Campaign)
                {
                    if(!_menuSystem.IsCampaignValid())
                        return;
                }
            }
            
            _postAdventureMenu.ShowVictory(payload);
        }

        /// <summary>
        /// Returns the random event menu's Async with a continuation that shows the HUD and enables
        /// input, so callers awaiting the result see the restored state.
        /// </summary>
        public Async ShowRandomEventMenu(RandomEventResult randomEventResult)
        {
            HideAll();
            _hudStateHandler.HideHUD();
            _humanAdventureController.DisableController();

            return _randomEventMenu.Open(randomEventResult).Then(() =>
            {
                _hudStateHandler.ShowHUD();
                _humanAdventureController.EnableController();
            });
        }

        /// <summary>
        /// Besides closing adventure menus, closes the general menu and hides the pause menu before
        /// opening the online client menu.
        /// </summary>
        public Async ShowOnlineClientMenu()
        {
            HideAll();
            _menuSystem.CloseMenu();
            // The manager is null after Dispose, so the null-conditional operators keep this call
            // from throwing if the signal arrives late.
            _menuSystemManager?.Main?.HidePause();
            _hudStateHandler?.HideHUD();
            _humanAdventureController?.DisableController();

            // If the online client menu is null the method returns null rather than an Async.
            return _onlineClientMenu?.Open().Then(() =>
            {
                _hudStateHandler?.ShowHUD();
                _humanAdventureController?.EnableController();
            });
        }

        /// <summary>
        /// Closes all menus before showing the new round popup; the popup is one of the menus
        /// HideAll closes, so a later HideAll hides it again.
        /// </summary>
        public void ShowNewRoundPopup(bool requireConfirm)
        {
            HideAll();
            _adventureNewRoundPopup.Show(requireConfirm);
        }

        /// <summary>
        /// Opens the town, rally point or dwelling recruitment menu for a recruitment pool's map
        /// entity, with an optional sound key played at the entity.
        /// </summary>
        public void PurchaseTroopToWielder(IRecruitmentPoolComponent recruitmentPool,
            int interactorId,
            TroopParentType troopParentType,
            string soundKey = null)
        {
            HideAll();

            //Attempt to force the creation of the view if the creation was delayed somehow but we are trying to access it now.
            if(!_mapEntityViewManager.HasView(recruitmentPool.MapEntity.Id))
            {
                var fogActor = _mapEntityViewManager.GetFogActor(recruitmentPool.MapEntity.Id);
                if(fogActor != null)
                {
                    Debug.LogError("Game has a fog actor but not a view. The game is trying to use the view before it has been created. Trying to force create the view.");
                    fogActor.HandleIsVisible();
                }
            }
            
            //Retrieve the view, will now have been force-created if it was needed
            var mapEntityView = GetMapEntityView(recruitmentPool.MapEntity.Id);
            
            // With no view and no fog actor, the menu cannot be placed, so an error is logged and
            // nothing opens; HideAll has already closed other menus at this point.
            if (mapEntityView is null)
            {
                Debug.LogError($"Failed to retrieve a view OR a fog actor (nothing has been created for it) for map entity:{recruitmentPool.MapEntity.NameKey}. at position:{recruitmentPool.MapEntity.Position}");
                return;
            }
            
            PlaySoundKeyForMapEntity(recruitmentPool.MapEntity.Id, soundKey);

            // The close-up camera is used only when the recruiter is a commander and the setting
            // is on; the true argument is passed only on this path and the artifact market path.
            if (troopParentType == TroopParentType.Commander && _clientSettings.EnableCloseupCamera)
            {
                _cameraSystem.StartTargetLeftFocus(mapEntityView.CameraNode, true);
            }

            _humanAdventureController.DisableController();
            // Only the resource HUD stays visible so the player can see costs while recruiting.
            _hudStateHandler.HideAllExcept(AdventureHUDElement.ResourceHUD);

            // Branch order matters: a town or settlement uses the town menu even if it also has a
            // rally point component; otherwise a rally point component selects the rally menu, and
            // everything else uses the dwelling menu.
            if (recruitmentPool.MapEntity.Category.IsTownOrSettlement())
            {
                // Each branch attaches the same restore step: HUD state for the local player,
                // camera focus stopped, input enabled.
                _townInteractionMenu.Show(recruitmentPool, interactorId).Then(() =>
                {
                    _hudStateHandler.SetHUDStateForLocalPlayer();
                    _cameraSystem.StopFocus();
                    _humanAdventureController.EnableController();
                });
            }
            else if (recruitmentPool.MapEntity.HasComponent<IRallyPointRecruitmentPoolComponent>())
            {
                _rallyInteractionMenu.Show(recruitmentPool, interactorId).Then(() =>
                {
                    _hudStateHandler.SetHUDStateForLocalPlayer();
                    _cameraSystem.StopFocus();
                    _humanAdventureController.EnableController();
                });
            }
            else
            {
                _dwellingInteractionMenu.Show(recruitmentPool, interactorId).Then(() =>
                {
                    _hudStateHandler.SetHUDStateForLocalPlayer();
                    _cameraSystem.StopFocus();
                    _humanAdventureController.EnableController();
                });
            }
        }

        /// <summary>
        /// Returns the entity's view, trying once to force-create it from a fog actor when the view
        /// is missing; returns null when there is still no view.
        /// </summary>
        private IMapEntityView GetMapEntityView(int mapEntityId)
        {
            if (!_mapEntityViewManager.HasView(mapEntityId))
            {
                var fogActor = _mapEntityViewManager.GetFogActor(mapEntityId);
                if (fogActor != null)
                {
                    // The entity may be unknown to the facade, so the log falls back to a
                    // placeholder name and the zero position.
                    var mapEntity = _facade.MapEntities.Get(mapEntityId);
                    var mapEntityName = mapEntity?.NameKey ?? "UnknownMapEntity";
                    var mapEntityPosition = mapEntity?.Position ?? Vector2Int.zero;
                    Debug.LogError($"Game has a fog actor but not a view. The game is trying to " +
                                   $"use the view before it has been created. Trying to force create the view. Name:{mapEntityName}. Position:{mapEntityPosition}");
                    // HandleIsVisible on the fog actor is what can create the view; the HasView
                    // check below decides whether that worked.
                    fogActor.HandleIsVisible();
                }
            }

            // For example, an id with a fog actor whose HandleIsVisible creates the view returns
            // that view; an id with neither view nor fog actor returns null.
            return !_mapEntityViewManager.HasView(mapEntityId) ? null : _mapEntityViewManager.GetView(mapEntityId);
        }

        /// <summary>
        /// Opens the defence menu for a map entity with only the resource HUD visible; no camera
        /// focus is used here.
        /// </summary>
        public void OpenDefenceMenu(IMapEntity mapEntity)
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideAllExcept(AdventureHUDElement.ResourceHUD);
            _defenceMenu.Show(mapEntity).Then(() =>
            {
                _hudStateHandler.SetHUDStateForLocalPlayer();
                _humanAdventureController.EnableController();
            });
        }

        /// <summary>
        /// Returns the skill chosen in the level-up menu, passing the menu's result through after
        /// the camera, HUD and input are restored.
        /// </summary>
        public Async<SkillReference?> ShowCommanderLevelUp(ITeamState team, ICommanderState commander, List<SkillReference> skills)
        {
            HideAll();

            _hudStateHandler.HideHUD();
            _humanAdventureController.DisableController();
            var view = _commanderViewManager.GetViewLookup(commander.Id);
            // Without a commander view or with close-ups disabled the camera is left where it is.
            if (view != null && _clientSettings.EnableCloseupCamera)
            {
                _cameraSystem.StartTargetLeftFocus(view.WorldTransform.MonoTransform);
            }
            // Clears the end-turn ready state before the menu opens so the turn cannot be marked
            // ready while a skill choice is pending.
            _hudActionSignals.TrySetEndTurnReady(false);

            return _commanderLevelUpMenu.Open(team, commander, skills).Then(reference =>
            {
                _cameraSystem.StopFocus();
                _hudStateHandler.ShowHUD();
                _humanAdventureController.EnableController();
                return reference;
            });
        }

        /// <summary>
        /// Opens the pre-battle menu for two commanders and their troop ids, moving the camera to
        /// the attacker first.
        /// </summary>
        public Async<bool> ShowBattleMenu(ICommanderState attackingCommander, int[] attackingTroopIds, 
            ICommanderState defendingCommander, int[] defendingTroopIds, Common.Map.MapFormat mapFormat)
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();
            var view = _commanderViewManager.GetViewLookup(attackingCommander.Id);
            // A missing attacker view only logs an error; the menu still opens without the camera
            // move.
            if (view == null)
            {
                Debug.LogError("Found no view for commander " + attackingCommander.Id);
            }
            else
            {
                var position = view.WorldPosition;
                // The attacker's world position is raised by one on z before being handed to the
                // camera controller.
                position.z += 1;
                _cameraController.MoveToPosition(position);
            }

            return _battleMenu.Open(attackingCommander, attackingTroopIds, defendingCommander, defendingTroopIds, mapFormat)
                .Then(isFinalized =>
                {
                    _hudStateHandler.ShowHUD();
                    _humanAdventureController.EnableController();
                });
        }

        /// <summary>
        /// Picks the local team's side from the battle statistics and opens the claim menu for that
        /// side's commander.
        /// </summary>
        public Async ShowClaimMenu(IBattleResult result)
        {
            HideAll();
            var localTeamId = _facade.Teams.LocalTeamInControlId;
            // If the attacker's team is the local team in control its stats are used, otherwise
            // the defender's; for example, local team 2 with attacker team 1 uses the defender
            // stats.
            var myStats = result.Statistics.Attacker.TeamId == localTeamId
                ? result.Statistics.Attacker
                : result.Statistics.Defender;

            return ShowClaimMenu(result.MapEntityId, myStats.Commander.Id, result.ClaimActions);
        }

        /// <summary>
        /// Opens the claim menu for an entity, focusing the close-up camera on its view when one
        /// exists; a missing view only skips the focus.
        /// </summary>
        public Async ShowClaimMenu(int mapEntityId, int claimingCommanderId, ClaimMapEntityAction[] claimActions)
        {
            HideAll();
            var mapEntityView = GetMapEntityView(mapEntityId);

            if (mapEntityView != null && _clientSettings.EnableCloseupCamera)
            {
                _cameraSystem.StartTargetLeftFocus(mapEntityView.CameraNode);
            }

            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();

            // When the claim menu finishes, the focus is stopped before input and HUD come back.
            return _claimMenu.Open(mapEntityId, claimingCommanderId, claimActions).Then(() =>
            {
                _cameraSystem.StopFocus();
                _humanAdventureController.EnableController();
                _hudStateHandler.ShowHUD();
            });
        }

        /// <summary>
        /// Hides only the battle menu, without the HideAll pass or any HUD or input change.
        /// </summary>
        public void HideBattleMenu()
        {
            _battleMenu.Hide();
        }

        /// <summary>
        /// Opens the purchase menu for an entity with only the resource HUD visible, restoring
        /// input and HUD when it closes.
        /// </summary>
        public void ShowPurchaseWielderMenu(IMapEntity mapEntity)
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideAllExcept(AdventureHUDElement.ResourceHUD);

            _purchaseWielderMenu.Open(mapEntity).Then(() =>
            {
                _humanAdventureController.EnableController();
                _hudStateHandler.SetHUDStateForLocalPlayer();
            });
        }

        /// <summary>
        /// Opens the artifact market for an entity and interactor, with the same view check and
        /// close-up focus as the recruitment path.
        /// </summary>
        public void ShowArtifactMarketMenu(int entityId, int interactorId)
        {
            HideAll();
            var mapEntityView = GetMapEntityView(entityId);

            // With no view the error log reads the entity from the facade and returns; other menus
            // have already been closed by HideAll.
            if(mapEntityView is null)
            {
                var mapEntity = _facade.MapEntities.Get(entityId);
                Debug.LogError($"Failed to retrieve a view OR a fog actor (nothing has been created for it) for map entity:{mapEntity.NameKey}. at position:{mapEntity.Position}");
                return;
            }

            if (_clientSettings.EnableCloseupCamera)
            {
                _cameraSystem.StartTargetLeftFocus(mapEntityView.CameraNode, true);
            }

            _humanAdventureController.DisableController();
            _hudStateHandler.HideAllExcept(AdventureHUDElement.ResourceHUD);

            _artifactMarketMenu.Show(entityId, interactorId).Then(() =>
            {
                _hudStateHandler.SetHUDStateForLocalPlayer();
                _cameraSystem.StopFocus();
                _humanAdventureController.EnableController();
            });
        }

        /// <summary>
        /// Returns the teleport menu's own Async so the caller receives the canceled flag and
        /// chosen index; the restore step is attached to it separately and does not change the
        /// result.
        /// </summary>
        public Async<(bool wasCanceled, int teleportChoiceIndex)> ShowTeleportMenu(Vector2Int[] positions, int mapEntityId)
        {
            HideAll();
            _humanAdventureController.DisableController();
            // The minimap stays visible so the teleport targets can be seen while choosing.
            _hudStateHandler.HideAllExcept(AdventureHUDElement.MiniMap);
            var async = _teleportMenu.Show(positions, mapEntityId);
            async.Then(result =>
            {
                _hudStateHandler.SetHUDStateForLocalPlayer();
                _humanAdventureController.EnableController();
            });

            return async;
        }

        /// <summary>
        /// Unlike most menus, this does not call HideAll or disable input; it hides the HUD and
        /// passes a close callback that shows the HUD again and returns a precompleted Async with
        /// true.
        /// </summary>
        public Async ShowGamepadTroopManagementMenu(TroopParentData? firstParent, TroopParentData? secondParent = null, TroopParentData? thirdParent = null)
        {
            _hudStateHandler.HideHUD();

            return _gamepadTroopManagement.Show(firstParent, secondParent, thirdParent, () =>
            {
                _hudStateHandler.ShowHUD();
                return Async.MakePrecompleted(true);
            });
        }

        /// <summary>
        /// Central close-everything step called at the start of almost every menu entry point;
        /// order is name info off, all menus closed, then OnHideAll raised.
        /// </summary>
        public void HideAll()
        {
            _nameViewer.SetInfoModeOff();
            HideAllExcept();
            OnHideAll.SafeInvoke();
        }

        /// <summary>
        /// Closes each menu field unless that exact object is passed in exceptions; Contains
        /// compares with Equals, so the menu instance itself must be passed.
        /// </summary>
        private void HideAllExcept(params object[] exceptions)
        {
            // Menus not listed in this method, such as the online client, dialogue,
            // post-adventure, teleport and world lore menus, are not closed by HideAll.
            if (!exceptions.Contains(_adventureNewRoundPopup))
            {
                _adventureNewRoundPopup.Hide();
            }
            if (!exceptions.Contains(_miniMenu))
            {
                _miniMenu.Hide();
            }
            if (!exceptions.Contains(_townInteractionMenu))
            {
                _townInteractionMenu.Close(false, false);
            }
            if (!exceptions.Contains(_commanderLevelUpMenu))
            {
                _commanderLevelUpMenu.ForceClose();
            }
            if (!exceptions.Contains(_tradingMenu))
            {
                _tradingMenu.Close(false);
            }
            if (!exceptions.Contains(_battleMenu))
            {
                _battleMenu.Hide();
            }
            if (!exceptions.Contains(_claimMenu))
            {
                _claimMenu.Hide();
            }
            if (!exceptions.Contains(_worldChoiceMenu))
            {
                _worldChoiceMenu.ForceClose();                
            }
            if (!exceptions.Contains(_worldConfirmMenu))
            {
                _worldConfirmMenu.HideMenu(false);
            }
            if (!exceptions.Contains(_letterboxStoryText))
            {
                _letterboxStoryText.ForceHide(playSound: false);
            }
            if (!exceptions.Contains(_storyText))
            {
                _storyText.ForceHide();
            }
            if (!exceptions.Contains(_mapMessagePopup))
            {
                _mapMessagePopup.Hide(false);
            }
            if (!exceptions.Contains(_randomEventMenu))
            {
                _randomEventMenu.Hide();
            }
            if (!exceptions.Contains(_hostileJoinMenu))
            {
                _hostileJoinMenu.ForceClose();
            }
            
            if (!exceptions.Contains(_buildMenu))
            {
                _buildMenu.Close(false, false);
            }
            if (!exceptions.Contains(_gamepadTroopManagement))
            {
                _gamepadTroopManagement.Hide(false);
            }
            if (!exceptions.Contains(_purchaseWielderMenu))
            {
                _purchaseWielderMenu.Close(false, false);
            }
            if (!exceptions.Contains(_defenceMenu))
            {
                _defenceMenu.Hide(false);
            }
            if (!exceptions.Contains(_artifactMarketMenu))
            {
                _artifactMarketMenu.Close(false, false);
            }
            if (!exceptions.Contains(_customMessageMenu))
            {
                _customMessageMenu.Hide(false);
            }
        }

        /// <summary>
        /// Opens the battle menu for a finished battle; HUD and input come back only if the current
        /// team is local, so on another team's turn they stay off.
        /// </summary>
        public Async<bool> ShowBattleMenu(IBattleResult result)
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();

            return _battleMenu.Open(result)
                .Then(isFinalized =>
                {
                    if (_facade.Teams.IsCurrentLocal)
                    {
                        _humanAdventureController.EnableController();
                        _hudStateHandler.ShowHUD();
                    }
                });
        }

        /// <summary>
        /// Shows a choice menu for a map entity with header, body and button labels, and returns
        /// the menu's pair of integers after restoring camera, HUD and input.
        /// </summary>
        public Async<(int, int)> ShowWorldMenu(int entityId, ICommanderState commanderState, string header,
            string body, List<string> buttons, string soundKey = null)
        {
            HideAll();
            PlaySoundKeyForMapEntity(entityId, soundKey);

            _humanAdventureController.DisableController();
            // The selection and resource HUD elements stay visible while choosing.
            _hudStateHandler.HideAllExcept(
                AdventureHUDElement.SelectionHUD,
                AdventureHUDElement.ResourceHUD);
            // The view can be null, and then the close-up camera does not focus on it.
            var mapEntityView = GetMapEntityView(entityId);

            if (mapEntityView != null && _clientSettings.EnableCloseupCamera)
            {
                _cameraSystem.StartTargetLeftFocus(mapEntityView.CameraNode);
            }

            return _worldChoiceMenu.ShowMenu(commanderState, header, body, buttons)
                .Then(result =>
                {
                    _cameraSystem.StopFocus();
                    _hudStateHandler.ShowHUD();
                    _humanAdventureController.EnableController();
                    return result;
                });
        }
        
        /// <summary>
        /// Closes other menus and disables input, but leaves the HUD alone and attaches no restore
        /// step; re-enabling input is left to the callbacks or the caller.
        /// </summary>
        public Async ShowCustomMessageMenu(string localizedHeader, string localizedBody, string localizedNegativeButton, string localizedPositiveButton, Action negativeButtonCallback, Action positiveButtonCallback, bool negativeButtonEnabled = true, bool positiveButtonEnabled = true)
        {
            HideAll();
            _humanAdventureController.DisableController();
            
            return _customMessageMenu.Show(localizedHeader, localizedBody, localizedNegativeButton, localizedPositiveButton, negativeButtonCallback, positiveButtonCallback, negativeButtonEnabled, positiveButtonEnabled);
        }
        
        /// <summary>
        /// Variant of the world menu that lists rewards and penalties and places the menu for a
        /// commander id instead of a commander state.
        /// </summary>
        public Async<(int, int)> ShowWorldMenu(int entityId, int commanderId, string header, string body,
            List<RuntimeRewardDataContainer> rewards, List<RuntimePenaltyDataContainer> penalties, string soundKey = null)
        {
            HideAll();
            PlaySoundKeyForMapEntity(entityId, soundKey);

            _humanAdventureController.DisableController();
            _hudStateHandler.HideAllExcept(AdventureHUDElement.ResourceHUD,
                AdventureHUDElement.ResourceHUD);
            var mapEntityView = GetMapEntityView(entityId);

            if (mapEntityView != null && _clientSettings.EnableCloseupCamera)
            {
                _cameraSystem.StartTargetLeftFocus(mapEntityView.CameraNode);
            }

            // The result is passed through unchanged after the camera, HUD and input are restored.
            return _worldChoiceMenu.ShowMenuAtPoint(commanderId, header, body, rewards, penalties)
                .Then(result =>
                {
                    _cameraSystem.StopFocus();
                    _hudStateHandler.ShowHUD();
                    _humanAdventureController.EnableController();
                    return result;
                });
        }

        /// <summary>
        /// Shows a confirm menu with a cost and returns its bool and int result; no camera focus is
        /// started, so none is stopped.
        /// </summary>
        public Async<(bool, int)> ShowConfirmWorldMenu(int entityId, string header, string body, Cost cost, string soundKey = null)
        {
            HideAll();
            PlaySoundKeyForMapEntity(entityId, soundKey);

            _humanAdventureController.DisableController();
            _hudStateHandler.HideAllExcept(
                AdventureHUDElement.SelectionHUD,
                AdventureHUDElement.ResourceHUD);

            return _worldConfirmMenu.ShowMenuAtPoint(header, body, cost)
                .Then((result) =>
                {
                    _hudStateHandler.ShowHUD();
                    _humanAdventureController.EnableController();
                    return result;
                });
        }
        
        /// <summary>
        /// Shows the world lore panel at an entity's menu node; without an entity view it returns a
        /// precompleted Async and plays no sound or effect.
        /// </summary>
        public Async ShowWorldNotification(int entityId, int commanderId, string localizedHeader, string localizedBody, string localizedEffects, string soundKey = null, bool showBuffEffect = false)
        {
            if(!_mapEntityViewManager.HasView(entityId))
            {
                return Async.MakePrecompleted();
            }

            // The HasView check above guarantees a view, so the fog actor path in GetMapEntityView
            // is not taken here.
            var mapEntityView = GetMapEntityView(entityId);
            
            PlaySoundKeyForMapEntity(entityId, soundKey);
            
            // The buff effect is applied only when requested and the commander has a view.
            if (showBuffEffect)
            {
                if (_commanderViewManager.HasView(commanderId))
                {
                    _effectsManager.Apply(BuffEffectId, _commanderViewManager.GetViewLookup(commanderId));
                }
            }
            
            // Does not call HideAll or touch input, so the panel can appear over the map while
            // play continues.
            return _worldLorePanel.Show(entityId, commanderId, mapEntityView.MenuNode, localizedHeader, localizedBody, localizedEffects);
        }

        /// <summary>
        /// Thin forwarder; the key and parameters go to the notification service unchanged.
        /// </summary>
        public void ShowCenteredNotification(string key, params object[] parameters)
        {
            _notifications.ShowCenteredNotification(key, parameters);
        }
        
        public void ShowCenteredNotificationHeavy(string key, params object[] parameters)
        {
            _notifications.ShowCenteredNotificationHeavy(key, parameters);
        }

        /// <summary>
        /// Plays the entity's sound, shows rewards at the entity's tile position, then applies the
        /// buff effect if requested and a commander view exists.
        /// </summary>
        public void ShowRewardWorldNotification(int commanderId, int entityId, List<RuntimeRewardDataContainer> rewardDataContainers, string soundKey = null, bool showBuffEffect = false)
        {
            PlaySoundKeyForMapEntity(entityId, soundKey);
            // Reads the entity from the facade to get its position; the overload taking a tile
            // position does the actual showing.
            ShowRewardWorldNotification(commanderId, _facade.MapEntities.Get(entityId).Position, rewardDataContainers);
            
            if (showBuffEffect)
            {
                var hasView = _commanderViewManager.HasView(commanderId);
                if (hasView)
                {
                    _effectsManager.Apply(BuffEffectId, _commanderViewManager.GetViewLookup(commanderId));
                }
            }
        }

        /// <summary>
        /// Plays the entity's sound and shows penalties at the entity's tile position.
        /// </summary>
        public void ShowPenaltyWorldNotification(int commanderId, int entityId, List<RuntimePenaltyDataContainer> penaltyDataContainers, string soundKey = null)
        {
            PlaySoundKeyForMapEntity(entityId, soundKey);
            ShowPenaltyWorldNotification(commanderId, _facade.MapEntities.Get(entityId).Position, penaltyDataContainers);
        }

        public void ShowRewardWorldNotification(int commanderId, Vector2Int rewardTilePos, List<RuntimeRewardDataContainer> rewardDataContainers)
        {
            _notifications.ShowReward(commanderId, rewardTilePos, rewardDataContainers);
        }

        public void ShowCommanderLevelUpNotification(int commanderId)
        {
            _notifications.ShowLevelUpNotification(commanderId);
        }

        public void ShowPenaltyWorldNotification(int commanderId, Vector2Int rewardTilePos, List<RuntimePenaltyDataContainer> penaltyDataContainers)
        {
            _notifications.ShowPenalty(commanderId, rewardTilePos, penaltyDataContainers);
        }

        /// <summary>
        /// Posts the artifact gain sound event without a position, then shows the artifact rewards
        /// for the commander.
        /// </summary>
        public void ShowRewardWorldNotification(int commanderId, params ArtifactTypes[] artifacts)
        {
            _soundManager.PostEvent("Adventure_GainArtifact");
            _notifications.ShowReward(commanderId, artifacts);
        }

        /// <summary>
        /// Only the team that owns the entity sees the siege change; with no sound key given, the
        /// sound event name is built from the claim state's name after the Adventure_SiegeChange_
        /// prefix.
        /// </summary>
        public void ShowToggleSiegeWorldNotification(int entityId, MapEntityClaimState state, string soundKey = null)
        {
            var teamId = _facade.MapEntities.GetOwningTeamId(entityId);
            if (_facade.Teams.LocalTeamInControlId == teamId)
            {
                _notifications.ShowSiegeChangeNotification(entityId, state);
                if (!string.IsNullOrEmpty(soundKey))
                {
                    PlaySoundKeyForMapEntity(entityId, soundKey);
                }
                else
                {
                    PlaySoundKeyForMapEntity(entityId, $"Adventure_SiegeChange_{state}");
                }
            }
        }


        /// <summary>
        /// Plays a claim sound for whichever local side is involved and shows a claim notification
        /// only to the team that performed the action.
        /// </summary>
        public void ShowClaimedWorldNotification(OnMapEntityClaimedPayload claimPayload)
        {
            var teamOwningTeamId = _facade.MapEntities.GetOriginalOwningTeamId(claimPayload.MapEntityId);
            // Despite its name this holds the interacting commander's team id, which every
            // comparison below uses.
            var interactorId = _facade.Commanders.Get(claimPayload.InteractorId).TeamId;

            // The entity's claimable component supplies an optional custom sound key for the
            // claimer.
            var soundKey = _facade.MapEntities.Get(claimPayload.MapEntityId)
                .GetComponent<IClaimableComponent>()
                .SoundKey;
            
            // Sound choice order: a custom key for the local claimer, else a sound named from the
            // action for the local claimer, else a losing sound named from the action for the
            // local original owner; other teams hear nothing.
            if(!String.IsNullOrEmpty(soundKey) && _facade.Teams.LocalTeamInControlId == interactorId)
            {
                PlaySoundKeyForMapEntity(claimPayload.MapEntityId, soundKey);
            }
            else if (_facade.Teams.LocalTeamInControlId == interactorId)
            {
                PlaySoundKeyForMapEntity(claimPayload.MapEntityId, $"Adventure_ClaimAction_{claimPayload.Action}");
            }
            else if (_facade.Teams.LocalTeamInControlId == teamOwningTeamId)
            {
                PlaySoundKeyForMapEntity(claimPayload.MapEntityId, $"Adventure_LoseClaimAction_{claimPayload.Action}");
            }

            //If you have performed the action, show the notification
            if (_facade.Teams.LocalTeamInControlId == interactorId)
            {
                // Only the claimer reaches this block; everyone else returns with no notification.
                var mapEntity = _facade.MapEntities.Get(claimPayload.MapEntityId);
                var blueprint = _facade.MapEntities.GetBlueprint(mapEntity.BlueprintId);
                var incomeComponentBlueprint = blueprint.GetComponentBlueprint<IncomeGeneratorComponent>();

                //Show additional benefit notification for claiming building that gives resources
                if (incomeComponentBlueprint != null && claimPayload.Action == ClaimMapEntityAction.Claim)
                {
                    var incomePerLevel = incomeComponentBlueprint.IncomePerLevel;
                    // Entities without a level component are treated as level 1.
                    var currentBuildingTier = 1;
                    var levelComponent = _facade.MapEntities.Get(claimPayload.MapEntityId).GetComponent<ILevelComponent>();
                    if (levelComponent != null)
                    {
                        currentBuildingTier = levelComponent.Level;
                    }
                    // Finds the income entry for the current level; for example, a level component
                    // at 3 looks up the entry with Level 3, and no match gives null.
                    var incomeComponentBlueprintIncomePerLevel = incomePerLevel.Find(x => x.Level == currentBuildingTier);
                    
                    // The resource notification is used only when the entry exists and lists at
                    // least one resource; otherwise the plain claim notification is shown.
                    if (incomeComponentBlueprintIncomePerLevel?.Definition.Resources != null && 
                        incomeComponentBlueprintIncomePerLevel.Definition.Resources.Length > 0)
                    {
                        _notifications.ShowClaimNotificationWithResources(claimPayload.MapEntityId, claimPayload.Action, incomeComponentBlueprintIncomePerLevel);
                        return;
                    }
                    
                    _notifications.ShowClaimNotification(claimPayload);

                    return;
                }
                
                _notifications.ShowClaimNotification(claimPayload);
                return;
            }
        }

        /// <summary>
        /// The sound is played only when a key is given and the entity has a view; the notification
        /// is shown either way.
        /// </summary>
        public void ShowPillageWorldNotification(OnBuildingPillagedPayload pillagedPayload, string soundKey = null)
        {

            if (!string.IsNullOrEmpty(soundKey))
            {
                PlaySoundKeyForMapEntity(pillagedPayload.EntityId, soundKey);
            }
                
            _notifications.ShowPillageNotification(pillagedPayload);
        }

        /// <summary>
        /// Restores input and the local HUD and stops the camera focus; the story text paths below
        /// do not do this themselves.
        /// </summary>
        public void ResetCameraFocus()
        {
            _humanAdventureController.EnableController();
            _hudStateHandler.SetHUDStateForLocalPlayer();
            _cameraSystem.StopFocus();
        }

        /// <summary>
        /// Shows story text with an optional story camera focus on a target object; input and HUD
        /// are left off when the text closes.
        /// </summary>
        public Async ShowStoryText(string localizedHeader, string localizedBody, string soundKey, GameObject target, CameraFocusPointType targetDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed)
        {
            HideAll();

            _humanAdventureController.DisableController();

            // A null target skips the story focus but the text is still shown.
            if (target != null)
            {
                _cameraSystem.StartStoryFocus(target.transform, targetDistance, instantBlend, panningOffset, panningSpeed);
            }
            
            _hudStateHandler.HideHUD();

            return _storyText.Show(localizedHeader, localizedBody, soundKey).Then(() =>
            {
                
            });
        }

        /// <summary>
        /// Letterbox variant of the story text, with the same camera, input and HUD handling and no
        /// restore step.
        /// </summary>
        public Async ShowLetterboxStoryText(string localizedHeader, string localizedBody, string soundKey, GameObject target, CameraFocusPointType targetDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed)
        {
            HideAll();

            _humanAdventureController.DisableController();
            
            if(target != null)
            {
                _cameraSystem.StartStoryFocus(target.transform, targetDistance, instantBlend, panningOffset, panningSpeed);
            }
            
            _hudStateHandler.HideHUD();

            return _letterboxStoryText.Show(localizedHeader, localizedBody, soundKey).Then(() =>
            {
                
            });
        }

        /// <summary>
        /// Plays the pickup effect on the commander view, then runs the letterbox story text
        /// focused on that commander with default blend, no panning offset and zero panning speed.
        /// </summary>
        public Async ShowPickupAndWinSequence(string localizedHeader, string localizedBody, string soundKey, int commanderId, CameraFocusPointType targetDistance)
        {
            HideAll();
            
            var commanderView = _commanderViewManager.GetViewLookup(commanderId);
            _effectsManager.Apply(PickupEffectId, commanderView);
            
            return ShowLetterboxStoryText(localizedHeader, localizedBody, soundKey, commanderId, targetDistance, false, Vector2.zero, 0.0f);
        }
        
        /// <summary>
        /// Looks up the commander's game object for the story focus; with no commander view the
        /// target is null and only the text is shown.
        /// </summary>
        public Async ShowLetterboxStoryText(string localizedHeader, string localizedBody, string soundKey, int commanderId, CameraFocusPointType targetDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed)
        {
            HideAll();

            /*###
             * Story Focus - Camera focus
             */
            var target = _commanderViewManager.GetViewLookup(commanderId)?.WorldTransform.MonoTransform.gameObject;
            
            _humanAdventureController.DisableController();
            
            if(target != null)
            {
                _cameraSystem.StartStoryFocus(target.transform, targetDistance, instantBlend, panningOffset, panningSpeed);
            }
            
            _hudStateHandler.HideHUD();
            
            
            /*###
             * Story Focus - Text 
             */
            return _letterboxStoryText.Show(localizedHeader, localizedBody, soundKey);
        }

        /// <summary>
        /// Shows a hint popup with HUD and input off; the popup is told whether a target exists,
        /// and the story focus uses no blend and no panning.
        /// </summary>
        public Async ShowHintPopup(string localizedHeader, string localizedBody, GameObject target, CameraFocusPointType targetDistance)
        {
            HideAll();

            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();

            if(target != null)
            {
                _cameraSystem.StartStoryFocus(target.transform, targetDistance, false, Vector2.zero, 0);
            }

            return _mapMessagePopup.Show(localizedHeader, localizedBody, target != null).Then(()=>
            {

            });
        }

        /// <summary>
        /// Forwards to the dialogue service without hiding menus or changing input.
        /// </summary>
        public void ShowCommanderText(ICommanderState commander, string textKey)
        {
            _dialogue.ShowDialogue(commander, textKey);
        }

        public void ShowEntityNotification(string notificationKey, int entityId)
        {
            _notifications.ShowEntityNotification(notificationKey, entityId);
        }

        public void ShowEntitySiegeLootNotification(string notificationKey, int entityId)
        {
            _notifications.ShowEntitySiegeLootNotification(notificationKey, entityId);
        }

        public void ShowCursorNotification(string notificationKey)
        {
            _notifications.ShowCursorNotification(notificationKey);
        }


        public void ShowCommanderNotification(string notificationKey, int commanderId, params object[] translationParameters)
        {
            _notifications.ShowCommanderNotification(notificationKey, commanderId, translationParameters);
        }
        
        /// <summary>
        /// Adapter for the HUD signal that carries only a key and a commander id.
        /// </summary>
        private void ShowCommanderNotificationSimple(string notificationKey, int commanderId)
        {
            ShowCommanderNotification(notificationKey, commanderId);
        }

        /// <summary>
        /// Shows a dialogue definition for an interaction with HUD and input off, restoring input
        /// and the local HUD state when it completes.
        /// </summary>
        public Async ShowDialogue(DialogueDefinition dialogue, DialogueInteractionPayload interactionPayload, CommanderReference interactingCommanderReference)
        {
            HideAll();
            _humanAdventureController.DisableController();
            _hudStateHandler.HideHUD();

            return _dialogueMenu.ShowDialogue(dialogue, interactionPayload, interactingCommanderReference).Then(() =>
            {
                _humanAdventureController.EnableController();
                _hudStateHandler.SetHUDStateForLocalPlayer();
            });
        }

        /// <summary>
        /// Asks the local player whether a hostile commander joins; when the current team is not
        /// local, returns a precompleted false without showing anything.
        /// </summary>
        public Async<bool> ShowHostileJoinMenu(ICommanderState attackingCommander, ICommanderState defendingCommander, HostileJoinType type)
        {
            if (!_facade.Teams.IsCurrentLocal)
            {
                return Async<bool>.MakePrecompleted(false);
            }

            HideAll();
            _hudStateHandler.HideHUD();
            _humanAdventureController.DisableController();
            if (_clientSettings.EnableCloseupCamera)
            {
                // Focus target order: the defender's view, else the attacker's view, else the
                // defender's stored building view, else the attacker's; with none found the camera
                // stays put.
                var view = _commanderViewManager.GetViewLookup(defendingCommander.Id) ?? _commanderViewManager.GetViewLookup(attackingCommander.Id);
                if (view != null)
                {
                    _cameraSystem.StartTargetLeftFocus(view.WorldTransform.MonoTransform);
                }
                else
                {
                    if (_mapEntityViewManager.TryGetView(defendingCommander.StoredBuildingId, out var mapEntityView) 
                        || _mapEntityViewManager.TryGetView(attackingCommander.StoredBuildingId, out mapEntityView))
                    {
                        _cameraSystem.StartTargetLeftFocus(mapEntityView.WorldTransform.MonoTransform);
                    }
                }
            }
            // The menu's bool result is returned to the caller after the camera, HUD and input are
            // restored.
            return _hostileJoinMenu.ShowMenu(attackingCommander, defendingCommander, type).Then(result =>
                {
                    _cameraSystem.StopFocus();
                    _hudStateHandler.ShowHUD();
                    _humanAdventureController.EnableController();
                });
        }

        /// <summary>
        /// Plays a sound event positioned at an entity's view object; a null or empty key, or an
        /// entity without a view, plays nothing.
        /// </summary>
        private void PlaySoundKeyForMapEntity(int mapEntityId, string soundKey)
        {
            if(string.IsNullOrEmpty(soundKey) || !_mapEntityViewManager.HasView(mapEntityId))
            {
                return;
            }
            
            var view = _mapEntityViewManager.GetView(mapEntityId);
            _soundManager.PostEvent(soundKey, view.WorldTransform.MonoTransform.gameObject);
        }
        
        /// <summary>
        /// Shows the mini menu for an entity, hiding the selection HUD and wielder list while it is
        /// open.
        /// </summary>
        public void ShowMapEntityMiniMenu(int entityId)
        {
            HideAll();

            // The build menu gets a second close with different arguments here, after the one
            // HideAll already made.
            _buildMenu.Close(false, true);
            
            _hudStateHandler.HideHUDElements(AdventureHUDElement.SelectionHUD, AdventureHUDElement.WielderList);

            // Wait receives the HUD action chosen in the mini menu, which decides below whether
            // the HUD comes back.
            _miniMenu.Show(entityId).Wait(hudActionType =>
            {
                var localTurnData = _facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId);
                //If the action is not recapture then skip this step, because we do not want to enable HUD while still browsing targeting recapture skills
                if (hudActionType != HUDActionType.Recapture && !localTurnData.IsCurrentlyInBattle)
                {
                    _hudStateHandler.ShowHUD();
                }
            });
        }

        public void HideMapEntityMiniMenu()
        {
            _miniMenu.Hide();
        }

        /// <summary>
        /// Opens the build menu for a build site, or retargets it if it is already open.
        /// </summary>
        public void ShowBuildMenu(int buildSiteId, bool keepSelectionOnClose = false)
        {
            HideAll();
            _miniMenu.Hide();
            
            // An id of -1 means no build site, so the camera is left alone. Any other id with no
            // view gives a null view, and the camera is then left alone too.
            if (buildSiteId != -1 && _clientSettings.EnableCloseupCamera)
            {
                var mapEntityView = GetMapEntityView(buildSiteId);
                if (mapEntityView != null)
                    _cameraSystem.StartTargetLeftFocus(mapEntityView.CameraNode);
            }
            
            // When the build menu is already open, a click sound plays and the site is switched
            // before Show is called again.
            if (_buildMenu.IsOpen)
            {
                _soundManager.PostEvent("Common_DefaultClick");
                _buildMenu.SetBuildSite(buildSiteId, keepSelectionOnClose);
            }

            _humanAdventureController.DisableController();
            _hudStateHandler.HideAllExcept(AdventureHUDElement.ResourceHUD);
            
            // On close the selected map entity is cleared along with the usual HUD, camera and
            // input restore.
            _buildMenu.Show(buildSiteId, keepSelectionOnClose).Then(() =>
            {
                _selectionHandler.ClearMapEntity();
                _hudStateHandler.SetHUDStateForLocalPlayer();
                _cameraSystem.StopFocus();
                _humanAdventureController.EnableController();
            });
        }

        /// <summary>
        /// Closes the build menu only when it is open, with the same arguments as the mini menu
        /// path.
        /// </summary>
        public void HideBuildMenu()
        {
            if (_buildMenu.IsOpen)
            {
                _buildMenu.Close(false, true);
            }
        }

        public bool IsBuildMenuOpen()
        {
            return _buildMenu.IsOpen;
        }

        /// <summary>
        /// Handler for the HUD's show signal; both handlers forward straight to the HUD state
        /// handler.
        /// </summary>
        private void ShowHud()
        {
            _hudStateHandler.ShowHUD();
        }

        private void HideHud()
        {
            _hudStateHandler.HideHUD();
        }
    }
}
