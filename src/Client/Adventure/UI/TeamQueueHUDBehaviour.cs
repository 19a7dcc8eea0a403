/*
 * Drives the adventure HUD strip that shows the team turn queue, the round counter, the
 * simultaneous-turn indicators and a "not your turn" post-processing fade. After injection it
 * reads the game mode and win conditions once, subscribes to facade command events, and waits for
 * the scene to finish loading before it builds the entry list and draws the first state. Every
 * event ends in UpdateQueue, which drops neutral entries, rewrites the round label and tweens the
 * volume weight. Turn-queue updates rebuild the whole list. In campaigns the list exists only when
 * beacons are a win condition, and non-human entries stay hidden until their team owns a beacon at
 * the start of a local turn.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fennelia.Sound;
using SongsOfConquest.Client.Adventure.Internal;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using TMPro;
using UnityEngine;
using Zenject;
using AdventureGameResult = SongsOfConquest.Common.Adventure.AdventureGameResult;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class TeamQueueHUDBehaviour : MonoBehaviour
    {

        [SerializeField] private TeamQueueEntryBehaviour _entryPrefab;
        [SerializeField] private UITransform _entryContainer;
        [SerializeField] private UITextMesh[] _roundTexts;
        [SerializeField] private GameObject _rightDecoration;
        [SerializeField] private RectTransform _activeTeamMarker;
        [SerializeField] private UnityEngine.Rendering.Volume _notYourTurnPostProcessinVolume;
        [SerializeField] private GameObject[] _simturnContainers;
        [SerializeField] private CanvasGroup _roundInfoCanvasGroup;


        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private DiContainer _diContainer;
        [Inject] private ISceneLoadingWaiter _loadingWaiter;
        [Inject] private ISoundManager _soundManager;
        [Inject] private IHUDActionSignals _actionSignals;

        /// <summary>
        /// Cached once in Initialize; together they decide whether a team list is built at all:
        /// outside campaigns, or in a campaign with a beacons win condition.
        /// </summary>
        private bool _isCampaign;
        private bool _hasBeaconsWinCondition;

        /// <summary>
        /// Entries in queue order, mirrored as children of _entryContainer; BuildTeamList clears
        /// and refills both, and VerifyQueue removes neutral ones.
        /// </summary>
        private List<TeamQueueEntryBehaviour> _teamQueueEntries = new List<TeamQueueEntryBehaviour>();


        /// <summary>
        /// Runs once Zenject has filled the injected fields. In campaigns the container and
        /// decoration start hidden. The list is built only after the loading waiter fires, and
        /// HandleNewTurn is then called with no payload to draw the initial state.
        /// </summary>
        [Inject]
        private void Initialize()
        {
            _isCampaign = _adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Campaign;
            _hasBeaconsWinCondition = _adventureFacade.Level.GetWinConditions().Contains(AdventureWinCondition.BEACONS);

            _entryContainer.gameObject.SetActive(!_isCampaign);
            _rightDecoration.SetActive(!_isCampaign);
            // Removes any entries already present in the prefab or scene so the list starts empty.
            _entryContainer.DestroyAllChildren();
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnTeamKilled += HandleTeamKilled;
            _adventureFacade.Commands.OnTeamLost += HandleTeamLost;
            _adventureFacade.Commands.OnWinConditionComplete += HandleWinConditionComplete;
            _adventureFacade.Commands.OnBattleResult += HandleBattleResult;
            _adventureFacade.Commands.OnTurnQueueUpdated += HandleTurnStyleUpdated;
            _adventureFacade.Commands.OnRoundDataUpdated += HandleRoundDataUpdated;

            // Called without sound so the initial state plays no lock or unlock cue.
            UpdateSimturnsContainer();

            _loadingWaiter.Wait(() => {
                if (!_isCampaign || _hasBeaconsWinCondition)
                {
                    BuildTeamList();
                }

                HandleNewTurn();
            });
        }

        /// <summary>
        /// Detaches every handler added in Initialize, so the facade stops calling into a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnTeamKilled -= HandleTeamKilled;
            _adventureFacade.Commands.OnTeamLost -= HandleTeamLost;
            _adventureFacade.Commands.OnWinConditionComplete -= HandleWinConditionComplete;
            _adventureFacade.Commands.OnBattleResult -= HandleBattleResult;
            _adventureFacade.Commands.OnTurnQueueUpdated -= HandleTurnStyleUpdated;
            _adventureFacade.Commands.OnRoundDataUpdated -= HandleRoundDataUpdated;
        }

        private void HandleRoundDataUpdated(OnRoundDataUpdated data)
        {
            // Passing true makes the change of round data audible.
            UpdateSimturnsContainer(true);
            UpdateQueue();
        }

        /// <summary>
        /// The containers show only when the turn style is simultaneous round order and the local
        /// team is taking its selection turn; the round info group then fades in from transparent
        /// over 0.2 seconds. With triggerSound set, the locked cue plays when entering that state
        /// and the fully interactive cue plays otherwise.
        /// </summary>
        private void UpdateSimturnsContainer(bool triggerSound = false)
        {
            var isSimOrder = _adventureFacade.Teams.CurrentTurnStyle == TurnStyle.BySimultaneousRoundOrder &&
                             _adventureFacade.Teams.GetTeamInteractionState(_adventureFacade.Teams.LocalTeamInControlId) == TeamInteractionState.TakingSelectionTurn;

            foreach (var container in _simturnContainers)
            {
                container.SetActive(isSimOrder);
            }

            if (isSimOrder)
            {
                _roundInfoCanvasGroup.alpha = 0;
                _roundInfoCanvasGroup.DOFade(1, 0.2f);
            }

            if (triggerSound)
            {
                _soundManager.PostEvent(isSimOrder ? "Adventure_SimTurns_Locked" : "Adventure_SimTurns_FullyInteractive");
            }
        }

        /// <summary>
        /// Turn order may have changed, so the list is rebuilt rather than patched; nothing happens
        /// when no list is shown.
        /// </summary>
        private void HandleTurnStyleUpdated(OnTurnQueueUpdatedPayload a)
        {
            if (!_isCampaign || _hasBeaconsWinCondition)
            {
                UpdateSimturnsContainer(false);
                BuildTeamList();
                UpdateQueue();
            }
        }

        /// <summary>
        /// In a beacon campaign, on the local team's turn, each hidden entry whose team owns at
        /// least one beacon is revealed. The container and decoration are switched on the first
        /// time anything is revealed. The payload is unused, so Initialize can call this without
        /// one.
        /// </summary>
        private void HandleNewTurn(OnNewTurnPayload payload = null)
        {
            if (_isCampaign && _hasBeaconsWinCondition)
            {
                var hasNewEntry = false;
                if (_adventureFacade.Teams.IsCurrentLocal)
                {
                    foreach (var queueEntry in _teamQueueEntries)
                    {
                        if (!queueEntry.gameObject.activeSelf && _adventureFacade.MapEntities.GetAllOfType(MapEntityType.BEACON).Any(b => _adventureFacade.MapEntities.GetOwningTeamId(b.Id) == queueEntry.TeamState.Id))
                        {
                            hasNewEntry = true;
                            queueEntry.gameObject.SetActive(true);
                        }
                    }
                }

                if (hasNewEntry && !_entryContainer.gameObject.activeSelf)
                {
                    _entryContainer.gameObject.SetActive(true);
                }

                if (hasNewEntry && !_rightDecoration.gameObject.activeSelf)
                {
                    _rightDecoration.gameObject.SetActive(true);
                }
            }

            UpdateQueue();
        }

        /// <summary>
        /// Battle results, completed win conditions, lost teams and killed teams all refresh the
        /// queue in the same way.
        /// </summary>
        private void HandleBattleResult(IBattleResult obj)
        {
            UpdateQueue();
        }

        private void HandleWinConditionComplete(AdventureGameResult payload)
        {
            UpdateQueue();
        }

        private void HandleTeamLost(OnTeamLostPayload a)
        {
            UpdateQueue();
        }

        private void HandleTeamKilled(int obj)
        {
            UpdateQueue();
        }

        /// <summary>
        /// Neutral entries are dropped only when a list exists, but the round label and
        /// post-processing weight are always refreshed, so campaigns without beacons still get
        /// both.
        /// </summary>
        private void UpdateQueue()
        {
            if (!_isCampaign || _hasBeaconsWinCondition)
            {
                VerifyQueue();
            }

            SetRoundText();
            RefreshPostEffects();
        }

        private void SetRoundText()
        {
            // The displayed round is one-based. For example, CurrentRound 4 shows 5, and a
            // WinBeforeRound condition with Round 10 makes the final round 9, giving "5/9" in two
            // colours.
            var currentRound    = _adventureFacade.Teams.CurrentRound + 1;
            var roundInfoText = currentRound.ToString().Color(FontManifest.Load().GetColor(FontColor.HUDRoles));
            var winBeforeRoundCondition = GetWinBeforeRoundCondition();
            if (winBeforeRoundCondition != null)
            {
                var finalRound = winBeforeRoundCondition.Round - 1;
                roundInfoText = roundInfoText + "/" + finalRound.ToString().Color(FontManifest.Load().GetColor(FontColor.YourDirecitve));
            }
            var roundText = _localizationHandler.GetText("Adventure/TeamQueueHUD/RoundLabel", roundInfoText);
            // Every round text receives the same localized string.
            var roundTextsLength = _roundTexts.Length;
            for(int i = 0; i < roundTextsLength; i++)
            {
                _roundTexts[i].Text = roundText;
            }
        }

        /// <summary>
        /// Entries whose team has become neutral are collected first, because the list cannot
        /// change while it is enumerated. The cancel handler is detached before each object is
        /// destroyed.
        /// </summary>
        private void VerifyQueue()
        {
            var removeList = new List<TeamQueueEntryBehaviour>();
            foreach (var queueEntry in _teamQueueEntries)
            {
                if (queueEntry.TeamState.GetIsNeutral())
                {
                    removeList.Add(queueEntry);
                }
            }

            foreach (var removeEntry in removeList)
            {
                _teamQueueEntries.Remove(removeEntry);
                removeEntry.OnSelectionCancel -= HandleSelectionCancel;
                Destroy(removeEntry.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds from the facade's queue and skips neutral teams. Each entry's sibling index is
        /// set to its queue position i, and in campaigns only human teams start visible.
        /// </summary>
        private void BuildTeamList()
        {
            _teamQueueEntries.Clear();
            _entryContainer.DestroyAllChildren();

            var teams = _adventureFacade.Teams.GetQueueAsTeamStates();
            for (var i = 0; i < teams.Count; i++)
            {
                // All, except No-Team aka Neutral
                var teamState = teams[i];
                if (!teamState.GetIsNeutral())
                {
                    var queueEntry = _diContainer.InstantiatePrefab(_entryPrefab, _entryContainer.MonoTransform).GetComponent<TeamQueueEntryBehaviour>();
                    queueEntry.SetTeam(teamState);
                    queueEntry.transform.SetSiblingIndex(i);
                    queueEntry.OnSelectionCancel += HandleSelectionCancel;
                    queueEntry.gameObject.SetActive(!_isCampaign || teamState.IsHumanPlayer());
                    _teamQueueEntries.Add(queueEntry);
                }
            }
        }

        /// <summary>
        /// Returns the first WinBeforeRound lose condition defined for the local team in control in
        /// the map metadata, or null when there is none.
        /// </summary>
        private MapFormat.AdventureMapMetadata.LoseCondition GetWinBeforeRoundCondition()
        {
            var map = _adventureFacade.Level.GetMap();
            var team = _adventureFacade.Teams.LocalTeamInControl;

            var teamLoseConditions = map.Metadata.LoseConditionDefinitions.Where(x => x.Team == team.Id);
            foreach (var condition in teamLoseConditions)
            {
                if (condition.Type == LoseConditionType.WinBeforeRound)
                {
                    return condition;
                }
            }

            return null;
        }

        /// <summary>
        /// The target weight is 1 when the local team has a turn without selection or no turn at
        /// all, and 0 otherwise. The volume tweens from its current weight toward that target over
        /// 0.5 seconds.
        /// </summary>
        private void RefreshPostEffects()
        {
            var interaction = _adventureFacade.Teams.GetTeamInteractionState(_adventureFacade.Teams.LocalTeamInControlId);
            var pp_target_weight = 0;
            if (interaction == TeamInteractionState.TakingNoSelectionTurn || interaction == TeamInteractionState.TakingNoTurn)
            {
                pp_target_weight = 1;
            }

            DOTween.To(
                () => _notYourTurnPostProcessinVolume.weight,
                 x => _notYourTurnPostProcessinVolume.weight = x, 
                 pp_target_weight,
                 0.5F);
        }

        /// <summary>
        /// Forwards an entry's cancel to the HUD action signals; nothing is invoked when no
        /// listener is attached.
        /// </summary>
        private void HandleSelectionCancel()
        {
            _actionSignals.OnTeamQueueGotCancel?.Invoke();
        }
    }
}
