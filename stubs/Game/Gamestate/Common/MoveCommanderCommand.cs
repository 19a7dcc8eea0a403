// Stand-in for the command that moves a commander along a path: checked and carried out on the server, which then answers with the interaction at the path's end (a map entity reached, a hostile army attacked or offering to join).
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public class MoveCommanderCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int CommanderId;
            public Vector2Int[] Path;

            public Request(int commanderId, Vector2Int[] path)
            {
                CommanderId = commanderId;
                Path = path;
            }

            public string GetDebugInfo() => $"Move commander {CommanderId} to {(Path.Length > 0 ? Path[Path.Length - 1].ToString() : "nowhere")}";
        }

        // A living commander of a team whose turn it is, with moves left and somewhere to go.
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private readonly InMemoryAdventureFacade _facade;

            public RequestValidator(InMemoryAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _facade.CommandersState.Find(request.CommanderId);
                bool inTurn = commander != null && _facade.State.Round.CurrentTurn.Teams.Any(t => t.TeamId == commander.TeamId && t.IsAlive && !t.IsCurrentlyInBattle);
                return inTurn && commander.IsAlive && commander.MovesLeft > 0 && request.Path != null && request.Path.Length > 0
                    ? Succeed() : Fail(ValidationResult.NOT_ALLOWED);
            }
        }

        // The commander walks the path up to a commander standing at its end; having reached the end it
        // meets what is there: a hostile army (which offers to join a much stronger one, else is attacked)
        // or a map entity (the interaction result goes out, or a magic gate is discovered).
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                var commander = _facade.CommandersState.Find(request.CommanderId);
                Vector2Int end = request.Path[request.Path.Length - 1];
                var other = _facade.Commanders.GetAtPoint(commander.TeamId, end);
                var walk = other != null ? request.Path.Take(request.Path.Length - 1).ToArray() : request.Path;
                _facade.CommandsState.MoveCommander(commander.Id, walk);
                if (walk.Length > 0 && commander.Position != walk[walk.Length - 1])
                {
                    return;
                }
                if (other != null)
                {
                    if (other.TeamId != commander.TeamId && !_facade.Teams.IsInPartnership(other.TeamId, commander.TeamId))
                    {
                        Meet(commander, other);
                    }
                    return;
                }
                IMapEntity entity = _facade.MapEntities.GetAt(commander.TeamId, end);
                // A magic gate reached is discovered, and the commander's team is told.
                if (entity != null && entity.TryGetComponent(out MagicGateComponent gate))
                {
                    gate.Status = MagicGateStatus.Discovered;
                    _facade.CommandsState.RaiseMagicGateStatusChanged(new MagicGateNotificationCommand.Response { CommanderId = commander.Id, MapEntityId = entity.Id, Status = gate.Status });
                }
                else if (entity != null)
                {
                    // The commander has visited it.
                    (entity as SongsOfConquest.Common.Entities.MapEntity)?.AddVisit(commander.Id);
                    _facade.CommandsState.RaiseInteractionResult(commander.Id, entity.Id);
                    _facade.CommandsState.RaiseMapTriggers(TriggerExecutedCommand.TriggerSource.ExploreMapEntity, commander, end, entity.Id);
                }
            }

            private void Meet(ICommanderState attacker, ICommanderState defender)
            {
                bool neutral = _facade.TeamsState.Find(defender.TeamId)?.IsNeutral ?? false;
                if (neutral && _facade.Commanders.GetArmyValue(defender.Id) * 2 <= _facade.Commanders.GetArmyValue(attacker.Id))
                {
                    _facade.CommandsState.RaiseHostileOffersToJoin(new OnHostileOffersToJoinPayload
                    {
                        AttackingCommanderId = attacker.Id,
                        DefendingCommanderId = defender.Id,
                        Type = HostileJoinType.Honorable,
                    });
                    return;
                }
                _facade.CommandsState.Attack(attacker.Id, defender.Id, AttackCommanderCommand.FightOrFlightHandling.Ask);
            }
        }
    }
}
