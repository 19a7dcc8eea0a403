using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    // Raised for every tile a battle troop steps onto.
    public interface IBattleTroopMovementDetector
    {
        event Action<StepPayload> OnTroopStepped;
    }

    // Watches the battle's troops each frame: a troop found on another tile has stepped there from where it stood.
    public class BattleTroopMovementDetector : IBattleTroopMovementDetector, Zenject.ITickable
    {
        private readonly IClientBattleFacade _battleFacade;
        private readonly Dictionary<int, Vector2Int> _positions = new Dictionary<int, Vector2Int>();

        public BattleTroopMovementDetector(IClientBattleFacade battleFacade)
        {
            _battleFacade = battleFacade;
        }

        public event Action<StepPayload> OnTroopStepped;

        public void Tick()
        {
            foreach (IBattleTroopState troop in _battleFacade.Troops.All)
            {
                if (_positions.TryGetValue(troop.Id, out Vector2Int from) && from != troop.Position)
                {
                    OnTroopStepped?.Invoke(new StepPayload(troop.Id, from, troop.Position));
                }
                _positions[troop.Id] = troop.Position;
            }
        }
    }
}
