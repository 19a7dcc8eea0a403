// Stand-in for the adventure commands whose parts the client reads: trigger sources, fight-or-flight choices, team defeats (carried out on the server) and magic gate notices.
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public static class TriggerExecutedCommand
    {
        public enum TriggerSource
        {
            SelfTriggered,
            Encounter,
            EncounterOnTriggerUse,
            CommanderInteraction,
            CommanderDefeated,
            CollectionMapEntity,
            ClaimMapEntity,
            DestroyMapEntity,
            ExploreMapEntity
        }
    }

    public static class AttackCommanderCommand
    {
        public enum FightOrFlightHandling
        {
            Ask,
            Fight,
            Flight
        }
    }

    public class MagicGateNotificationCommand : ICommandContainer
    {
        public class Response : IDebuggableCommandResponse
        {
            public int CommanderId;
            public int MapEntityId;
            public MagicGateStatus Status;

            public string GetDebugInfo() => $"Commander {CommanderId} at magic gate {MapEntityId}: {Status}";
        }
    }
}

namespace SongsOfConquest.Common.Gamestate
{
    public class KillTeamCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int teamId;

            public Request(int teamId)
            {
                this.teamId = teamId;
            }

            public string GetDebugInfo() => $"Kill team {teamId}";
        }

        // The team is out of the game.
        public class ResponseBuilder : AdventureResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                _facade.CommandsState.KillTeam(request.teamId);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int teamId;

            public string GetDebugInfo() => $"Team {teamId} killed";
        }
    }
}
