/*
 * Defines a command that carries a target client ID and a flag saying whether settings changed,
 * and routes the result to that client. The builder copies both values into a Response marked
 * ClientOnly and addressed to request.ClientId. The validator accepts every request, and the
 * Response executor here is empty.
 */
#region

using Fennelia.Networking;
using Fennelia.Networking.Commands;

#endregion

namespace SongsOfConquest.Common.Lobby.Commands {
    public class ServerResponseToLobbySettingsOnJoinCommand : ICommandContainer {
        public class Request : IDebuggableCommandRequest {
            public int ClientId;
            public bool DidChangeSettings;

            public Request(int clientId, bool didChangeSettings) {
                ClientId = clientId;
                DidChangeSettings = didChangeSettings;
            }

            public string GetDebugInfo() => $"ClientId: {ClientId}. DidChangeSettings:{DidChangeSettings}";
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            /// <summary>
            /// Every request passes, including one naming any client ID.
            /// </summary>
            protected override ValidationResult Validate(Request request, int clientID,
                ValidationInfo info) => Succeed();
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            protected override void Build(Request request, int clientID) {
                // The recipient is request.ClientId from the payload, not the clientID of whoever
                // sent the request, so the sender chooses which client receives it.
                Add(new Response(request.ClientId, request.DidChangeSettings), ResponseProcessType.ClientOnly, request.ClientId);
            }
        }

        public class Response : IDebuggableCommandResponse {
            public int ClientId;
            public bool DidChangeSettings;

            public Response(int clientId, bool didChangeSettings) {
                ClientId = clientId;
                DidChangeSettings = didChangeSettings;
            }

            public string GetDebugInfo() => $"ClientId: {ClientId}. DidChangeSettings:{DidChangeSettings}";
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            /// <summary>
            /// Executing the response does nothing in this executor.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) { }
        }
    }
}
