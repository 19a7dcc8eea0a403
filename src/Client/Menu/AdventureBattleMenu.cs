/*
 * Drives the adventure-map battle screen, which places one of three panels (pre-battle, quick
 * battle, post-battle) between an attacker header and a defender header. Each Open overload fills
 * both commander headers with banner, portrait, name, team color and faction. It then shows one
 * panel, hides the others, and returns an Async<bool> that Hide completes. Panels report back
 * through events wired in Initialize and removed in Dispose, so Initialize has to run before any
 * panel event can reach this class. The pre-battle Open routes network messages and menu input
 * here, and Hide detaches both again.
 */
using System;
using System.Collections;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.Battle.PreBattle;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;
using UITransform = SongsOfConquest.Client.UI.UnityTransform;

namespace SongsOfConquest.Client.Menu
{
    public class AdventureBattleMenu : IAdventureBattleMenu, IInitializable, IDisposable
    {
        /// <summary>
        /// The network client is taken from the game's client context instead of being injected.
        /// The UI blocker is switched off here so it blocks nothing before the first transition.
        /// </summary>
        [Inject]
        public AdventureBattleMenu(
            Settings settings,
            IClientAdventureFacade adventureFacade,
            IInputManager inputManager,
            ITutorialManager tutorialManager,
            IGame game
        )
        {
            _settings = settings;
            _adventureFacade = adventureFacade;
            _inputManager = inputManager;
            _tutorialManager = tutorialManager;
            _networkClient = game.client.Context.GetInstance<INetworkClient>();

            _settings.UIBlocker.gameObject.SetActive(false);
        }

        private Settings _settings;
        private TroopHUDEntry.Pool _commanderHUDTroopPool;

        private IClientAdventureFacade _adventureFacade;
        private IInputManager _inputManager;
        private ITutorialManager _tutorialManager;
        /// <summary>
        /// This is the result handed to callers of either Open. It is replaced on each fresh open
        /// and completed by Hide(bool).
        /// </summary>
        private Async<bool> _async;
        /// <summary>
        /// This flag is true between an Open and the next Hide. It stops the pre-battle Open from
        /// subscribing twice and stops Hide from completing _async twice.
        /// </summary>
        private bool _isOpen;

        /// <summary>
        /// Holds the faction of whichever side belongs to the local team in control. It is used to
        /// skin the quick and post battle panels.
        /// </summary>
        private int localFactionIndex;

        [Inject]
        private IAsyncTaskProcessor _taskProcessor;

        [Inject]
        private IThreatLevelUtility _threatLevelUtility;

        [Inject]
        private IWielderLookup _wielderLookup;

        [Inject]
        private SongsOfConquest.Common.Localization.ILocalizationHandler _localizationHandler;

        [Inject]
        private UI.IPlatformNameManager _platformNameManager;

        private INetworkClient _networkClient;

        /// <summary>
        /// Only the pre-battle Open sets these. The quick battle panel reads them when it is chosen
        /// from the pre-battle panel.
        /// </summary>
        private ICommanderState _attackingCommander;
        private ICommanderState _defendingCommander;

        public Async<bool> Open(
            ICommanderState attackingCommander,
            int[] attackingTroopIds,
            ICommanderState defendingCommander,
            int[] defendingTroopIds,
            MapFormat mapFormat
        )
        {
            // A second call while already open returns the pending result. Without this, the
            // message handler and the input poller would be subscribed a second time.
            if (_isOpen && _async != null)
            {
                return _async;
            }

            _networkClient.onMessageReceived += HandleMessageReceived;

            _inputManager.RegisterAsButtonPoller(this, InputLevel.Menu);

            _isOpen = true;
            _async = new Async<bool>();

            _attackingCommander = attackingCommander;
            var attackingTeam = _adventureFacade.Teams.Get(attackingCommander.TeamId);
            _defendingCommander = defendingCommander;
            var defendingTeam = _adventureFacade.Teams.Get(defendingCommander.TeamId);

            // If the attacker's team is the local team in control, its faction index is used,
            // otherwise the defender's. For example, a local defender with faction 2 against
            // another team's attacker gives 2.
            localFactionIndex = attackingCommander.TeamId == _adventureFacade.Teams.LocalTeamInControlId
                ? attackingCommander.TeamFactionIndex
                : defendingCommander.TeamFactionIndex;

            // Threat is computed from each side's own point of view, so the ids go in as (self,
            // opponent) and are swapped for the defender. The result picks the portrait type.
            var attackerThreat = PreBattleMenu.GetThreatFromAll(_threatLevelUtility, _adventureFacade, _attackingCommander.Id, _defendingCommander.Id);
            SetupAttackingCommander(attackingTeam, _attackingCommander, attackerThreat);

            var defenderThreat = PreBattleMenu.GetThreatFromAll(_threatLevelUtility, _adventureFacade, _defendingCommander.Id, _attackingCommander.Id);
            SetupDefendingCommander(defendingTeam, _defendingCommander, defenderThreat);

            // The transition starts before the panels are filled. The fade waits two frames, so
            // the content set below is laid out while the alpha is still 0.
            TransitionIn();

            _settings.PreBattleMenu.Show(
                attackingCommander,
                attackingTroopIds,
                defendingCommander,
                defendingTroopIds,
                mapFormat
            );

            _settings.QuickBattleFactionController.SetFaction(localFactionIndex);
            _settings.PostBattleFactionContoller.SetFaction(localFactionIndex);

            _settings.PostBattleMenu.Hide();
            _settings.QuickBattleMenu.Hide();

            _tutorialManager.ShowTutorial(TutorialType.Conquest_BattlePrep, false);

            return _async;
        }

