/*
 * Sends and receives co-op minimap pings through the shared message processor, and does both only
 * when the config key "co-op.enableMiniMapPings" is true (it defaults to false). Initialize
 * subscribes to incoming messages and Dispose removes the handler. Messages with the 'U'
 * identifier are unpacked into MinimapPingUpdate and raised through OnPingReceived. Ping limits
 * sends to one every 0.25 seconds, caches the clients of the human teams in the local team's
 * partnership, and sends the packed ping only to those clients.
 */
using System;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking.Messages;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.MinimapPinging
{
    public class MinimapPingManager : IMinimapPingManager, IInitializable, IDisposable
    {
        public Action<MinimapPingUpdate> OnPingReceived { get; set; }

        /// <summary>
        /// Separates ping messages from the other traffic on the same message processor.
        /// </summary>
        private const byte MessageIdentifier = (byte)'U';

        private readonly IMessageProcessor _messageProcessor;
        private readonly IClientAdventureFacade _adventureFacade;
        
        private readonly bool _isEnabled;
        
        private float _lastPingTimestamp;
        
        /// <summary>
        /// -1 means no team has been cached yet, so the first Ping always builds the client list.
        /// </summary>
        private int _currentTeamId = -1;
        private int[] _currentClientIds = Array.Empty<int>();
        
        public MinimapPingManager(IMessageProcessor messageProcessor, IGameConfig gameConfig, IClientAdventureFacade adventureFacade)
        {
            _messageProcessor = messageProcessor;
            _adventureFacade = adventureFacade;
            _isEnabled = gameConfig.GetValue("co-op.enableMiniMapPings", false);
        }

        public void Initialize()
        {
            _messageProcessor.onMessageReceived += HandleMessageReceived;    
        }

        public void Dispose()
        {
            _messageProcessor.onMessageReceived -= HandleMessageReceived;
        }

        private void HandleMessageReceived(Message msg)
        {
            if (!_isEnabled) return;
            if (msg.identifier != MessageIdentifier) return;
            // The message data holds the int produced by MinimapPingUpdate.Pack.
            var pingUpdate = MinimapPingUpdate.Unpack((int)msg.data);
            OnPingReceived?.Invoke(pingUpdate);
        }

        public void Ping(int x, int y)
        {
            if (!_isEnabled) return;
            
            // Uses real time, so pausing or time scaling does not change the limit. Example: a
            // ping at 10.0 s is sent, one at 10.2 s is dropped and one at 10.3 s is sent.
            if (Time.realtimeSinceStartup - _lastPingTimestamp < 0.25f) return;
            // The timestamp is updated before the recipient check, so a ping that reaches no one
            // still counts toward the limit.
            _lastPingTimestamp = Time.realtimeSinceStartup;
            
            // Recalculate client IDs if the local player switched teams.
            if (_currentTeamId == -1 || _currentTeamId != _adventureFacade.Teams.LocalTeamInControlId)
            {
                _currentTeamId = _adventureFacade.Teams.LocalTeamInControlId;
                var partnership = _adventureFacade.Teams.GetPartnershipByTeamId(_currentTeamId);
                // Only human-controlled teams are kept. Distinct stops a client that controls
                // several partner teams from being listed twice.
                _currentClientIds = partnership.TeamsInPartnership
                    .Where(teamId => _adventureFacade.Teams.Get(teamId).IsHumanPlayer())
                    .Select(teamId => _adventureFacade.Teams.GetClientForTeam(teamId))
                    .Distinct()
                    .ToArray();
            }

            // With no human clients in the partnership, nothing is sent.
            if (_currentClientIds.Length == 0)
            {
                return;
            }
            
            var packedValue = new MinimapPingUpdate(_currentTeamId, x, y).Pack();
            var msg = new Message(MessageIdentifier, packedValue);
            _messageProcessor.Send(msg, _currentClientIds, false);
        }
    }
}
