using System;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // One step of a moving unit (a commander on the map, a troop in battle): who, from where, to
    // where, and its health after the step as a share of its full health.
    public struct StepPayload
    {
        public int id;
        public Vector2Int from;
        public Vector2Int to;
        public float ResultingHealthPercent;

        public StepPayload(int id, Vector2Int from, Vector2Int to, float resultingHealthPercent = 1f)
        {
            this.id = id;
            this.from = from;
            this.to = to;
            ResultingHealthPercent = resultingHealthPercent;
        }
    }

    // Raised for every tile a commander steps onto.
    public interface ICommanderMovementDetector
    {
        event Action<StepPayload> OnCommanderStepped;
    }
}
