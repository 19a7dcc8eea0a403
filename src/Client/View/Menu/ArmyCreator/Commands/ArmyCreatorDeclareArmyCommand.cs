using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.Commands
{
    /// <summary>
    /// A player of an online army creator battle declares the army it brings; the army is passed
    /// on to the host and every other side.
    /// </summary>
    public class ArmyCreatorDeclareArmyCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public ArmyReference ArmyReference;

            public Request(ArmyReference armyReference)
            {
                ArmyReference = armyReference;
            }

            public string GetDebugInfo() => $"Commander: {ArmyReference?.Commander}. Troops: {ArmyReference?.Troops?.Length ?? 0}";
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.ArmyReference), ResponseProcessType.ProcessAndSend);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public ArmyReference ArmyReference;

            public Response(ArmyReference armyReference)
            {
                ArmyReference = armyReference;
            }

            public string GetDebugInfo() => $"Commander: {ArmyReference?.Commander}. Troops: {ArmyReference?.Troops?.Length ?? 0}";
        }
    }
}
