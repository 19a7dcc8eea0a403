/*
 * Decides whether a map object still offers an interaction to the relevant commander and passes
 * that state to every active IInteractableNode beneath it. An object counts as interactable while
 * that commander has not visited it, and never while its entity is inactive. Three sources feed
 * HandleInteractableSet: Refresh at start and on unfogging, a change of selected commander, and an
 * interaction result for this entity. HandleInteractableSet drops updates while the object is not
 * unfogged or when the state is unchanged, and posts the matching configured sound on each real
 * change.
 */
using System.Linq;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class InteractableController : AbstractMapEntityBehaviourController
    {
        [SerializeField] private bool _isInteractable;
        [SerializeField, Tooltip("The sound this should make when the object becomes interactable")]
        private string _onBecomeInteractableSoundKey;
        [SerializeField, Tooltip("The sound this should make when the object becomes non interactable")]
        private string _onBecomeNonInteractableSoundKey;

        /// <summary>
        /// Null until the first applied state, so the first unfogged update is never skipped as a
        /// duplicate.
        /// </summary>
        private bool? _previousIsInteractable;

        [Inject] protected IMapEntity _mapEntity;
        [Inject] private IClientAdventureFacade _facade;
        [Inject] private global::Fennelia.Sound.ISoundManager _soundManager;
        [Inject] private ISelectionHandler _selectionHandler;

        private void Start()
        {
            // Subscriptions are made only when a facade was injected; OnDestroy checks the same
            // condition before unsubscribing.
            if (_facade == null) return;
            _selectionHandler.OnCommanderChanged += HandleCommanderSelectionChanged;
            _facade.Commands.OnInteractionResult += HandleInteractionResult;
            Refresh(false, false);
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Unfogged)
                Refresh(true, true);
        }

        private void Refresh(bool animate, bool shouldPostSound)
        {
            if (_mapEntity == null) return;
            if (_facade.Teams.LocalTeamInControl == null) return;

            // With no selected commander, falls back to the first one the local team's lookup
            // returns; with none at all, commanderId stays -1 and nothing is updated.
            var commander = _selectionHandler.SelectedCommander ?? _facade.Commanders.GetForTeam(_facade.Teams.LocalTeamInControlId, true, false).FirstOrDefault();

            var commanderId = commander?.Id ?? -1;

            if (commanderId != -1)
            {
                // A commander who has already visited this entity sees it as not interactable.
                var isInteractable = !_mapEntity.DidVisit(commanderId);

                HandleInteractableSet(isInteractable, animate, shouldPostSound);
            }
        }

        public override void OnDestroy()
        {
            if (_facade != null)
            {
                _selectionHandler.OnCommanderChanged -= HandleCommanderSelectionChanged;
                _facade.Commands.OnInteractionResult -= HandleInteractionResult;
            }

            base.OnDestroy();
        }

        private void HandleCommanderSelectionChanged(CommanderChangedPayload payload)
        {
            if (!_facade.Teams.IsCurrentLocal) return;
            if (_mapEntity == null)
            {
                Debug.LogWarning("A null map entity was found (probably from the fog of war cache). This artifact will not be viewed.", gameObject);
                return;
            }
            var commander = payload.SelectedCommander;
            // A null commander, meaning nothing is selected, shows the object as interactable.
            var isInteractable = commander == null || !_mapEntity.DidVisit(commander.Id);
            HandleInteractableSet(isInteractable, true, true);
        }

        private void HandleInteractionResult((int commanderId, int nodeId) result)
        {
            if (_mapEntity == null)
            {
                Debug.LogWarning("A null map entity was found (probably from the fog of war cache). " +
                                 "This artifact will not be viewed.", gameObject);
                return;
            }

            // Interaction results for other entities are ignored.
            if (result.nodeId != _mapEntity.Id) return;

            var isInteractable = !_mapEntity.DidVisit(result.commanderId);

            HandleInteractableSet(isInteractable, true, true);
        }

        private void HandleInteractableSet(bool isInteractable, bool animate, bool shouldPostSoundEvent)
        {
            // Updates while fogged are dropped, not queued; HandleFogStatusChanged calls Refresh
            // once the object is unfogged.
            if (FogStatus != FogAffectableStatus.Unfogged) return;

            if (gameObject == null)
            {
                Debug.LogError("Game object is null");
            }
            
            if ((_mapEntity != null) && (_mapEntity.IsActive() == false))
            {
                isInteractable = false;
            }

            // Example: two calls with true in a row post the sound and update the nodes only on
            // the first.
            if (_previousIsInteractable.HasValue && isInteractable == _previousIsInteractable) return;

            _isInteractable = isInteractable;
            _previousIsInteractable = _isInteractable;

            if (_soundManager != null && shouldPostSoundEvent)
            {
                if (_isInteractable)
                {
                    if (!string.IsNullOrEmpty(_onBecomeInteractableSoundKey))
                    {
                        _soundManager.PostEvent(_onBecomeInteractableSoundKey, gameObject);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(_onBecomeNonInteractableSoundKey))
                    {
                        _soundManager.PostEvent(_onBecomeNonInteractableSoundKey, gameObject);
                    }
                }
            }

            // Without includeInactive, only nodes on active objects are reached.
            var nodes = gameObject.GetComponentsInChildren<IInteractableNode>();
            foreach (var node in nodes)
                node.SetInteractable(isInteractable, animate);
        }
    }
}