        /// <summary>
        /// This is the post-battle entry point. If the menu is still open from the pre-battle view,
        /// the container is reused and no second transition runs.
        /// </summary>
        public Async<bool> Open(IBattleResult result)
        {
            if (!_isOpen)
            {
                TransitionIn();
            }

            // The exit-menu input closes the view through Hide(), which completes the result with
            // true.
            _inputManager.AddInputCallback(InputLevel.Menu, InputActions.UI.ExitMenu, Hide);

            _isOpen = true;
            // A new Async is created even when the menu is already open, so the caller of this
            // overload gets its own result.
            _async = new Async<bool>();

            // Commanders are resolved from the ids recorded in the battle statistics, not from the
            // fields set by the pre-battle Open.
            var attackingCommander = _adventureFacade.Commanders.Get(result.Statistics.Attacker.Commander.Id);
            var attackingTeam = _adventureFacade.Teams.Get(result.Statistics.Attacker.TeamId);
            var defendingCommander = _adventureFacade.Commanders.Get(result.Statistics.Defender.Commander.Id);
            var defendingTeam = _adventureFacade.Teams.Get(result.Statistics.Defender.TeamId);

            localFactionIndex = attackingCommander.TeamId == _adventureFacade.Teams.LocalTeamInControlId
                ? attackingCommander.TeamFactionIndex
                : defendingCommander.TeamFactionIndex;

            var attackerThreat = PreBattleMenu.GetThreatFromAll(_threatLevelUtility, _adventureFacade, attackingCommander.Id, defendingCommander.Id);
            SetupAttackingCommander(attackingTeam, attackingCommander, attackerThreat);

            var defenderThreat = PreBattleMenu.GetThreatFromAll(_threatLevelUtility, _adventureFacade, defendingCommander.Id, attackingCommander.Id);
            SetupDefendingCommander(defendingTeam, defendingCommander, defenderThreat);


            // Only the post-battle panel faction is set here, because the quick battle panel is
            // hidden below.
            _settings.PostBattleFactionContoller.SetFaction(localFactionIndex);

            _settings.PreBattleMenu.Hide();
            _settings.QuickBattleMenu.Hide();
            _settings.PostBattleMenu.Show(result);

            return _async;
        }

        private void TransitionIn()
        {
            _settings.ContainerCanvasGroup.alpha = 0;
            _settings.ContainerCanvasGroup.gameObject.SetActive(true);
            _settings.UIBlocker.gameObject.SetActive(true);

            // The container starts shifted down by a tenth of the screen height for the slide-up,
            // for example 108 units on a 1080-pixel-high screen.
            _settings.ContainerCanvasGroup.transform.localPosition = Vector2.down * (Screen.height * 0.1f);
            _taskProcessor.Process(TransitionInRoutine());
        }

        private IEnumerator TransitionInRoutine()
        {
            yield return new WaitForEndOfFrame(); // Allow UI to calc bounds
            yield return new WaitForEndOfFrame(); // Allow UI to calc bounds
            // Both tweens run side by side over 0.2 seconds. The alpha goes from 0 to 1, and the
            // local Y returns to 0 with a cubic ease-out.
            _settings.ContainerCanvasGroup.DOFade(1, 0.2f);
            _settings.ContainerCanvasGroup.transform.DOLocalMoveY(0, 0.2f).SetEase(Ease.OutCubic);
        }

