using System;
using SongsOfConquest.Client.Adventure.Commander;

namespace SongsOfConquest.Client.Battle
{
    // Raised for every tile a battle troop steps onto.
    public interface IBattleTroopMovementDetector
    {
        event Action<StepPayload> OnTroopStepped;
    }
}
