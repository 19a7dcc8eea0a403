/*
 * Sends a command request and returns an Async that completes when the client command processor
 * reports executing a response of the type paired with that request. Pending waits are keyed by
 * response type, so only one request per response type can be outstanding. Initialize must run
 * before responses arrive, because completion depends on the OnResponseExecuted subscription it
 * adds.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using System;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest
{
    public interface IResponseExecutionWaiter : IInitializable, IDisposable
    {
        Async SendAndAwait(ICommandRequest request);
    }
}

namespace SongsOfConquest.Client
{
    public class ResponseExecutionWaiter : SongsOfConquest.IResponseExecutionWaiter
    {
        private ICommandLookup _commandLookup;
        private IClientCommandProcessor _commandProcessor;

        private Dictionary<Type, Async> _queue = new Dictionary<Type, Async>();

        [Inject]
        public ResponseExecutionWaiter(ICommandLookup commandLookup, IClientCommandProcessor commandProcessor)
        {
            if (commandLookup == null) throw new ArgumentNullException(nameof(commandLookup));
            if (commandProcessor == null) throw new ArgumentNullException(nameof(commandProcessor));
            _commandLookup = commandLookup;
            _commandProcessor = commandProcessor;
        }

        public void Initialize() => _commandProcessor.OnResponseExecuted += HandleResponseExecuted;
        public void Dispose() => _commandProcessor.OnResponseExecuted -= HandleResponseExecuted;

        public Async SendAndAwait(ICommandRequest request)
        {
            var commandTypes = _commandLookup.Get(request.GetType());

            // Requests without a paired response type are rejected, because nothing could complete
            // the wait.
            if (commandTypes.Response == null)
                throw new InvalidOperationException("Its not possible to wait for " + request.GetType().Name + ", as it has no response.");

            if (_queue.ContainsKey(commandTypes.Response))
                throw new InvalidOperationException("The response for " + request.GetType().Name + " have already been queued. You can only queue one of each type at the same time!");

            var async = new Async();
            // The entry is registered before sending, so a response executed during SendRequest
            // still finds it.
            _queue.Add(commandTypes.Response, async);
            _commandProcessor.SendRequest(request);
            return async;
        }

        private void HandleResponseExecuted(ICommandResponse response)
        {
            var responseType = response.GetType();

            // Responses nobody is waiting for are ignored. The entry is removed before completing,
            // so a continuation may queue the same response type again.
            if (_queue.ContainsKey(responseType))
            {
                var async = _queue[responseType];
                _queue.Remove(responseType);
                async.Complete();
            }
        }
    }
}
