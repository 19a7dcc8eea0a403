/*
 * Shows a row of round markers while a claimable map entity is being razed or converted, and hides
 * the container otherwise. SetMapEntity looks up the entity's claimable component and rebuilds the
 * markers. Filled markers stand for elapsed rounds and empty ones for rounds left. Markers are
 * pooled: Spawn reuses a deactivated one before instantiating a new one under the grid parent, and
 * each rebuild, Clear and OnDestroy returns all active ones to the queue.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using System.Collections.Generic;
using UnityEngine;
using Zenject;


namespace SongsOfConquest.Client.Adventure.UI
{
    public class TownStatusController : MonoBehaviour
    {
        [SerializeField] Transform _container = default;
        [SerializeField] private UITransform _roundGridParent = default;
        [SerializeField] private TownStatusControllerRoundEntry _roundEntryPrefab = default;

        [InjectOptional] IClientAdventureFacade _adventureFacade = default;
        
        List<TownStatusControllerRoundEntry> _activeEntries = new List<TownStatusControllerRoundEntry>();
        Queue<TownStatusControllerRoundEntry> _inactiveEntries = new Queue<TownStatusControllerRoundEntry>();
        private IClaimableComponent _claimableComponent;
        private IMapEntity _mapEntity;

        void Awake()
        {
            // Stays hidden until Refresh finds a razing or converting status.
            _container.gameObject.SetActive(false);
        }

        public void SetMapEntity(IMapEntity mapEntity)
        {
            _mapEntity = mapEntity;
            _claimableComponent = _adventureFacade.MapEntities.GetComponentOf<IClaimableComponent>(_mapEntity);
            
            Refresh();
        }
        

        public void Clear()
        {
            DespawnAll();
        }

        public void OnDestroy()
        {
            DespawnAll();
        }

        void Refresh()
        {
            DespawnAll();

            _container.gameObject.SetActive(false);

            // Nothing is shown for an unclaimed entity, one with team id -1, an inactive or
            // removed entity, or a missing component.
            if(_claimableComponent == null || _mapEntity == null || !_mapEntity.IsActive() || _claimableComponent.Status == MapEntityClaimState.Unclaimed || _claimableComponent.ClaimedTeamId == -1 || !_adventureFacade.MapEntities.Exists(_mapEntity.Id))
                return;

            switch (_claimableComponent.Status)
            {
                case MapEntityClaimState.Razing:
                    _container.gameObject.SetActive(true);
                    SetupTurnsToComplete(_adventureFacade.MapEntities.GetTotalRoundsToRaze(_mapEntity.Id), _adventureFacade.MapEntities.GetRoundsLeftUntilRazed(_mapEntity.Id));
                    break;
                case MapEntityClaimState.Conversion:
                    _container.gameObject.SetActive(true);
                    SetupTurnsToComplete(_adventureFacade.MapEntities.GetTotalRoundsToConvert(_mapEntity.Id), _adventureFacade.MapEntities.GetRoundsLeftUntilConvert(_mapEntity.Id));
                    break;
                // Claimed entities keep the container hidden.
                case MapEntityClaimState.Claimed:
                    break;
            }
        }

        void SetupTurnsToComplete(int totalRounds, int roundsLeft)
        {
            // In the round the status changed, no rounds count as elapsed. Example: 4 total and 3
            // left gives 1 filled and 3 empty markers when the change was in an earlier round, but
            // only 3 empty markers in the same round.
            if(_claimableComponent.RoundWhenStatusChanged != _adventureFacade.Teams.CurrentRound)
            {
                int roundsElapsed = totalRounds - roundsLeft;
                for (int i = 0; i < roundsElapsed; i++)
                {
                    Spawn().SetFilled(true);
                }
            }

            for(int i = 0; i < roundsLeft; i++)
            {
                Spawn().SetFilled(false);
            }
        }


        TownStatusControllerRoundEntry Spawn()
        {
            TownStatusControllerRoundEntry toSpawn = null;
            if (_inactiveEntries.Count > 0)
            {
                toSpawn = _inactiveEntries.Dequeue();
            }
            else
            {
                toSpawn = Instantiate(_roundEntryPrefab, _roundGridParent.MonoTransform);
            }

            toSpawn.gameObject.SetActive(true);
            _activeEntries.Add(toSpawn);
            return toSpawn;
        }

        void Despawn(TownStatusControllerRoundEntry entry)
        {
            entry.gameObject.SetActive(false);
            // Moved to the end so reused markers line up after the ones still active.
            entry.transform.SetAsLastSibling();
            _inactiveEntries.Enqueue(entry);
            _activeEntries.Remove(entry);
        }

        void DespawnAll()
        {
            // Walks backwards because Despawn removes entries from the list being iterated.
            for(int i = _activeEntries.Count - 1; i >= 0; --i)
            {
                Despawn(_activeEntries[i]);
            }
            _activeEntries.Clear();
        }
    }
}
