// Stand-in for the networking library's small messages: packed values sent straight to chosen clients, and the local input point they report.
using System;
using UnityEngine;

namespace Fennelia.Networking.Messages
{
    public struct Message
    {
        public byte identifier;
        public long data;

        public Message(byte identifier, long data)
        {
            this.identifier = identifier;
            this.data = data;
        }
    }

    public interface IMessageProcessor
    {
        event Action<Message> onMessageReceived;

        void Send(Message message, int[] clientIds, bool reliable);
    }

    // Hands messages to the relay of the game it belongs to, and raises the ones relayed to its client.
    public class MessageProcessor : IMessageProcessor
    {
        private readonly Action<Message, int[]> _relay;

        public MessageProcessor(Action<Message, int[]> relay)
        {
            _relay = relay;
        }

        public event Action<Message> onMessageReceived;

        public void Send(Message message, int[] clientIds, bool reliable)
        {
            _relay(message, clientIds);
        }

        public void Receive(Message message)
        {
            onMessageReceived?.Invoke(message);
        }
    }

    public interface IInputReporter
    {
        Vector2 Point { get; }
    }

    // The point the local player points at, as last set by whoever tracks the input.
    public class InputReporter : IInputReporter
    {
        public Vector2 Point { get; set; }
    }
}
