/*
 * Turns adventure command events and HUD signals into menus, popups and notifications for the
 * local player. Initialize reports the current play activity, subscribes handlers to facade
 * command events, selection changes and HUD action signals, and waits for scene loading before
 * replaying any pending game or battle result. Dispose removes those same subscriptions. Many
 * handlers create an Async, register it with the command waiter under a named key, and complete it
 * when a menu closes or a delay ends; these waiters are kept in a list that Tick prunes and
 * Dispose force-completes. Popups that must not overlap go through one shared AsyncQueue, and a
 * few flags (game won, level-up menu open, fade to black) carry state from one event to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bitwave.Platform;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Adventure.Maps;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Client.Game;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Penalties;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using Fennelia.Cartography;
using SongsOfConquest.Common.Entities;
using HostileJoinType = SongsOfConquest.Common.Adventure.FightOrFlight.HostileJoinType;

namespace SongsOfConquest.Client.Adventure.Menu
{
    /// <summary>
    /// Zenject calls Initialize once after construction, Tick every frame and Dispose on teardown.
    /// Subscriptions exist only between Initialize and Dispose.
    /// </summary>
    public class ReactiveAdventureMenuSystem : IInitializable, IDisposable, ITickable
    {
        private readonly IClientSyncStateLookup _clientSyncStateLookup;

        private readonly IAdventureHUDStateHandler _hudStateHandler;
        private IClientAdventureFacade _facade;

        private IMenuSystemManager _menuSystemManager;
        private IAdventureMenuSystem _adventureMenuSystem;
        private IGame _game;
        private NetworkLocation _networkLocation;
        private ISceneLoadingWaiter _sceneLoadingWaiter;
        private ILocalizationHandler _localizationHandler;
        private ICommanderViewManager _commanderViewManager;
        private ISoundManager _soundManager;
        private ICartographyConverter _converter;
        private IHUDActionSignals _actionSignals;
        private IBattleResult _battleResult;
        private ICampaignStateHandler _campaignStateHandler;
        private IClientSettings _clientSettings;
        private IActivityManager _activityManager;
        private IAsyncTaskProcessor _asyncTaskProcessor;
        private ITime _time;
        /// <summary>
        /// Not injected. HandleLoadingFinished finds it in the loaded scene, so
        /// HandleBattleInitiated depends on loading having finished first.
        /// </summary>
        private SceneTransitionHandler _sceneTransitionHandler;
        private ISelectionHandler _selectionHandler;
        private IMapEntityViewManager _mapEntityViewManager;
        private ILavaNetManager _lavaNetManager;
        private IAdventureNotification _notifications;
        /// <summary>
        /// The fields marked Inject or InjectOptional are filled by field injection. The two
        /// optional ones may stay null and are checked before use.
        /// </summary>
        [Inject] private ICommandWaiter _commandWaiter;
        [Inject] private ISkillLookup _skillLookup;
        [Inject] private IFogManager _fogManager;
        /// <summary>
        /// A non-null value makes HandleLoadingFinished show the online client menu instead of
        /// running the desync check.
        /// </summary>
        [InjectOptional] private INewHost _newHost;
        [InjectOptional] private IClientDisconnectMenu _clientDisconnectMenu;
        [Inject] private IPlatformNameManager _platformNameManager;

        /// <summary>
        /// Objects handed back by message triggers. They stay alive until
        /// HandleTriggerSeriesCompleted destroys them all at once.
        /// </summary>
        private List<GameObject> _targetsToDestroy = new List<GameObject>();
        
        /// <summary>
        /// Set by HandleWinConditionComplete and reset only in Initialize. While set, random event
        /// menus are suppressed.
        /// </summary>
        private bool _isGameWon;
        /// <summary>
        /// True while a queued level-up menu is pending or open. It makes
        /// HandleCommanderSkillSelection ignore further requests until the player has picked a
        /// skill.
        /// </summary>
        private bool _levelUpMenuAsyncRunning;
        /// <summary>
        /// Runs queued popups one after another, so level-up, hostile-join and flee popups never
        /// overlap. It is disposed in Dispose.
        /// </summary>
        private readonly AsyncQueue _asyncQueue = new AsyncQueue();

        /// <summary>
        /// Everything is constructor-injected except the fields marked Inject. battleResult is
        /// optional; when it is present, HandleLoadingFinished replays it after loading, unless a
        /// game result is also present.
        /// </summary>
        [Inject]
        public ReactiveAdventureMenuSystem(IClientAdventureFacade facade,
            IAdventureMenuSystem adventureMenuSystem,
            IMenuSystemManager menuSystemManager,
            IGame game,
            NetworkLocation networkLocation,
            ISceneLoadingWaiter sceneLoadingWaiter,
            ILocalizationHandler localizationHandler,
            ICommanderViewManager commanderViewManager,
            ISoundManager soundManager,
            ICartographyConverter converter,
            IHUDActionSignals actionSignals,
            [InjectOptional] IBattleResult battleResult,
            IClientSettings clientSettings,
            IActivityManager activityManager,
            IAsyncTaskProcessor asyncTaskProcessor,
            ITime time,
            ISelectionHandler selectionHandler,
            IMapEntityViewManager mapEntityViewManager,
            ILavaNetManager lavaNetManager,
            IAdventureNotification notifications,
            IClientSyncStateLookup clientSyncStateLookup,
            IAdventureHUDStateHandler hudStateHandler,
            ICampaignStateHandler campaignStateHandler)
        {
            _facade = facade;
            _menuSystemManager = menuSystemManager;
            _adventureMenuSystem = adventureMenuSystem;
            _game = game;
            _networkLocation = networkLocation;
            _sceneLoadingWaiter = sceneLoadingWaiter;
            _localizationHandler = localizationHandler;
            _commanderViewManager = commanderViewManager;
            _soundManager = soundManager;
            _converter = converter;
            _actionSignals = actionSignals;
            _battleResult = battleResult;
            _clientSettings = clientSettings;
            _activityManager = activityManager;
            _asyncTaskProcessor = asyncTaskProcessor;
            _time = time;
            _selectionHandler = selectionHandler;
            _mapEntityViewManager = mapEntityViewManager;
            _lavaNetManager = lavaNetManager;
            _notifications = notifications;
            _clientSyncStateLookup = clientSyncStateLookup;
            _hudStateHandler = hudStateHandler;
            _campaignStateHandler = campaignStateHandler;
        }

        public void Initialize()
        {
            // Both SinglePlayer and Competitive report the single-player activity. Any unlisted
            // mode yields null, and then no activity is set at all.
            ActivityName? activityName = _facade.Level.StartInfo.Mode switch
            {
                AdventureGameMode.SinglePlayer => ActivityName.PlayingSinglePlayer,
                AdventureGameMode.Competitive => ActivityName.PlayingSinglePlayer,
                AdventureGameMode.Party => ActivityName.ExplorationPartiesPlayingCoop,
                AdventureGameMode.Coop => ActivityName.ExplorationPartiesPlayingMultiplayer,
                _ => null
            };

            if (activityName != null)
            {
                // Only the coop-party activity needs a party size, clamped to at least 1. For
                // example, playerCount 0 gives 1. The 0 used for other activities is never read,
                // because PartySize is null for them.
                var targetCount = activityName == ActivityName.ExplorationPartiesPlayingCoop
                    ? Mathf.Max(_game.properties.playerCount, 1) : 0;
                var mapName = _facade.Level.GetMap().Metadata.Name;
                // If the map name is also a localization key, the activity is marked as a key to
                // look up. Otherwise the name is sent as raw text.
                var details = new ActivityString(_localizationHandler.HasKey(mapName) ? ActivityStringType.LocalizationKey : ActivityStringType.Raw, mapName);
                // The party fields are filled only for the coop-party activity. The max size never
                // falls below the current size: playerCount 3 with maxPlayers 2 gives PartySize 3
                // and PartyMaxSize 3.
                var activityDetails = new DynamicActivityData
                {
                    OverrideDetails = details,
                    PartySize = activityName == ActivityName.ExplorationPartiesPlayingCoop
                        ? targetCount : null,
                    PartyMaxSize = activityName == ActivityName.ExplorationPartiesPlayingCoop
                        ? Mathf.Max(_game.properties.maxPlayers, targetCount) : null,
                    PartyID = activityName == ActivityName.ExplorationPartiesPlayingCoop
                        ? _game.properties.gameId : null
                };

                _activityManager.SetActivity(activityName.Value, ref activityDetails);
            }

            // Every subscription in this block has a matching removal in Dispose. Add or remove
            // handlers in both places together.
            _facade.Commands.OnMapEntityCreated += HandleMapEntityCreated;
            _facade.Commands.OnTeamKilled += HandleTeamKilled;
            _facade.Commands.OnTeamLost += HandleTeamLost;
            _facade.Commands.OnBattleInitiated += HandleBattleInitiated;
            _facade.Commands.OnBattleResult += HandleBattleResult;
            _facade.Commands.OnHostileFled += HandleHostileFled;
            _facade.Commands.OnWinConditionComplete += HandleWinConditionComplete;
            _facade.Commands.OnCommanderSkillSelection += HandleCommanderSkillSelection;
            _facade.Commands.OnCommanderAttackInitiated += HandleCommanderAttackInitiated;
            _facade.Commands.OnMapEntitySiegeStateChanged += HandleMapEntitySiegeStateChanged;
            _facade.Commands.OnTrigger += HandleTrigger;
            _facade.Commands.OnTriggerSeriesCompleted += HandleTriggerSeriesCompleted;
            _facade.Commands.OnFadeToBlack += HandleFadeToBlack;
            _facade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
            _facade.Commands.OnBuildingPillaged += HandleBuildingPillaged;
            _facade.Commands.OnRandomEvent += HandleRandomEvent;
            _facade.Commands.OnAttackCancelled += HandleAttackCancelled;
            _facade.Commands.OnHostileOffersToJoin += HandleHostileOffersToJoin;
            _facade.Commands.OnCommanderGainedXP += HandleGainedXP;
            _facade.Commands.OnClientDisconnected += HandleClientDisconnected;
            _facade.Commands.OnHostMigrated += HandleHostMigrated;
            _facade.Commands.OnNewTurn += HandleNewTurn;
            _facade.Commands.OnTurnQueueUpdated += HandleTurnQueueUpdated;
            _facade.Commands.OnNewRound += HandleNewRound;
            _facade.Commands.OnClientSyncStateChanged += HandleClientSyncStateChanged;
            _facade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;
            _facade.Commands.OnMagicGateStatusChanged += HandleMagicGateStatusChanged;

            _selectionHandler.OnMapEntityChanged += HandleMapEntityChanged;

            _actionSignals.OnTogglePurchaseWielder += HandlePurchaseWielderClicked;
            _actionSignals.OnManageDefence += HandleDefenceClicked;
            _actionSignals.OnToggleRazeOccupy += HandleToggleSiegeMode;

            // Deferred until the scene has loaded, because HandleLoadingFinished needs scene
            // objects and may open result menus right away.
            _sceneLoadingWaiter.Wait(HandleLoadingFinished);
            _isGameWon = false;
        }

        public void Dispose()
        {
            // Mirrors the subscriptions made in Initialize.
            _facade.Commands.OnMapEntityCreated -= HandleMapEntityCreated;
            _facade.Commands.OnTeamKilled -= HandleTeamKilled;
            _facade.Commands.OnTeamLost -= HandleTeamLost;
            _facade.Commands.OnBattleInitiated -= HandleBattleInitiated;
            _facade.Commands.OnBattleResult -= HandleBattleResult;
            _facade.Commands.OnHostileFled -= HandleHostileFled;
            _facade.Commands.OnWinConditionComplete -= HandleWinConditionComplete;
            _facade.Commands.OnCommanderSkillSelection -= HandleCommanderSkillSelection;
            _facade.Commands.OnCommanderAttackInitiated -= HandleCommanderAttackInitiated;
            _facade.Commands.OnMapEntitySiegeStateChanged -= HandleMapEntitySiegeStateChanged;
            _facade.Commands.OnTrigger -= HandleTrigger;
            _facade.Commands.OnTriggerSeriesCompleted -= HandleTriggerSeriesCompleted;
            _facade.Commands.OnFadeToBlack -= HandleFadeToBlack;
            _facade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
            _facade.Commands.OnBuildingPillaged -= HandleBuildingPillaged;
            _facade.Commands.OnRandomEvent -= HandleRandomEvent;
            _facade.Commands.OnAttackCancelled -= HandleAttackCancelled;
            _facade.Commands.OnHostileOffersToJoin -= HandleHostileOffersToJoin;
            _facade.Commands.OnCommanderGainedXP -= HandleGainedXP;
            _facade.Commands.OnClientDisconnected -= HandleClientDisconnected;
            _facade.Commands.OnHostMigrated -= HandleHostMigrated;
            _facade.Commands.OnNewTurn -= HandleNewTurn;
            _facade.Commands.OnTurnQueueUpdated -= HandleTurnQueueUpdated;
            _facade.Commands.OnNewRound -= HandleNewRound;
            _facade.Commands.OnClientSyncStateChanged -= HandleClientSyncStateChanged;
            _facade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
            _facade.Commands.OnMagicGateStatusChanged -= HandleMagicGateStatusChanged;

            _selectionHandler.OnMapEntityChanged -= HandleMapEntityChanged;

            _actionSignals.OnTogglePurchaseWielder -= HandlePurchaseWielderClicked;
            _actionSignals.OnManageDefence -= HandleDefenceClicked;
            _actionSignals.OnToggleRazeOccupy -= HandleToggleSiegeMode;

            // Any waiter still open when this object goes away would leave its command waiting.
            // Each one is completed here and logged, so the game can continue.
            foreach ((Async waiter, string name) in _activeCommandWaiters)
            {
                if (!waiter.IsCompleted)
                {
                    Debug.LogError($"[{nameof(ReactiveAdventureMenuSystem)}] A command waiter ({name}) was not completed before dispose! This might soft lock the game unless we force complete it. Attempting force complete.");
                    waiter.Complete();
                }
            }

            // Clears the tracked waiters so none are completed a second time. The queue is
            // disposed only after all waiters are released.
            _activeCommandWaiters.Clear();
            _asyncQueue.Dispose();
        }

        private void HandleFadeToBlack()
        {
            // Read by the next trigger handled for a local team, which passes it on to message
            // triggers. HandleTrigger resets it once that trigger is processed.
            _didFadeToBlack = true;
        }

        private void HandleNewRound(OnNewRoundPayload obj)
        {
            // A new round closes every adventure menu, whatever the payload holds.
            _adventureMenuSystem.HideAll();
        }

        private void HandleTurnQueueUpdated(OnTurnQueueUpdatedPayload payload)
        {
            // Menus are closed as soon as the current turn no longer belongs to a local team.
            if (!_facade.Teams.IsCurrentLocal)
            {
                _adventureMenuSystem.HideAll();

                //display a little notification to help the player learn they've left the simultanious turn
                if (_facade.Teams.CurrentTurnStyle == TurnStyle.SimultaneousPerFaction
                    && payload.OldRound.RoundNumber == payload.NewRound.RoundNumber
                    && payload.OldRound.CurrentTurn.Teams.Any(attd => attd.TeamId == _facade.Teams.LocalTeamInControlId))
                {
                    _notifications.ShowCenteredNotificationHeavy("Adventure/Notification/LeftSimTurnGroup");
                }
            }
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // The new-round popup is shown only in online games.
            if (_lavaNetManager.currentGame.isOnline)
            {
                foreach (AdventureTurnTeamData attd in payload.NewTurn.Teams)
                {
                    // The first living local team found in the new turn decides the popup. The
                    // returns make sure it is shown only once, even when several local teams are
                    // in the turn.
                    if (attd.IsAlive && _facade.Teams.GetIsLocal(attd.TeamId))
                    {
                        // With turn timers enabled or a non-standard turn style the popup gets
                        // false; a standard turn style without timers gets true.
                        if (_facade.MapSettings.TurnTimesEnabled || _facade.Teams.CurrentTurnStyle != TurnStyle.Standard)
                        {
                            _adventureMenuSystem.ShowNewRoundPopup(false);
                            return;
                        }

                        _adventureMenuSystem.ShowNewRoundPopup(true);
                        return;
                    }
                }
            }
        }

        private void HandleRoundDataUpdated(OnRoundDataUpdated roundData)
        {
            // Only remote clients in non-standard turn styles react here. Host-side or
            // standard-turn games return at once.
            if (_networkLocation != NetworkLocation.Remote || _facade.Teams.CurrentTurnStyle == TurnStyle.Standard)
            {
                return;
            }

            // No notification if the update touches the local team itself, or if the local team is
            // already ready to end its turn.
            if (roundData.Mappings.Any(x => x.TeamId == _facade.Teams.LocalTeamInControlId))
            {
                return;
            }

            if (_facade.Teams.GetTurnData(_facade.Teams.LocalTeamInControlId).IsReadyToEndTurn)
            {
                return;
            }

            //if this round data update contains a battle, notify the player
            bool hasBattle = false;
            // Stops at the first mapping that puts a team into waiting for a battle result. One
            // such mapping is enough to warn the player.
            foreach (UpdateRoundDataMapping mapping in roundData.Mappings)
            {
                if (mapping.RoundDataAction == UpdateRoundDataAction.SetToWaitingForBattleResult)
                {
                    hasBattle = true;
                    break;
                }
            }

            if (hasBattle)
            {
                _notifications.ShowCenteredNotificationHeavy("Adventure/Notification/EnterBattle");
            }
        }

        private void HandleMagicGateStatusChanged(MagicGateNotificationCommand.Response response)
        {
            // Discovered picks the unlocked tip. Every other status picks the locked tip.
            string key = response.Status == MagicGateStatus.Discovered ? "MapEntities/MagicGate/UnlockedTip" : "MapEntities/MagicGate/LockedTip";
            _adventureMenuSystem.ShowWorldNotification(response.MapEntityId, response.CommanderId, string.Empty, _localizationHandler.GetText(key), string.Empty, null, false);
        }

        private void HandlePurchaseWielderClicked()
        {
            // Does nothing when no map entity is selected.
            if (_selectionHandler.SelectedMapEntity != null)
            {
                _adventureMenuSystem.ShowPurchaseWielderMenu(_selectionHandler.SelectedMapEntity);
            }
        }

        private void HandleHostMigrated(OnHostMigratedPayload payload)
        {
            // The payload is not read, which is why HandleLoadingFinished can call this with null.
            _adventureMenuSystem.ShowOnlineClientMenu();
        }

        private void HandleClientSyncStateChanged(OnClientSyncStateChangedPayload payload)
        {
            bool hasDesync = false;
            // Teams with a negative client id are skipped. hasDesync is overwritten on each
            // checked team, but the loop breaks as soon as one client is not InSync, so it ends
            // true only if such a client was found.
            foreach (ITeamState teamState in _facade.Teams.All)
            {
                int clientId = _facade.Teams.GetClientForTeam(teamState.Id);
                if (clientId >= 0)
                {
                    hasDesync = _clientSyncStateLookup.GetState(clientId).StateType != ClientSyncStateType.InSync;
                    if (hasDesync)
                    {
                        break;
                    }
                }
            }

            if (hasDesync)
            {
                // The payload is not read. HandleLoadingFinished passes an empty one just to run
                // this check after loading.
                _adventureMenuSystem.ShowOnlineClientMenu();
            }
        }

        private void HandleClientDisconnected(ClientDisconnectedPayload payload)
        {
            _adventureMenuSystem.ShowOnlineClientMenu();
            // The disconnect menu is optional and is opened only when it was bound.
            _clientDisconnectMenu?.Open();
        }

        private void HandleGainedXP(CommanderGainedXpPayload payload)
        {
            // XP gained by any team other than the local team in control is ignored.
            if (payload.Commander.TeamId != _facade.Teams.LocalTeamInControlId)
            {
                return;
            }

            //as it is right now, this notification needs to be fired so the move menu is shown when tutoring, as the notification hides it
            if (payload.LevelsGained > 0)
            {
                // After a level-up, skill selection starts only if the commander has unspent
                // points or there are skills to choose. The menu itself is shown later, in
                // HandleCommanderSkillSelection.
                _adventureMenuSystem.ShowCommanderLevelUpNotification(payload.Commander.Id);
                if (payload.Commander.HasUnspentSkillPoints() || _skillLookup.GetChoosableSkills(_facade.Teams, payload.Commander, _facade.InstanceRandomSeed, forceSkillDropCurve: false).Count > 0)
                {
                    _facade.Commands.InitiateSkillSelectionForCommander(payload.Commander.Id);
                }
            }
            else
            {
                // XP without a level-up shows a notification only when it came from tutoring, and
                // that notification includes the amount gained.
                if (payload.Source == XpSource.Tutoring)
                {
                    _notifications.ShowCommanderNotification("Adventure/Notification/WasTutored", payload.Commander.Id, payload.XpGained);
                }
            }
        }

        private void HandleLoadingFinished()
        {
            // The transition handler lives in the loaded scene, so it can only be found once
            // loading has finished.
            _sceneTransitionHandler = UnityEngine.Object.FindObjectOfType<SceneTransitionHandler>();
            // A finished game result takes precedence over a pending battle result. The battle
            // result replayed here checks for dead local teams, unlike results that arrive as
            // events.
            if (_facade.Result != null)
            {
                HandleWinConditionComplete(_facade.Result);
            }
            else if (_battleResult != null)
            {
                HandleBattleResult(_battleResult, true);
            }

            if (_newHost != null)
            {
                HandleHostMigrated(null);
            }
            else
            {
                HandleClientSyncStateChanged(new OnClientSyncStateChangedPayload()); //now that we're done loading, show desync box if needed
            }
        }

        /// <summary>
        /// Marks the game as won and stops disconnect and host-migration handling, so those menus
        /// cannot open over the end screen.
        /// </summary>
        private void HandleWinConditionComplete(AdventureGameResult payload)
        {
            _isGameWon = true;
            _facade.Commands.OnClientDisconnected -= HandleClientDisconnected;
            _facade.Commands.OnHostMigrated -= HandleHostMigrated;

            // The win menu appears only if the winning partnership includes a local human team.
            // For example, with partnership teams 1 and 2 where team 2 is a local human, it is
            // shown.
            if (_facade.Teams.GetPartnershipByPartnershipId(payload.WinningPartnershipId).TeamsInPartnership.Any(teamId => _facade.Teams.GetIsLocal(teamId) && _facade.Teams.Get(teamId).IsHumanPlayer()))
            {
                _adventureMenuSystem.ShowWinMenu(payload);
            }
        }

        private bool AllLocalTeamsDead()
        {
            // True when no local team is alive. This includes the case where there are no local
            // teams at all.
            return !_facade.Teams.All.Any(x => _facade.Teams.GetIsLocal(x.Id) && x.IsAlive);
        }

        private void HandleBattleInitiated()
        {
            // The battle state is synced only after the screen has gone dark. This needs
            // _sceneTransitionHandler, which is set once loading has finished.
            _sceneTransitionHandler.TransitionToDark().Wait(() =>
            {
                _menuSystemManager.Main.SyncBattleState(false, _game, _networkLocation, GameMode.Battle);
            });
        }

        private void HandleMapEntityCreated(int entityId)
        {
            var mapEntity = _facade.MapEntities.Get(entityId);
            // Unknown ids are ignored. Of the new entities, only buildings and building sites show
            // the claim notification.
            if (mapEntity != null)
            {
                if (mapEntity.Category == MapEntityCategory.Building || mapEntity.Category == MapEntityCategory.BuildingSite)
                {
                    string claimHeader = "Adventure/Notification/ClaimHeader";
                    _adventureMenuSystem.ShowEntitySiegeLootNotification(claimHeader, entityId);
                }
            }
        }

        private void HandleTeamKilled(int teamId)
        {
            // A killed local human team shows just a short defeat notice if another local human
            // team is still alive. Otherwise it is treated as a full loss, with empty texts.
            if (_facade.Teams.GetIsLocal(teamId) && _facade.Teams.Get(teamId).IsHumanPlayer())
            {
                if (IsThereLivingLocalHumanTeamsOtherThanThisOne(teamId))
                {
                    // The waiter holds the command flow for 1.5 seconds while the notice is on
                    // screen.
                    Async defeatNotification = new Async();
                    RegisterCommandWaiter(defeatNotification, "TeamKilled");
                    _adventureMenuSystem.ShowCenteredNotification("Adventure/PostAdventureMenu/DefeatTitle");
                    _asyncTaskProcessor.Delay(1.5f, _time).Wait(() =>
                    {
                        defeatNotification.Complete();
                    });
                }
                else
                {
                    // This is the same path a TeamLost event takes, so the lose menu and its
                    // unsubscribing logic live in one place.
                    HandleTeamLost(new OnTeamLostPayload() { TeamId = teamId, LoseConditionText = string.Empty, CustomText = string.Empty });
                }
            }
            else if (_facade.Teams.IsInPartnership(teamId, _facade.Teams.LocalTeamInControlId))
            {
               // A defeated partner of the local team in control is announced by its platform
               // name. The announcement is held for 1.5 seconds, just like the local defeat
               // notice.
               Async partnerDiedNotification = new Async();
               string partnerName = _platformNameManager.GetName(_facade.Teams.Get(teamId));
               RegisterCommandWaiter(partnerDiedNotification, "PartnerDied");
               _adventureMenuSystem.ShowCenteredNotificationHeavy("Adventure/Notification/PartnerDefeated", partnerName);
               _asyncTaskProcessor.Delay(1.5f, _time).Wait(() =>
               {
                  partnerDiedNotification.Complete();
               });
            }
        }

        private void HandleTeamLost(OnTeamLostPayload payload)
        {
            // The lose menu appears only when the lost team is a local human and no other local
            // human team is still alive. Disconnect and host-migration handling stop before it
            // opens.
            if (_facade.Teams.GetIsLocal(payload.TeamId) && _facade.Teams.Get(payload.TeamId).IsHumanPlayer() && !IsThereLivingLocalHumanTeamsOtherThanThisOne(payload.TeamId))
            {
                _facade.Commands.OnClientDisconnected -= HandleClientDisconnected;
                _facade.Commands.OnHostMigrated -= HandleHostMigrated;

                _adventureMenuSystem.ShowLoseMenu(payload.TeamId, payload.LoseConditionText, payload.CustomText);
            }
        }

        private bool IsThereLivingLocalHumanTeamsOtherThanThisOne(int teamId)
        {
            // Returns false before the game has started, whatever the teams are. During that time
            // a killed local team always goes to the lose path.
            return _facade.IsGameStarted && _facade.Teams.All.Any(t =>
                t.Id != teamId && t.IsAlive && t.IsHumanPlayer() && _facade.Teams.GetIsLocal(t.Id));
        }

        private void HandleRandomEvent(RandomEventResult result)
        {
            // Random events are ignored after a win, and also when they belong to remote or AI
            // teams.
            if (_isGameWon)
            {
                return;
            }

            if (_facade.Teams.GetIsRemoteOrAI(result.TeamId))
            {
                return;
            }

            _adventureMenuSystem.ShowRandomEventMenu(result);
        }

        private void HandleCommanderSkillSelection(ICommanderState commander, List<SkillReference> skills)
        {
            // Only local teams that are in the current turn get the level-up menu.
            if (_facade.Teams.GetIsRemoteOrAI(commander.TeamId) || _facade.Teams.IsNotInCurrentTurn(commander.TeamId))
            {
                return;
            }

            // Drops the request while another level-up menu is pending. The callback below starts
            // a fresh selection afterwards if points remain.
            if (_levelUpMenuAsyncRunning)
            {
                return;
            }

            _levelUpMenuAsyncRunning = true;
            ITeamState team = _facade.Teams.Get(commander.TeamId);
            var commandWaiterAsync = new Async();
            // The waiter is registered only when the queued popup starts. This way the command
            // flow is held for the menu itself and not while earlier popups are still open.
            _asyncQueue.Enqueue<SkillReference?>(() =>
                {
                    RegisterCommandWaiter(commandWaiterAsync, "CommanderSkillSelection");

                    return _adventureMenuSystem.ShowCommanderLevelUp(team, commander, skills);
                })
                .Wait(selectedSkill =>
                {
                    // A null result chooses no skill and does not start another selection.
                    if (selectedSkill != null)
                    {
                        _facade.Commands.ChooseCommanderSkill(commander.Id, selectedSkill.Value);
                    }

                    commandWaiterAsync.Complete();
                    _levelUpMenuAsyncRunning = false;

                    // One skill is picked per menu, and the menu opens again while unspent points
                    // remain. For example, 2 points means two menus in a row.
                    if (commander.UnspentSkillPoints > 0 && selectedSkill != null)
                    {
                        _facade.Commands.InitiateSkillSelectionForCommander(commander.Id);
                    }
                });
        }

        private void HandleCommanderAttackInitiated(ICommanderState attackingCommander, ICommanderState defendingCommander, MapFormat map, int[] attackingTroopIds, int[] defendingTroopIds)
        {
            // A battle between two remote or AI commanders opens no menu on this client.
            if (_facade.Teams.GetIsRemoteOrAI(attackingCommander.TeamId) && _facade.Teams.GetIsRemoteOrAI(defendingCommander.TeamId))
            {
                return;
            }

            // The main menu and codex are closed first, so they do not stay open on top of the
            // battle menu.
            _menuSystemManager.Main.CloseMenu();
            _menuSystemManager.Main.HideCodex();
            _adventureMenuSystem.ShowBattleMenu(attackingCommander, attackingTroopIds, defendingCommander, defendingTroopIds, map);
        }

        private void HandleAttackCancelled(OnAttackCancelledPayload payload)
        {
            // The battle menu is hidden before the outcome is announced.
            _adventureMenuSystem.HideBattleMenu();

            ICommanderState attacker = _facade.Commanders.Get(payload.AttackingCommanderId);
            ICommanderState defender = _facade.Commanders.Get(payload.DefendingCommanderId);

            // If the local team in control was the defender, a centered retreat notice is shown.
            // Otherwise a commander notice is shown when the fog value at the attacker's tile
            // equals FogManager.Unexplored.
            if (_facade.Teams.LocalTeamInControlId == defender.TeamId)
            {
                _notifications.ShowCenteredNotificationHeavy("Adventure/Notification/BattleRetreat");
            }
            else if (_fogManager.GetFog(attacker.Position.x, attacker.Position.y) == FogManager.Unexplored)
            {
                _notifications.ShowCommanderNotification("Adventure/Notification/BattleRetreat", payload.AttackingCommanderId);
            }
        }

        private void HandleHostileOffersToJoin(OnHostileOffersToJoinPayload payload)
        {
            ICommanderState attacker = _facade.Commanders.Get(payload.AttackingCommanderId);
            // Ignored if the attacker no longer exists or belongs to a remote or AI team.
            if (attacker == null || _facade.Teams.GetIsRemoteOrAI(attacker.TeamId))
            {
                return;
            }

            // Party offers wait 1 second before being queued. All other types are queued at once.
            if (payload.Type == HostileJoinType.Party)
            {
                _asyncTaskProcessor.Delay(1.0f, _time).Wait(() => { QueueJoinPopup(payload); });
            }
            else
            {
                QueueJoinPopup(payload);
            }
        }

        private void QueueJoinPopup(OnHostileOffersToJoinPayload payload)
        {
            // Both commanders are looked up when the popup is queued, not when it is shown.
            ICommanderState attackingCommander = _facade.Commanders.Get(payload.AttackingCommanderId);
            ICommanderState defendingCommander = _facade.Commanders.Get(payload.DefendingCommanderId);
            _asyncQueue.Enqueue(() =>
                {
                    return _adventureMenuSystem.ShowHostileJoinMenu(attackingCommander, defendingCommander, payload.Type);
                })
                .Wait(result =>
                {
                    // Party and WantsToQuest offers always disband the joining commander, even
                    // when the menu returns false. For other types, a false result makes the
                    // attacker attack with flight handling.
                    if (result || payload.Type == HostileJoinType.Party || payload.Type == HostileJoinType.WantsToQuest)
                    {
                        _facade.Commands.DisbandJoiningHostileCommander(attackingCommander.Id, payload.DefendingCommanderId);
                    }
                    else
                    {
                        _facade.Commands.Attack(payload.AttackingCommanderId, payload.DefendingCommanderId, AttackCommanderCommand.FightOrFlightHandling.Flight);
                    }
                });
        }

        /// <summary>
        /// Each entry pairs a waiter with its prefixed key. Tick removes finished entries, and
        /// Dispose completes the ones still open.
        /// </summary>
        private readonly List< (Async, string) > _activeCommandWaiters = new();
        private void RegisterCommandWaiter(Async waiter, string name, float maxDuration = float.MaxValue)
        {
	        // The class name is put in front of the key: "BattleResult" becomes
	        // "ReactiveAdventureMenuSystem_BattleResult". Every call in this class uses the
	        // default maxDuration.
	        string key = $"{GetType().Name}_{name}";
	        _activeCommandWaiters.Add((waiter, key));
            _commandWaiter.Wait(waiter, key,  maxDuration: maxDuration);
        }

        public void Tick()
        {
            // The loop runs backwards, so RemoveAt does not shift entries that have not been
            // checked yet.
            for (int i = _activeCommandWaiters.Count - 1; i >= 0; i--)
            {
	            if (_activeCommandWaiters[i].Item1.IsCompleted)
	            {
                    _activeCommandWaiters.RemoveAt(i);
	            }
            }
        }

        private void HandleBattleResult(IBattleResult result)
        {
            // Results that arrive as events never check for dead local teams. Only the result
            // replayed after loading does.
            HandleBattleResult(result, false);
        }

        private void HandleBattleResult(IBattleResult result, bool checkDeadTeams)
        {
            Async commandWaiterAsync = new Async();
            // The waiter is registered before any branch runs, and every branch below completes it
            // exactly once.
            RegisterCommandWaiter(commandWaiterAsync, "BattleResult");

            // "Local" here means the team is neither remote nor AI.
            bool isAttackerLocalFull = !_facade.Teams.GetIsRemoteOrAI(result.Statistics.Attacker.TeamId);
            bool isDefenderLocalFull = !_facade.Teams.GetIsRemoteOrAI(result.Statistics.Defender.TeamId);
            bool isDraw = result.Statistics.Attacker.Outcome == BattleOutcome.Draw || result.Statistics.Defender.Outcome == BattleOutcome.Draw;
            // The battle menu opens only when a local team fought and the battle was not a draw.
            bool isBattleMenuAvailable = (isAttackerLocalFull || isDefenderLocalFull) && !isDraw;

            //dont show claim menu on defender
            bool showClaimMenu = isAttackerLocalFull && result.Statistics.Attacker.Outcome == BattleOutcome.Win && result.ClaimActions.Length > 0;

            if (isBattleMenuAvailable)
            {
                _adventureMenuSystem.ShowBattleMenu(result).Wait(wasFinalized =>
                {
                    // If the menu closes without being finalized, the waiter is completed at once
                    // and nothing else is shown.
                    if (wasFinalized)
                    {
                        if (checkDeadTeams && AllLocalTeamsDead())
                        {
                            commandWaiterAsync.Complete();
                            _facade.Commands.OnClientDisconnected -= HandleClientDisconnected;
                            _facade.Commands.OnHostMigrated -= HandleHostMigrated;

                            // The lose menu names the attacker's team if the attacker lost. Any
                            // other outcome names the defender's team.
                            int deadTeam = result.Statistics.Attacker.Outcome == BattleOutcome.Loss ? result.Statistics.Attacker.TeamId : result.Statistics.Defender.TeamId;
                            _adventureMenuSystem.ShowLoseMenu(deadTeam, "", "");
                        }
                        else if (showClaimMenu)
                        {
                            // Here the waiter stays open until the claim menu closes.
                            _adventureMenuSystem.ShowClaimMenu(result).Wait(() =>
                            {
                                commandWaiterAsync.Complete();
                            });
                        }
                        else
                        {
                            commandWaiterAsync.Complete();
                        }
                    }
                    else
                    {
                        commandWaiterAsync.Complete();
                    }
                });
            }
            else
            {
                if (showClaimMenu)
                {
                    // Without a battle menu, the claim menu is opened but not waited on, and the
                    // waiter is completed right away.
                    _adventureMenuSystem.ShowClaimMenu(result);
                    commandWaiterAsync.Complete();
                }
                else
                {
                    commandWaiterAsync.Complete();
                }
            }
        }

        private void HandleHostileFled(HostileFledPayload payload)
        {
            // Only fleeing from a local attacker is announced.
            if (_facade.Teams.GetIsRemoteOrAI(_facade.Commanders.Get(payload.AttackingCommanderId).TeamId))
            {
                return;
            }

            Async commandWaiterAsync = new Async();
            RegisterCommandWaiter(commandWaiterAsync, "HostileFled");

            string headerText = _localizationHandler.GetText("Adventure/FightOrFlight/Flee/Header");
            // The experience reward is formatted into the text, and the experience sprite is added
            // at the end.
            string mainText =
                _localizationHandler.GetText("Adventure/FightOrFlight/Flee/Text", payload.ExperienceReward).AppendExperienceSprite();
            string buttonText = _localizationHandler.GetText("Adventure/FightOrFlight/Flee/OKButton");
            // Texts are built now, but the message shows only when its turn in the queue comes.
            // The waiter is completed when the message closes, and the message result is ignored.
            _asyncQueue.Enqueue(() =>
            {
                return _menuSystemManager.Main.ShowMessage(
                    headerText,
                    mainText,
                    buttonText,
                    _facade.Teams.LocalTeamInControl.FactionIndex, _facade.Teams.LocalTeamInControlId, "Common_TheyFleePopupOpen");
            }).Wait(_ => { commandWaiterAsync.Complete(); });
        }

        /// <summary>
        /// Set by HandleFadeToBlack and passed to message triggers. Because a trigger for another
        /// team returns early, the flag is kept until the next trigger that is handled locally.
        /// </summary>
        private bool _didFadeToBlack = false;
        private void HandleTrigger(OnTriggerPayload payload)
        {
            ICommanderState interactingCommander = _facade.Commanders.Get(payload.InteractingCommanderId);

            // Starts out true when the interacting commander's team is local. For the sources
            // listed below it is also true when the triggering commander's team is local.
            var localInteracting = !_facade.Teams.GetIsRemoteOrAI(payload.InteractingCommanderTeamId);
            switch (payload.Source)
            {
                case TriggerExecutedCommand.TriggerSource.EncounterOnTriggerUse:
                case TriggerExecutedCommand.TriggerSource.SelfTriggered:
                case TriggerExecutedCommand.TriggerSource.CommanderInteraction:
                case TriggerExecutedCommand.TriggerSource.ExploreMapEntity:
                case TriggerExecutedCommand.TriggerSource.ClaimMapEntity:
                case TriggerExecutedCommand.TriggerSource.CommanderDefeated:
                case TriggerExecutedCommand.TriggerSource.DestroyMapEntity:
                    localInteracting = localInteracting || !_facade.Teams.GetIsRemoteOrAI(payload.TriggerCommanderTeamId);
                    break;
            }
            //dont run triggers for others
            if (localInteracting == false)
            {
                return;
            }

            // Triggers that pass the locality check are sent on by type. Types not listed here do
            // nothing except reset the fade flag.
            ICommanderDefinition commanderDefinition = _facade.Commanders.GetDefinition(payload.InteractingCommanderId);

            switch (payload.TriggerData.Type)
            {
                case TriggerType.MessageTrigger:
                {
                    var playTriggerResult = MessageTriggerUtility.HandleMessageTrigger(payload.TriggerData.MessageData, 
                        _localizationHandler, _facade, _soundManager, _commanderViewManager, _converter, 
                        _adventureMenuSystem, _clientSettings, commanderDefinition, interactingCommander, _didFadeToBlack);

                    // The utility may hand back a scene object that must outlive this trigger. It
                    // is kept until the whole trigger series completes.
                    if (playTriggerResult.targetToDestroy != null)
                    {
                        _targetsToDestroy.Add(playTriggerResult.targetToDestroy);
                    }

                    // The returned waiter holds the command flow until the message has finished
                    // playing.
                    RegisterCommandWaiter(playTriggerResult.waiter, "MessageTrigger");
                    break;
                }
                case TriggerType.DialogueTrigger:
                {
                    DialogueInteractionPayload interactionPayload = new DialogueInteractionPayload
                    {
                        InteractingCommanderId = payload.InteractingCommanderId,
                    };
                    // The waiter returned by the dialogue holds the command flow until the
                    // dialogue ends.
                    RegisterCommandWaiter( _adventureMenuSystem.ShowDialogue(payload.TriggerData.DialogueDefinition, interactionPayload, interactingCommander.Reference), "DialogueTrigger");
                    break;
                }
                case TriggerType.RewardTrigger:
                    HandleRewardTrigger(payload);
                    break;
                case TriggerType.PenaltyTrigger:
                    HandlePenaltyTrigger(payload);
                    break;
                case TriggerType.ChangeCampaignState:
                    HandleStoryObjectiveTrigger(payload);
                    break;
            }

            _didFadeToBlack = false;
        }

        private void HandleTriggerSeriesCompleted()
        {
            // Destroys every object collected from message triggers in this series, then empties
            // the list and resets the camera focus.
            foreach (GameObject targetToDestroy in _targetsToDestroy)
            {
                UnityEngine.Object.Destroy(targetToDestroy);
            }

            _targetsToDestroy.Clear();
            _adventureMenuSystem.ResetCameraFocus();
        }

        private void HandleRewardTrigger(OnTriggerPayload payload)
        {
            // No world notification is shown when the reward yields no data for this seed.
            var personalRewardData = RuntimeRewardUtilities.GetRewardData(payload.TriggerData.Reward, payload.RandomSeed, -1);
            if (personalRewardData.Count > 0)
            {
                _menuSystemManager.AdventureMenusystem.ShowRewardWorldNotification(payload.InteractingCommanderId, GetTriggerObjectPosition(payload), personalRewardData);
            }
        }

        private void HandlePenaltyTrigger(OnTriggerPayload payload)
        {
            // Same as rewards: an empty penalty list shows nothing.
            List<RuntimePenaltyDataContainer> penaltyData = RuntimePenaltyUtilities.GetPenaltyData(payload.TriggerData.Penalty, payload.RandomSeed);
            if (penaltyData.Count > 0)
            {
                _menuSystemManager.AdventureMenusystem.ShowPenaltyWorldNotification(payload.InteractingCommanderId, GetTriggerObjectPosition(payload), penaltyData);
            }
        }

        private void HandleStoryObjectiveTrigger(OnTriggerPayload payload)
        {
            // Campaign state triggers only bring the HUD back here.
            _hudStateHandler.ShowHUD();
        }

        private void HandleBuildingPillaged(OnBuildingPillagedPayload payload)
        {
            // Only the local team in control is told about its own commander's pillage or repair.
            int teamId = _facade.Commanders.Get(payload.CommanderId).TeamId;
            ITeamState localPlayerTeam = _facade.Teams.LocalTeamInControl;
            if (localPlayerTeam != null && _facade.Teams.LocalTeamInControlId == teamId)
            {
                // The text id is built from a fixed stem: true gives "Adventure_BuildingPillaged",
                // false gives "Adventure_BuildingRepaired".
                string textId = "Adventure_Building";
                if (payload.NewIsPillagedState)
                {
                    textId += "Pillaged";
                }
                else
                {
                    textId += "Repaired";
                }

                _adventureMenuSystem.ShowPillageWorldNotification(payload, textId);
            }
        }

        private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
        {
            // Setting an entity to occupied produces no notification.
            if (payload.Action == ClaimMapEntityAction.SetOccupied)
            {
                return;
            }

            var originalTeamId = _facade.MapEntities.GetOriginalOwningTeamId(payload.MapEntityId);
            var currentTeamId = _facade.MapEntities.GetOwningTeamId(payload.MapEntityId);
            var mapEntity = _facade.MapEntities.Get(payload.MapEntityId);

            // Applies when the local team in control was the previous owner, the entity has
            // blueprint id 50, and the level uses the ConquestOfSpace win condition. In that case
            // a heavy notice names the new owner and the entity.
            if (_facade.Teams.LocalTeamInControlId == payload.PreviousOwnerTeamId && mapEntity.BlueprintId == 50 && _facade.Level.GetWinConditions().Contains(AdventureWinCondition.ConquestOfSpace))
            {
                ITeamState claimer = _facade.Teams.Get(currentTeamId);
                // If the current owner cannot be found, "Unknown" is used for the claimer.
                string claimerName = claimer != null ? _localizationHandler.GetText(_platformNameManager.GetName(claimer)) : "Unknown";
                string capitalName = _localizationHandler.GetText(mapEntity.NameKey);
                string notificationText = _localizationHandler.GetText("Adventure/NotificationHUD/YouLostAnEntity", new { claimerName, capitalName });
                _notifications.ShowCenteredNotificationHeavy(notificationText);
            }
            else if (_facade.Teams.LocalTeamInControl is not null
                     && ((_facade.Teams.LocalTeamInControlId == currentTeamId) || (_facade.Teams.LocalTeamInControlId == originalTeamId)))
            {
                _adventureMenuSystem.ShowClaimedWorldNotification(payload);
            }
        }

        private void HandleMapEntitySiegeStateChanged(int entityId, MapEntityClaimState state)
        {
            // The sound key comes from the entity's claimable component and is passed on to the
            // notification.
            string removalSoundKey = _facade.MapEntities.Get(entityId).GetComponent<IClaimableComponent>().SoundKey;
            _adventureMenuSystem.ShowToggleSiegeWorldNotification(entityId, state, removalSoundKey);
        }

        private Vector2Int GetTriggerObjectPosition(OnTriggerPayload payload)
        {
            // For commander sources, the commander's live position is used. If that commander no
            // longer exists, the position stored in the payload is used. Entity sources use the
            // entity's position, and any other source throws.
            Vector2Int triggerObjectPosition = payload.Source switch
            {
                TriggerExecutedCommand.TriggerSource.EncounterOnTriggerUse or TriggerExecutedCommand.TriggerSource.SelfTriggered or TriggerExecutedCommand.TriggerSource.CommanderInteraction or TriggerExecutedCommand.TriggerSource.CommanderDefeated => _facade.Commanders.Get(payload.TriggerCommanderId)?.Position ?? payload.TriggerCommanderPosition,
                TriggerExecutedCommand.TriggerSource.Encounter or TriggerExecutedCommand.TriggerSource.CollectionMapEntity or TriggerExecutedCommand.TriggerSource.ClaimMapEntity or TriggerExecutedCommand.TriggerSource.DestroyMapEntity => _facade.MapEntities.Get(payload.TriggerEntityId).Position,
                TriggerExecutedCommand.TriggerSource.ExploreMapEntity => _facade.MapEntities.Get(payload.TriggerEntityId).Position,
                _ => throw new InvalidOperationException($"Cannot get tile position for {payload.Source}. Needs programming!")
            };

            return triggerObjectPosition;
        }

        private void HandleMapEntityChanged(MapEntityChangedPayload payload)
        {
            // The property pattern also handles no selection. A disabled entity, or one without a
            // view, hides the build menu.
            if (_selectionHandler.SelectedMapEntity is { IsEnabled: true } && _mapEntityViewManager.HasView(_selectionHandler.SelectedMapEntity.Id))
            {
                // An idle build site, one that is not constructing, opens the build menu. Every
                // other entity gets the mini menu.
                if (_selectionHandler.SelectedMapEntity.TryGetComponent<IIsBuildSiteComponent>(out var isBuildSiteComponent) && !isBuildSiteComponent.IsCurrentlyConstructing)
                {
                    _adventureMenuSystem.ShowBuildMenu(_selectionHandler.SelectedMapEntity.Id, false);
                }
                else
                    _adventureMenuSystem.ShowMapEntityMiniMenu(_selectionHandler.SelectedMapEntity.Id);
            }
            else
            {
                _adventureMenuSystem.HideBuildMenu();
            }
        }

        private void HandleDefenceClicked()
        {
            // Passes the current selection through, even when it is null.
            _adventureMenuSystem.OpenDefenceMenu(_selectionHandler.SelectedMapEntity);
        }

        private void HandleToggleSiegeMode(IMapEntity entity)
        {
            var availableActions = new List<ClaimMapEntityAction>();
            // Fills the list with the claim actions allowed for the entity's category. It is then
            // passed to the claim menu as an array, together with the fixed -1 argument.
            FinalizeBattleUtility.GetActionsForCategory(entity.Category, availableActions, false, false);
            _adventureMenuSystem.ShowClaimMenu(entity.Id, -1, availableActions.ToArray());
        }
    }

}
