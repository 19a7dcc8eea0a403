using System;
using UnityEngine;

namespace SongsOfConquest.Client.InputManagement
{
    // A reaction to input. Its owner is the object the handler belongs to, which is what
    // Unregister(owner) removes.
    public abstract class InputCallback
    {
        protected InputCallback(ActionReference? action, Delegate handler)
        {
            Action = action;
            Owner = handler?.Target;
        }

        // The action listened to; null listens to every action.
        public ActionReference? Action { get; }

        public object Owner { get; }

        internal virtual bool Handles(ActionReference action)
        {
            return !Action.HasValue || Action.Value == action;
        }

        internal abstract void Invoke(Vector2 value);
    }

    // Calls the handler when the action is pressed.
    internal class ActionCallback : InputCallback
    {
        private readonly Action _handler;

        public ActionCallback(ActionReference action, Action handler)
            : base(action, handler)
        {
            _handler = handler;
        }

        internal override void Invoke(Vector2 value)
        {
            _handler?.Invoke();
        }
    }

    // Turns one axis of an action into steps of -1, 0 or 1; the constructor reads the horizontal
    // axis.
    public class ClickAxisCallback : InputCallback
    {
        private readonly Action<int> _handler;
        private readonly bool _vertical;

        public ClickAxisCallback(ActionReference action, Action<int> handler)
            : this(action, handler, false)
        {
        }

        private ClickAxisCallback(ActionReference action, Action<int> handler, bool vertical)
            : base(action, handler)
        {
            _handler = handler;
            _vertical = vertical;
        }

        public static ClickAxisCallback Horizontal(ActionReference action, Action<int> handler)
        {
            return new ClickAxisCallback(action, handler, false);
        }

        public static ClickAxisCallback Vertical(ActionReference action, Action<int> handler)
        {
            return new ClickAxisCallback(action, handler, true);
        }

        internal override void Invoke(Vector2 value)
        {
            _handler?.Invoke(Math.Sign(_vertical ? value.y : value.x));
        }
    }

    // Hands the action's stick value to the handler.
    public class StickCallback : InputCallback
    {
        private readonly Action<Vector2> _handler;

        public StickCallback(ActionReference action, Action<Vector2> handler)
            : base(action, handler)
        {
            _handler = handler;
        }

        internal override void Invoke(Vector2 value)
        {
            _handler?.Invoke(value);
        }
    }

    // Calls the handler for any action pressed.
    public class AnyKeyCallback : InputCallback
    {
        private readonly Action _handler;

        public AnyKeyCallback(Action handler)
            : base(null, handler)
        {
            _handler = handler;
        }

        internal override void Invoke(Vector2 value)
        {
            _handler?.Invoke();
        }
    }

    // Calls the handler for a mouse click. There is no mouse here and actions never reach it.
    public class AnyMouseClickCallback : InputCallback
    {
        private readonly Action _handler;

        public AnyMouseClickCallback(Action handler)
            : base(null, handler)
        {
            _handler = handler;
        }

        internal override bool Handles(ActionReference action)
        {
            return false;
        }

        internal override void Invoke(Vector2 value)
        {
            _handler?.Invoke();
        }
    }
}
