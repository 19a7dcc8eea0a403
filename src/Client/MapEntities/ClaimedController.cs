/*
 * Mirrors whether a map entity is claimed by a non-neutral team onto each IClaimedNode on this
 * object or its children. After injection it looks up the entity's claimable component, subscribes
 * to its team-change event and applies the first state without animation. Team changes, and fog
 * turning Active, reapply it with animation. Updates are dropped while fog is not Active or when
 * the value is unchanged, and the subscription is removed on destroy.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class ClaimedController : AbstractMapEntityBehaviourController
    {
        [SerializeField] private bool _isClaimed = false;
        private bool? _previousIsClaimed = null;

        [InjectOptional] protected Common.Entities.IMapEntity _mapEntity;
        [InjectOptional] private IClientAdventureFacade _adventureFacade;
        private IClaimableComponent _claimableComponent;

        [Inject]
        public void Initialize()
        {
            // Both dependencies are optional; without them the controller stays idle and the nodes
            // keep whatever state they had.
            if (_adventureFacade == null || _mapEntity == null)
            {
                return;
            }

            _claimableComponent = _adventureFacade.MapEntities.GetComponentOf<IClaimableComponent>(_mapEntity);
            if (_claimableComponent == null)
            {
                // An entity with no claimable component is shown as unclaimed, without animation.
                UpdateClaimedState(false, false);
                return;
            }

            _claimableComponent.OnClaimedTeamSet += HandleClaimedTeamSet;
            Refresh(false);
        }

        private void HandleClaimedTeamSet(int teamId)
        {
            // Clearing the cached value forces the next update through even if the claimed flag is
            // the same.
            _previousIsClaimed = null;
            Refresh(true);
        }

        private void Refresh(bool animate)
        {
            if (_claimableComponent == null)
            {
                return;
            }

            // Claimed means the claiming team is not neutral, but an inactive entity is always
            // shown as unclaimed.
            bool isClaimed = !_adventureFacade.Teams.Get(_claimableComponent.ClaimedTeamId).GetIsNeutral();
            if (_mapEntity != null && !_mapEntity.IsActive())
            {
                isClaimed = false;
            }

            UpdateClaimedState(isClaimed, animate);
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            // Updates made while fog was not Active were skipped, so the state is reapplied once
            // it becomes Active.
            if (fogStatus == FogAffectableStatus.Active)
            {
                Refresh(true);
            }
        }

        public override void OnDestroy()
        {
            if (_claimableComponent != null)
            {
                _claimableComponent.OnClaimedTeamSet -= HandleClaimedTeamSet;
            }
            _claimableComponent = null;
            base.OnDestroy();
        }

        private void UpdateClaimedState(bool isClaimed, bool animate)
        {
            // With a cached true and a new true, nothing happens; while fogged the cache is left
            // untouched, so a pending change still lands later.
            if (FogStatus != FogAffectableStatus.Active || 
                (_previousIsClaimed != null && isClaimed == _previousIsClaimed))
            {
                return;
            }
            
            _isClaimed = isClaimed;
            _previousIsClaimed = _isClaimed;

            var IClaimedNodeArray = gameObject.GetComponentsInChildren<IClaimedNode>();
            foreach (var IClaimedNode in IClaimedNodeArray)
                IClaimedNode.SetIsClaimed(isClaimed, animate);
        }
    }
}
