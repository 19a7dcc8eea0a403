// Stand-in for the networking library's commands: requests are validated and turned into responses on the server, responses run on the sides they are sent to.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Zenject;

namespace Fennelia.Networking.Commands
{
    // A class holding one command's nested Request, RequestValidator, ResponseBuilder, Response and ResponseExecutor.
    public interface ICommandContainer
    {
    }

    public interface IDebuggableCommandRequest : ICommandRequest
    {
        string GetDebugInfo();
    }

    public interface IDebuggableCommandResponse : ICommandResponse
    {
        string GetDebugInfo();
    }

    public enum ResponseProcessType
    {
        ServerOnly,
        ClientOnly,
        ProcessAndSend,
        ExcludeSender
    }

    public enum CommandProcessingMode
    {
        Immediate,
        PreProcess,
        ProcessAll,
        POSTPONE,
        Off
    }

    public class ValidationInfo
    {
        // True when the server itself issued the request rather than a client.
        public bool IsServerRequest;
    }

    public class ExecutorInfo
    {
        public bool IsServer;
        public int ClientID;
        public int SenderClientID;
    }

    public interface ICommandRequestValidator
    {
        ValidationResult Validate(ICommandRequest request, int clientID, ValidationInfo info);
    }

    public abstract class AbstractCommandRequestValidator<TRequest> : ICommandRequestValidator
    {
        ValidationResult ICommandRequestValidator.Validate(ICommandRequest request, int clientID, ValidationInfo info)
        {
            return Validate((TRequest)request, clientID, info);
        }

        protected abstract ValidationResult Validate(TRequest request, int clientID, ValidationInfo info);

        protected ValidationResult Succeed()
        {
            return ValidationResult.Succeed();
        }

        protected ValidationResult Fail(int errorCode)
        {
            return ValidationResult.Fail(errorCode);
        }
    }

    public struct BuiltResponse
    {
        public ICommandResponse Response;
        public ResponseProcessType ProcessType;
        public int? ClientId;
    }

    public interface ICommandResponseBuilder
    {
        List<BuiltResponse> Build(ICommandRequest request, int clientID);
    }

    public abstract class AbstractCommandResponseBuilder<TRequest> : ICommandResponseBuilder
    {
        private List<BuiltResponse> _built;

        List<BuiltResponse> ICommandResponseBuilder.Build(ICommandRequest request, int clientID)
        {
            var outer = _built;
            var built = _built = new List<BuiltResponse>();
            try
            {
                Build((TRequest)request, clientID);
            }
            finally
            {
                _built = outer;
            }
            return built;
        }

        protected abstract void Build(TRequest request, int clientID);

        // Without a client id a ClientOnly response goes back to the sender.
        protected void Add(ICommandResponse response, ResponseProcessType processType, int? clientId = null)
        {
            _built.Add(new BuiltResponse { Response = response, ProcessType = processType, ClientId = clientId });
        }
    }

    public interface ICommandResponseExecutor
    {
        void Execute(ICommandResponse response, ExecutorInfo info);
    }

    public abstract class AbstractCommandResponseExecutor<TResponse> : ICommandResponseExecutor
    {
        void ICommandResponseExecutor.Execute(ICommandResponse response, ExecutorInfo info)
        {
            Execute((TResponse)response, info);
        }

        protected abstract void Execute(TResponse response, ExecutorInfo info);
    }

    public class CommandTypes
    {
        public Type Container;
        public Type Request;
        public Type Response;
        public Type RequestValidator;
        public Type ResponseBuilder;
        public Type ResponseExecutor;
    }

    public interface ICommandLookup
    {
        CommandTypes Get(Type requestType);
    }

    // Finds every command of the loaded code once: containers by their nested types, handlers by their generic argument.
    public class CommandLookup : ICommandLookup
    {
        private static Dictionary<Type, CommandTypes> _byRequest;
        private static Dictionary<Type, CommandTypes> _byResponse;

        public CommandTypes Get(Type requestType)
        {
            Build();
            return _byRequest.TryGetValue(requestType, out var types) ? types : new CommandTypes { Request = requestType };
        }

        public CommandTypes GetForResponse(Type responseType)
        {
            Build();
            return _byResponse.TryGetValue(responseType, out var types) ? types : new CommandTypes { Response = responseType };
        }

