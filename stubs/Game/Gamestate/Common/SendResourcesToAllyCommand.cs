// Stand-in for the command that sends resources to an allied team: checked and applied on the server, announced to the clients.
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class SendResourcesToAllyCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int FromTeamId;
            public int ToTeamId;
            public ResourceType Type;
            public int Amount;

            public Request(int fromTeamId, int toTeamId, ResourceType type, int amount)
            {
                FromTeamId = fromTeamId;
                ToTeamId = toTeamId;
                Type = type;
                Amount = amount;
            }

            public string GetDebugInfo() => $"{Amount} {Type} from team {FromTeamId} to team {ToTeamId}";
        }

        // Only a positive amount the sender has, sent to another team of its partnership.
        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private readonly IServerAdventureFacade _facade;

            public RequestValidator(IServerAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var from = _facade.Teams.Get(request.FromTeamId);
                if (from == null || _facade.Teams.Get(request.ToTeamId) == null || request.FromTeamId == request.ToTeamId
                    || !_facade.Teams.IsInPartnership(request.FromTeamId, request.ToTeamId) || request.Amount <= 0)
                {
                    return Fail(ValidationResult.NOT_ALLOWED);
                }
                return from.Resources.CanAffordResource(request.Type, request.Amount) ? Succeed() : Fail(ValidationResult.NOT_ENOUGH_RESOURCES);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            private readonly InMemoryAdventureFacade _facade;

            public ResponseBuilder(InMemoryAdventureFacade facade)
            {
                _facade = facade;
            }

            protected override void Build(Request request, int clientID)
            {
                _facade.Teams.Get(request.FromTeamId).Resources.GetResource(request.Type).Amount -= request.Amount;
                _facade.Teams.Get(request.ToTeamId).Resources.GetResource(request.Type).Amount += request.Amount;
                // The teams' resource displays (of every client, as they share the state) are told that both stocks changed.
                _facade.CommandsState.RaiseResourceUpdated(request.FromTeamId);
                _facade.CommandsState.RaiseResourceUpdated(request.ToTeamId);
                Add(new Response(request.FromTeamId, request.ToTeamId, request.Type, request.Amount), ResponseProcessType.ProcessAndSend);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int FromTeamId;
            public int ToTeamId;
            public ResourceType Type;
            public int Amount;

            public Response(int fromTeamId, int toTeamId, ResourceType type, int amount)
            {
                FromTeamId = fromTeamId;
                ToTeamId = toTeamId;
                Type = type;
                Amount = amount;
            }

            public string GetDebugInfo() => $"{Amount} {Type} from team {FromTeamId} to team {ToTeamId}";
        }
    }
}
