/*
 * Defines a networking command that carries an array of crossplay realms from a sending client to
 * processing on the server. The validator accepts every request. The builder pairs the sender's
 * client ID with the same array in a Response marked ServerOnly. The Response executor here is
 * empty. Both request and response render the realms as a comma-joined list for debugging.
 */
#region

using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;

#endregion

namespace SongsOfConquest.Common.Lobby.Commands {
    public class RequestLobbySettingsOnJoinCommand : ICommandContainer {
        public class Request : IDebuggableCommandRequest {
            public SocialPlatforms.CrossplayRealm[] AvailableCrossplayRealms;

            public Request(SocialPlatforms.CrossplayRealm[] availableCrossplayRealms) =>
                AvailableCrossplayRealms = availableCrossplayRealms;

            /// <summary>
            /// Each realm is written as its enum name and joined with commas; an empty array gives
            /// "AvailableRealms: " with nothing after it.
            /// </summary>
            public string GetDebugInfo() => "AvailableRealms: " +
                                            String.Join(",", AvailableCrossplayRealms);
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request> {
            protected override ValidationResult Validate(Request request, int clientID,
                ValidationInfo info) => Succeed();
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request> {
            protected override void Build(Request request, int clientID) {
                // The client ID comes from the transport's clientID argument, not from the
                // request, so the response records which client actually sent it.
                Add(new Response(clientID, request.AvailableCrossplayRealms), ResponseProcessType.ServerOnly);
            }
        }

        public class Response : IDebuggableCommandResponse {
            public int ClientId;
            public SocialPlatforms.CrossplayRealm[] AvailableCrossplayRealms;

            public Response(int clientId, SocialPlatforms.CrossplayRealm[] availableCrossplayRealms) {
                ClientId = clientId;
                AvailableCrossplayRealms = availableCrossplayRealms;
            }

            public string GetDebugInfo() => $"ClientId: {ClientId}. AvailableRealms: {String.Join(",", AvailableCrossplayRealms)}";
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response> {
            /// <summary>
            /// Executing the response does nothing in this executor.
            /// </summary>
            protected override void Execute(Response response, ExecutorInfo info) { }
        }
    }
}