        private static void Build()
        {
            if (_byRequest != null)
            {
                return;
            }
            var own = typeof(ICommandRequest).Assembly;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                                 .Where(a => a == own || a.GetReferencedAssemblies().Any(n => n.FullName == own.FullName))
                                 .SelectMany(LoadableTypes)
                                 .Where(t => t.IsClass && !t.IsAbstract)
                                 .ToList();
            var validators = HandlersOf(types, typeof(AbstractCommandRequestValidator<>));
            var builders = HandlersOf(types, typeof(AbstractCommandResponseBuilder<>));
            var executors = HandlersOf(types, typeof(AbstractCommandResponseExecutor<>));
            var byRequest = new Dictionary<Type, CommandTypes>();
            var byResponse = new Dictionary<Type, CommandTypes>();
            foreach (var container in types.Where(t => typeof(ICommandContainer).IsAssignableFrom(t)))
            {
                var nested = container.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);
                var entry = new CommandTypes
                {
                    Container = container,
                    Request = nested.FirstOrDefault(t => typeof(ICommandRequest).IsAssignableFrom(t) && !t.IsAbstract),
                    Response = nested.FirstOrDefault(t => typeof(ICommandResponse).IsAssignableFrom(t) && !t.IsAbstract)
                };
                Register(entry, validators, builders, executors, byRequest, byResponse);
            }
            foreach (var request in validators.Keys.Concat(builders.Keys).Where(t => !byRequest.ContainsKey(t)).Distinct().ToList())
            {
                Register(new CommandTypes { Request = request }, validators, builders, executors, byRequest, byResponse);
            }
            foreach (var response in executors.Keys.Where(t => !byResponse.ContainsKey(t)).ToList())
            {
                Register(new CommandTypes { Response = response }, validators, builders, executors, byRequest, byResponse);
            }
            _byResponse = byResponse;
            _byRequest = byRequest;
        }

        private static void Register(CommandTypes entry, Dictionary<Type, Type> validators, Dictionary<Type, Type> builders, Dictionary<Type, Type> executors, Dictionary<Type, CommandTypes> byRequest, Dictionary<Type, CommandTypes> byResponse)
        {
            if (entry.Request != null)
            {
                validators.TryGetValue(entry.Request, out entry.RequestValidator);
                builders.TryGetValue(entry.Request, out entry.ResponseBuilder);
                byRequest[entry.Request] = entry;
            }
            if (entry.Response != null)
            {
                executors.TryGetValue(entry.Response, out entry.ResponseExecutor);
                byResponse[entry.Response] = entry;
            }
        }

        private static Dictionary<Type, Type> HandlersOf(IEnumerable<Type> types, Type openBase)
        {
            var result = new Dictionary<Type, Type>();
            foreach (var type in types)
            {
                for (var t = type.BaseType; t != null; t = t.BaseType)
                {
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == openBase)
                    {
                        result[t.GetGenericArguments()[0]] = type;
                        break;
                    }
                }
            }
            return result;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public interface ICommandProcessor
    {
        event Action<ICommandResponse> OnResponseExecuted;

        void SendRequest(ICommandRequest request);
    }

    public interface IClientCommandProcessor : ICommandProcessor
    {
        float AverageRoundTripTime { get; }

        float MinimumRoundTripTime { get; }

        float MaximumRoundTripTime { get; }

        float TotalSentKiloBytes { get; }

        void SetProcessingMode(CommandProcessingMode mode);
    }

    public interface IServerCommandProcessor : ICommandProcessor
    {
        ValidationResult ProcessServerRequest(ICommandRequest request);

        ValidationResult ProcessServerRequestWithoutValidation(ICommandRequest request);

        void ProcessServerResponse(ICommandResponse response, ResponseProcessType processType, int? clientId = null);

        void EnableCommandStatisticsCollection(bool enable);

        void StoreCommandStatisticsToFile(string filePath);
    }

    // Creates a side's validators, builders and executors through that side's container, once per type.
    public class CommandHandlers
    {
        private readonly DiContainer _container;
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public CommandHandlers(DiContainer container)
        {
            _container = container;
        }

        public T Get<T>(Type type) where T : class
        {
            if (type == null)
            {
                return null;
            }
            if (!_instances.TryGetValue(type, out var instance))
            {
                instance = _container.Instantiate(type, Array.Empty<object>());
                _instances.Add(type, instance);
            }
            return (T)instance;
        }

        public void Execute(ICommandResponse response, ExecutorInfo info, CommandLookup lookup, Action<ICommandResponse> onExecuted)
        {
            try
            {
                Get<ICommandResponseExecutor>(lookup.GetForResponse(response.GetType()).ResponseExecutor)?.Execute(response, info);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
            }
            onExecuted?.Invoke(response);
        }
    }

