/*
 * Tracks pending Async operations so that callers can hold commands until all of them have
 * finished. Wait adds an entry with a deadline and registers a completion callback that removes
 * that entry. Tick, driven as an ITickable, removes expired entries with a warning. OnBeginWait
 * fires when the first entry enters an empty list. OnWaitQueueEmpty fires when the last entry
 * leaves, whether it completed or timed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    // Holds incoming commands back while any registered Async is still pending.
    public interface ICommandWaiter
    {
        bool IsWaiting { get; }
        IEnumerable<string> WaitDebugIdentifiers { get; }

        event Action OnBeginWait;
        event Action OnWaitQueueEmpty;

        void Wait(Async async, string identifier, float maxDuration = CommandWaiter.DefaultMaxDuration);
    }

    // Keeps the pending waits with their deadlines; a wait ends when its Async completes or its
    // time runs out (checked every tick).
    public class CommandWaiter : ICommandWaiter, ITickable
    {
        public const float DefaultMaxDuration = 10f;

        /// <summary>
        /// Entries are matched by reference, so two waits with the same identifier stay separate.
        /// </summary>
        private class Entry
        {
            public string Identifier;
            public float Deadline;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private readonly ITime _time;

        public event Action OnBeginWait;
        public event Action OnWaitQueueEmpty;

        public CommandWaiter(ITime time)
        {
            _time = time;
        }

        public bool IsWaiting => _entries.Count > 0;

        /// <summary>
        /// Returns a copied list, so callers can enumerate it while entries are added or removed.
        /// </summary>
        public IEnumerable<string> WaitDebugIdentifiers => _entries.Select(entry => entry.Identifier).ToList();

        public void Wait(Async async, string identifier, float maxDuration = DefaultMaxDuration)
        {
            // A null or already completed Async adds nothing and raises no event.
            if (async == null || async.IsCompleted)
            {
                return;
            }

            // Taken before the Add, so OnBeginWait fires only on the change from empty to waiting.
            bool wasWaiting = IsWaiting;
            // Example: at time 5 with the default duration of 10, the deadline is 15.
            Entry entry = new Entry { Identifier = identifier, Deadline = _time.Time + maxDuration };
            _entries.Add(entry);
            // If the entry timed out first, this later callback finds nothing to remove and raises
            // no second event.
            async.Wait(() => Remove(entry));
            if (!wasWaiting)
            {
                OnBeginWait?.Invoke();
            }
        }

        public void Tick()
        {
            float now = _time.Time;
            // The expired entries are copied first because Remove changes the list during the
            // loop. The check is strictly less than, so an entry exactly at its deadline lasts one
            // more tick.
            foreach (Entry entry in _entries.Where(entry => entry.Deadline < now).ToList())
            {
                Debug.LogWarning($"Command waiter '{entry.Identifier}' timed out.");
                Remove(entry);
            }
        }

        private void Remove(Entry entry)
        {
            // Remove returns false for an entry that is already gone, which keeps OnWaitQueueEmpty
            // from firing twice.
            if (_entries.Remove(entry) && _entries.Count == 0)
            {
                OnWaitQueueEmpty?.Invoke();
            }
        }
    }
}
