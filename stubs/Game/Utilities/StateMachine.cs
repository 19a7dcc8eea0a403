// Stand-in for the game toolkit's state machine: enum-keyed states with enter, update and exit callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Utilities
{
    public class StateMachine<T> where T : struct, Enum
    {
        private class State
        {
            public Action OnEnter;
            public Action OnUpdate;
            public Action OnExit;
        }

        private readonly string _name;
        private readonly bool _logTransitions;
        private readonly Dictionary<T, State> _states = new Dictionary<T, State>();
        private State _current;

        public StateMachine(string name = null, bool logTransitions = false)
        {
            _name = name ?? typeof(T).Name;
            _logTransitions = logTransitions;
        }

        // default(T) until the first ChangeState.
        public T CurrentStateType { get; private set; }

        public void RegisterState(T state, Action onEnter = null, Action onUpdate = null, Action onExit = null)
        {
            _states[state] = new State { OnEnter = onEnter, OnUpdate = onUpdate, OnExit = onExit };
        }

        // Exits the current state and enters the new one, also when it is the same state. States
        // that were never registered have no callbacks.
        public void ChangeState(T state)
        {
            if (_logTransitions)
            {
                Debug.Log($"[{_name}] {(_current == null ? "(none)" : CurrentStateType.ToString())} -> {state}");
            }

            State previous = _current;
            _current = null;
            previous?.OnExit?.Invoke();

            CurrentStateType = state;
            _states.TryGetValue(state, out State next);
            _current = next ?? new State();
            _current.OnEnter?.Invoke();
        }

        public void Update()
        {
            _current?.OnUpdate?.Invoke();
        }
    }
}