        /// <summary>
        /// Hides the container until the first transition and subscribes to the two panel events
        /// and to host migration. Dispose removes the same three subscriptions.
        /// </summary>
        public void Initialize()
        {
            _settings.ContainerCanvasGroup.gameObject.SetActive(false);
            _settings.PreBattleMenu.OnPreBattleAction += HandlePrebattleMenuAction;
            _settings.PostBattleMenu.OnHidePostBattle += HandleHidePostBattleMenu;
            _adventureFacade.Commands.OnHostMigrated += HandleHostMigrated;
        }

        public void Dispose()
        {
            _settings.PreBattleMenu.OnPreBattleAction -= HandlePrebattleMenuAction;
            _settings.PostBattleMenu.OnHidePostBattle -= HandleHidePostBattleMenu;
            _adventureFacade.Commands.OnHostMigrated -= HandleHostMigrated;

            // The message handler and the input registration are also removed here, in case the
            // menu is disposed while still open.
            _networkClient.onMessageReceived -= HandleMessageReceived;

            _inputManager.Unregister(this);
        }

        /// <summary>
        /// Only a Finalized hide action completes the result with true; any other action completes
        /// it with false.
        /// </summary>
        private void HandleHidePostBattleMenu(PostBattleMenu.HideAction hideAction)
        {
            Hide(hideAction == PostBattleMenu.HideAction.Finalized);
        }

        /// <summary>
        /// Quick opens the quick battle panel over this menu, Conquest closes the menu with a true
        /// result, None does nothing, and any other value throws.
        /// </summary>
        private void HandlePrebattleMenuAction(BattleType battleType)
        {
            switch (battleType)
            {
                case BattleType.Quick:
                    _settings.QuickBattleMenu.Show(_attackingCommander, _defendingCommander);
                    break;
                case BattleType.Conquest:
                    Hide();
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(battleType), battleType, null);
                case BattleType.None:
                    break;
            }
        }

        /// <summary>
        /// At Legendary threat there is a 5% chance (a random value under 0.05) of the Nightmare
        /// portrait, otherwise the red portrait. Every other threat level gets the red portrait.
        /// </summary>
        private CommanderPortraitType GetPortraitType(ThreatLevel threatLevel)
        {
            var random = UnityEngine.Random.value;
            if (threatLevel == ThreatLevel.Legendary)
            {
                if (random < 0.05f)
                {
                    return CommanderPortraitType.Nightmare;
                }

                return CommanderPortraitType.RedPortrait;
            }

            return CommanderPortraitType.RedPortrait;
        }

        private void SetupAttackingCommander(ITeamState team, ICommanderState attackingCommander, ThreatLevel threatLevel)
        {
            _settings.AttackerBanner.Setup(attackingCommander.TeamId, attackingCommander.TeamFactionIndex, team.Color);
            _settings.AttackerCommanderHudPortrait.SetCommander(attackingCommander, GetPortraitType(threatLevel), false);
            _settings.AttackerNameText.Text = GetName(attackingCommander);
            _settings.AttackerTeamColorController.Color = team.Color;
            _settings.AttackerFactionController.SetFaction(attackingCommander.TeamFactionIndex);
        }

        /// <summary>
        /// Starts from the commander's stored name, which a Nomad wielder replaces with the
        /// localized custom name key of its stored building, if that building has one. With more
        /// than one human-controlled team, the team's platform name is added in grey on a new line
        /// in parentheses.
        /// </summary>
        private string GetName(ICommanderState commander)
        {
            var commanderName = _adventureFacade.Commanders.GetName(commander.Id);
            var wielder = _wielderLookup.Get(commander.Reference);
            if (wielder.Usage == CommanderUsageType.Nomad)
            {
                var building = _adventureFacade.MapEntities.Get(commander.StoredBuildingId);
                var customNameKey = "";
                if (building.TryGetCustomNameKey(out customNameKey))
                {
                    commanderName = _localizationHandler.GetText(customNameKey);
                }
            }

            if (_adventureFacade.Teams.HumanControlledTeamsCount > 1)
            {
                var team = _adventureFacade.Teams.Get(commander.TeamId);
                var platformName = _platformNameManager.GetName(team);
                var nameToAdd = $"\n({platformName})";
                var color = FontManifest.Load().GetColor(FontColor.Grey);
                commanderName += nameToAdd.Color(color);
            }

            return commanderName;
        }

