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

namespace SongsOfConquest.Client.Adventure.Commander
{
    // Turns the game's commander moves into one step per tile walked, each from where the commander stood before it.
    public class CommanderMovementDetector : ICommanderMovementDetector, Zenject.IInitializable, IDisposable
    {
        private readonly SongsOfConquest.Client.Gamestate.IClientAdventureFacade _facade;
        private readonly System.Collections.Generic.Dictionary<int, Vector2Int> _positions = new System.Collections.Generic.Dictionary<int, Vector2Int>();

        public CommanderMovementDetector(SongsOfConquest.Client.Gamestate.IClientAdventureFacade facade)
        {
            _facade = facade;
        }

        public event Action<StepPayload> OnCommanderStepped;

        public void Initialize()
        {
            foreach (var commander in _facade.Commanders.All)
            {
                _positions[commander.Id] = commander.Position;
            }
            _facade.Commands.OnCommanderMoved += HandleCommanderMoved;
        }

        public void Dispose()
        {
            _facade.Commands.OnCommanderMoved -= HandleCommanderMoved;
        }

        private void HandleCommanderMoved(SongsOfConquest.Common.Gamestate.Facade.OnCommanderMovedPayload payload)
        {
            foreach (var node in payload.path)
            {
                var to = new Vector2Int(node.point.x, node.point.y);
                var from = _positions.TryGetValue(payload.CommanderId, out var position) ? position : to;
                _positions[payload.CommanderId] = to;
                OnCommanderStepped?.Invoke(new StepPayload(payload.CommanderId, from, to));
            }
        }
    }
}
