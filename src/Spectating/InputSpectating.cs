/*
 * Shares the local player's cursor tile with the human partner teams in co-op, and raises an event
 * when a partner's cursor update arrives. Initialize reads the send interval and enable flag from
 * config and subscribes to incoming messages, Tick counts a timer down and calls SendUpdate, and
 * Dispose unsubscribes. Each update is a team id and tile coordinates packed into one int under a
 * fixed message identifier; the receiver unpacks it and invokes OnUpdate. Nothing is sent when
 * there are no partner clients or the cursor has been still for over three seconds.
 */
using System;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking.Messages;
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using Unity.Collections;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Spectating
{
    /// <summary>
    /// Data sent containing updated state
    /// </summary>
    [Serializable]
    public struct InputSpectatingUpdate
    {
        /// <summary>
        /// The selected team id of this spectated player
        /// </summary>
        public byte team;
        /// <summary>
        /// The id of the selected tile cursor X
        /// </summary>

        public byte x;
        /// <summary>
        /// The id of the selected tile cursor Y
        /// </summary>
        
        public byte y;

        /// <summary>
        /// The casts truncate, so a tile of 12.9 becomes 12; team ids and coordinates are expected
        /// to fit in 0–255.
        /// </summary>
        public InputSpectatingUpdate(int teamId, Vector2 point)
        {
            team = (byte)teamId;
            x = (byte) point.x;
            y = (byte) point.y;
        }

        /// <summary>
        /// Team goes in bits 16–23, x in 8–15 and y in 0–7; team 2, x 10, y 5 gives 131072 + 2560 +
        /// 5 = 133637.
        /// </summary>
        public int Pack()
        {
            return team << 16 | x << 8 | y;
        }

        /// <summary>
        /// Reverses Pack by shifting and keeping only the low byte; 133637 &gt;&gt; 8 is 522, whose
        /// low byte is 10.
        /// </summary>
        public static InputSpectatingUpdate Unpack(int packedValue)
        {
            var team = (byte)(packedValue >> 16);
            var x = (byte)(packedValue >> 8);
            var y = (byte)(packedValue);

            return new InputSpectatingUpdate(team, new Vector2(x, y));
        }
    }

    
    public class InputSpectating : IInitializable, ITickable, IDisposable
    {
        private const byte MessageIdentifier = (byte) '\x50';
        
        private readonly IMessageProcessor _messageProcessor;
        private readonly IGameConfig _gameConfig;
        private readonly IInputReporter _inputReporter;
        private readonly IClientAdventureFacade _adventureFacade;

        private bool _allowInputSpectating;

        public Action<InputSpectatingUpdate> OnUpdate;
        
        /// <summary>
        /// This default is replaced in Initialize by the config value, which falls back to 0, and
        /// Tick does nothing at 0.
        /// </summary>
        private float _updateInterval = 0.5f;
        private float _timer;

        /// <summary>
        /// -1 means no team has been resolved yet, which forces the partner lookup on the first
        /// send.
        /// </summary>
        private int _currentTeamId = -1;
        private int[] _currentClientIds = { };

        private Vector2 _lastPoint;
        /// <summary>
        /// Seconds since the cursor last moved at least 0.1; it is reset in SendUpdate.
        /// </summary>
        private float _lastPointDelay;
        
        public InputSpectating(IMessageProcessor messageProcessor, IGameConfig gameConfig, IInputReporter inputReporter, IClientAdventureFacade adventureFacade)
        {
            _messageProcessor = messageProcessor;
            _gameConfig = gameConfig;
            _inputReporter = inputReporter;
            _adventureFacade = adventureFacade;
        }

        public void Initialize()
        {
            _updateInterval = _gameConfig.TryGetValue("spectating.inputUpdateInterval", 0f);
            _allowInputSpectating = _gameConfig.TryGetValue("co-op.allowInputSpectating", false);
            _messageProcessor.onMessageReceived += HandleMessageReceived;
        }

        public void Tick()
        {
            if (_updateInterval <= 0 || !_allowInputSpectating)
            {
                return;
            }

            // The idle delay grows on every enabled tick, not just on sends, so the three-second
            // check sees real elapsed time.
            _lastPointDelay += Time.deltaTime;
            _timer -= Time.deltaTime;
            if (_timer > 0) return;

            // Resetting to the interval paces sends; an interval of 0.5 sends about twice a
            // second.
            _timer = _updateInterval;
            SendUpdate();
        }

        public void Dispose()
        {
            _messageProcessor.onMessageReceived -= HandleMessageReceived;
        }

        private void HandleMessageReceived(Message msg)
        {
            if (!_allowInputSpectating)
            {
                return;
            }

            if (msg.identifier != MessageIdentifier)
            {
                return;
            }

            var data = InputSpectatingUpdate.Unpack((int)msg.data);
            OnUpdate?.Invoke(data);
        }

        private void SendUpdate()
        {
            // Recipients are looked up only when the controlling team changes and are cached
            // otherwise.
            if (_currentTeamId == -1 || _currentTeamId != _adventureFacade.Teams.LocalTeamInControlId)
            {
                _currentTeamId = _adventureFacade.Teams.LocalTeamInControlId;
                var currentPartnerships = _adventureFacade.Teams.GetPartnershipByTeamId(_currentTeamId);
                // A partnership with one team has no one to share with, so no recipients are
                // computed.
                if (currentPartnerships.TeamsInPartnership.Length <= 1)
                {
                    return;
                }
                
                // Keeps the other human teams in the partnership and maps each to its client id.
                _currentClientIds = currentPartnerships.TeamsInPartnership
                    .Where(x => x != _currentTeamId && _adventureFacade.Teams.Get(x).IsHumanPlayer())
                    .Select(x => _adventureFacade.Teams.GetClientForTeam(x)).ToArray();
            }
            
            if (_currentClientIds.Length == 0)
            {
                return;
            }

            // Stop sending after a while when the cursor is not moving
            if (Vector2.Distance(_lastPoint, _inputReporter.Point) < 0.1f)
            {
                if (_lastPointDelay > 3f)
                {
                    return;
                }
            }
            else
            {
                // Movement resets the idle clock, so sending starts again after a pause.
                _lastPointDelay = 0;
            }

            _lastPoint = _inputReporter.Point;
            var msg = new Message(MessageIdentifier, new InputSpectatingUpdate(_currentTeamId, _lastPoint).Pack());
            _messageProcessor.Send(msg, _currentClientIds, false);
        }
    }
}