        /// <summary>
        /// An empty defender gets a hostile portrait and the faction that portrait reports for it.
        /// Otherwise the defender is shown like the attacker, with a threat-based portrait and its
        /// team faction.
        /// </summary>
        private void SetupDefendingCommander(ITeamState team, ICommanderState defendingCommander, ThreatLevel threatLevel)
        {
            _settings.DefenderBanner.Setup(defendingCommander.TeamId, defendingCommander.TeamFactionIndex, team.Color);
            if (defendingCommander.GetIsEmpty())
            {
                _settings.DefenderCommanderHudPortrait.SetHostile(defendingCommander);
                _settings.DefenderFactionController.SetFaction(
                    _settings.DefenderCommanderHudPortrait.GetHostileFaction(defendingCommander));
            }
            else
            {
                _settings.DefenderCommanderHudPortrait.SetCommander(defendingCommander, GetPortraitType(threatLevel),
                    false);
                _settings.DefenderFactionController.SetFaction(defendingCommander.TeamFactionIndex);
            }

            _settings.DefenderNameText.Text = GetName(defendingCommander);
            _settings.DefenderTeamColorController.Color = team.Color;
        }

        /// <summary>
        /// An active quick battle panel is closed first, then the whole menu is hidden with a true
        /// result.
        /// </summary>
        private void HandleHostMigrated(OnHostMigratedPayload payload)
        {
            if (_settings.QuickBattleMenu.gameObject.activeSelf)
            {
                _settings.QuickBattleMenu.Hide();
            }

            Hide();
        }

        public void Hide()
        {
            Hide(true);
        }

        /// <summary>
        /// The message handler and input poller are detached before the open check, so that happens
        /// even when the menu is already closed. The flag is cleared before completing, so a later
        /// call returns early and does not complete _async again.
        /// </summary>
        private void Hide(bool asyncResult)
        {
            _networkClient.onMessageReceived -= HandleMessageReceived;

            _inputManager.Unregister(this);

            if (!_isOpen)
            {
                return;
            }

            _isOpen = false;
            _settings.ContainerCanvasGroup.gameObject.SetActive(false);
            _settings.UIBlocker.gameObject.SetActive(false);

            _async.Complete(asyncResult);
        }

        /// <summary>
        /// Reacts only to the turn-timer end-turn message. An active pre-battle panel is cancelled,
        /// an active post-battle panel is confirmed, and an active quick battle panel makes this
        /// throw.
        /// </summary>
        private void HandleMessageReceived(NetworkMessage message)
        {
            if (message.Identifier == "AdvTurnTimerEndTurn")
            {
                if (_settings.PreBattleMenu != null && _settings.PreBattleMenu.gameObject.activeSelf)
                {
                    _settings.PreBattleMenu.HandleCancelButton();
                }

                if (_settings.QuickBattleMenu != null && _settings.QuickBattleMenu.gameObject.activeSelf)
                {
                    throw new Exception("Turn time ran out during active quick battle. This should not happen.");
                }

                if (_settings.PostBattleMenu != null && _settings.PostBattleMenu.gameObject.activeSelf)
                {
                    _settings.PostBattleMenu.HandleConfirmClicked();
                }
            }
        }

        /// <summary>
        /// Holds scene references assigned in the inspector. The header fields come in matching
        /// attacker and defender sets.
        /// </summary>
        [Serializable]
        public class Settings
        {
            public CanvasGroup ContainerCanvasGroup;
            public UITransform UIBlocker;

            public CommanderHUDPortrait AttackerCommanderHudPortrait;
            public TeamColorController AttackerTeamColorController;
            public UITextMesh AttackerNameText;
            public Banner AttackerBanner;
            public FactionUIController AttackerFactionController;

            public CommanderHUDPortrait DefenderCommanderHudPortrait;
            public TeamColorController DefenderTeamColorController;
            public UITextMesh DefenderNameText;
            public Banner DefenderBanner;
            public FactionUIController DefenderFactionController;

            public PreBattleMenu PreBattleMenu;
            public QuickBattleMenu QuickBattleMenu;
            public PostBattleMenu PostBattleMenu;

            public FactionUIController QuickBattleFactionController;
            public FactionUIController PostBattleFactionContoller;
        }
    }
}