    public class ServerCommandProcessor : IServerCommandProcessor
    {
        private readonly ICommandServer _server;
        private readonly CommandLookup _lookup;
        private readonly CommandHandlers _handlers;
        private readonly Dictionary<string, int> _statistics = new Dictionary<string, int>();
        private bool _collectStatistics;

        public ServerCommandProcessor(ICommandServer server, CommandLookup lookup, DiContainer container)
        {
            _server = server;
            _lookup = lookup;
            _handlers = new CommandHandlers(container);
        }

        public event Action<ICommandResponse> OnResponseExecuted;

        public List<(ICommandRequest Request, ValidationResult Result)> Rejected { get; } = new List<(ICommandRequest, ValidationResult)>();

        public List<ICommandRequest> Accepted { get; } = new List<ICommandRequest>();

        public void SendRequest(ICommandRequest request)
        {
            ProcessServerRequest(request);
        }

        public ValidationResult ProcessServerRequest(ICommandRequest request)
        {
            return Process(request, _server.HostClientId, true, true);
        }

        public ValidationResult ProcessServerRequestWithoutValidation(ICommandRequest request)
        {
            return Process(request, _server.HostClientId, false, true);
        }

        public ValidationResult ProcessClientRequest(ICommandRequest request, int clientId)
        {
            return Process(request, clientId, true, false);
        }

        public void ProcessServerResponse(ICommandResponse response, ResponseProcessType processType, int? clientId = null)
        {
            Distribute(response, processType, clientId, _server.HostClientId);
        }

        public void EnableCommandStatisticsCollection(bool enable)
        {
            _collectStatistics = enable;
            if (!enable)
            {
                _statistics.Clear();
            }
        }

        public void StoreCommandStatisticsToFile(string filePath)
        {
            File.WriteAllLines(filePath, _statistics.OrderByDescending(x => x.Value).Select(x => $"{x.Key}: {x.Value}"));
        }

        private ValidationResult Process(ICommandRequest request, int senderId, bool validate, bool fromServer)
        {
            var types = _lookup.Get(request.GetType());
            if (_collectStatistics)
            {
                var name = request.GetType().FullName ?? request.GetType().Name;
                _statistics[name] = _statistics.TryGetValue(name, out var count) ? count + 1 : 1;
            }
            if (validate)
            {
                var validator = _handlers.Get<ICommandRequestValidator>(types.RequestValidator);
                var result = validator?.Validate(request, senderId, new ValidationInfo { IsServerRequest = fromServer }) ?? ValidationResult.Succeed();
                if (!result.success)
                {
                    Rejected.Add((request, result));
                    return result;
                }
            }
            Accepted.Add(request);
            var builder = _handlers.Get<ICommandResponseBuilder>(types.ResponseBuilder);
            if (builder != null)
            {
                foreach (var built in builder.Build(request, senderId))
                {
                    Distribute(built.Response, built.ProcessType, built.ClientId, senderId);
                }
            }
            return ValidationResult.Succeed();
        }

        private void Distribute(ICommandResponse response, ResponseProcessType processType, int? clientId, int senderId)
        {
            switch (processType)
            {
                case ResponseProcessType.ServerOnly:
                    ExecuteHere(response, senderId);
                    break;
                case ResponseProcessType.ClientOnly:
                    _server.SendResponse(response, clientId ?? senderId, senderId);
                    break;
                case ResponseProcessType.ProcessAndSend:
                    ExecuteHere(response, senderId);
                    foreach (var id in clientId.HasValue ? new[] { clientId.Value } : _server.ClientIds)
                    {
                        _server.SendResponse(response, id, senderId);
                    }
                    break;
                case ResponseProcessType.ExcludeSender:
                    foreach (var id in _server.ClientIds.Where(x => x != senderId))
                    {
                        _server.SendResponse(response, id, senderId);
                    }
                    break;
            }
        }

        private void ExecuteHere(ICommandResponse response, int senderId)
        {
            _handlers.Execute(response, new ExecutorInfo { IsServer = true, ClientID = -1, SenderClientID = senderId }, _lookup, OnResponseExecuted);
        }
    }

    // What a server processor needs from its side: who hosts and how responses reach the clients.
    public interface ICommandServer
    {
        int HostClientId { get; }

        int[] ClientIds { get; }

        void SendResponse(ICommandResponse response, int clientId, int senderId);
    }

    public class ClientCommandProcessor : IClientCommandProcessor
    {
        private readonly int _clientId;
        private readonly Func<ServerCommandProcessor> _server;
        private readonly CommandLookup _lookup;
        private readonly CommandHandlers _handlers;
        private readonly Queue<(ICommandResponse Response, int SenderId)> _postponed = new Queue<(ICommandResponse, int)>();
        private readonly List<float> _roundTrips = new List<float>();
        private long _sentBytes;

        public ClientCommandProcessor(int clientId, Func<ServerCommandProcessor> server, CommandLookup lookup, DiContainer container)
        {
            _clientId = clientId;
            _server = server;
            _lookup = lookup;
            _handlers = new CommandHandlers(container);
        }

        public event Action<ICommandResponse> OnResponseExecuted;

        public CommandProcessingMode Mode { get; private set; } = CommandProcessingMode.Immediate;

        public float AverageRoundTripTime => _roundTrips.Count == 0 ? 0f : _roundTrips.Average();

        public float MinimumRoundTripTime => _roundTrips.Count == 0 ? 0f : _roundTrips.Min();

        public float MaximumRoundTripTime => _roundTrips.Count == 0 ? 0f : _roundTrips.Max();

        public float TotalSentKiloBytes => _sentBytes / 1024f;

        public bool IsProcessing => Mode == CommandProcessingMode.Immediate || Mode == CommandProcessingMode.PreProcess || Mode == CommandProcessingMode.ProcessAll;

        public void SetProcessingMode(CommandProcessingMode mode)
        {
            Mode = mode;
            while (IsProcessing && _postponed.Count > 0)
            {
                var (response, senderId) = _postponed.Dequeue();
                Execute(response, senderId);
            }
        }

        public void SendRequest(ICommandRequest request)
        {
            _sentBytes += SizeOf(request);
            var watch = Stopwatch.StartNew();
            _server()?.ProcessClientRequest(request, _clientId);
            _roundTrips.Add((float)watch.Elapsed.TotalMilliseconds);
        }

        // Responses that arrive while processing is postponed or off wait until it is switched back on.
        public void Receive(ICommandResponse response, int senderId)
        {
            if (IsProcessing && _postponed.Count == 0)
            {
                Execute(response, senderId);
                return;
            }
            _postponed.Enqueue((response, senderId));
        }

        private void Execute(ICommandResponse response, int senderId)
        {
            _handlers.Execute(response, new ExecutorInfo { IsServer = false, ClientID = _clientId, SenderClientID = senderId }, _lookup, OnResponseExecuted);
        }

        private static long SizeOf(ICommandRequest request)
        {
            try
            {
                return JsonConvert.SerializeObject(request, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }).Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    // Sent by the host to the other clients once the game state is ready to be synced.
    public class ServerReadyForSyncCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public string GetDebugInfo() => string.Empty;
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(), ResponseProcessType.ExcludeSender);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public string GetDebugInfo() => string.Empty;
        }

        // A client in a lobby hears of it there, where the lobby starts the game's sync.
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Zenject.InjectOptional] private global::SongsOfConquest.Common.Lobby.LobbyFacade _lobby;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                _lobby?.Commands.RaiseCommand(response);
            }
        }
    }

    // Tells every side which client took over as host, with the checksum of the state it now serves.
    public class OnHostMigratedCommand : ICommandContainer
    {
        public class Request : IDebuggableCommandRequest
        {
            public int NewHostClientId;
            public int AdventureStateChecksum;

            public Request(int newHostClientId, int adventureStateChecksum)
            {
                NewHostClientId = newHostClientId;
                AdventureStateChecksum = adventureStateChecksum;
            }

            public string GetDebugInfo() => $"NewHostClientId: {NewHostClientId}. Checksum: {AdventureStateChecksum}";
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response(request.NewHostClientId, request.AdventureStateChecksum), ResponseProcessType.ProcessAndSend);
            }
        }

        public class Response : IDebuggableCommandResponse
        {
            public int NewHostClientId;
            public int AdventureStateChecksum;

            public Response(int newHostClientId, int adventureStateChecksum)
            {
                NewHostClientId = newHostClientId;
                AdventureStateChecksum = adventureStateChecksum;
            }

            public string GetDebugInfo() => $"NewHostClientId: {NewHostClientId}. Checksum: {AdventureStateChecksum}";
        }
    }
}
