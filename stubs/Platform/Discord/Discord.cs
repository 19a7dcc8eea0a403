// Stand-in for the Discord SDK: no Discord client is reached; the last activity set is recorded and logged, and its callback runs on RunCallbacks.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum Result
    {
        Ok
    }

    [Flags]
    public enum CreateFlags : ulong
    {
        NoRequireDiscord = 1
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityAssets Assets;
        public bool Instance;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        private readonly Discord _owner;

        internal ActivityManager(Discord owner)
        {
            _owner = owner;
        }

        // The last activity set by any client in this process.
        public static Activity? LastActivity { get; private set; }

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            LastActivity = activity;
            UnityEngine.Debug.Log("Discord activity: " + activity.Details + " | " + activity.State);
            if (callback != null)
            {
                _owner.Enqueue(() => callback(Result.Ok));
            }
        }
    }

    public class Discord : IDisposable
    {
        private readonly Queue<Action> _pendingCallbacks = new Queue<Action>();
        private readonly ActivityManager _activityManager;
        private bool _disposed;

        /// <summary>
        /// Both arguments are ignored in this stub and construction cannot fail, unlike the Discord
        /// SDK, which uses the client ID and flags to connect to the Discord client and throws when
        /// that fails.
        /// </summary>
        public Discord(long clientId, ulong flags)
        {
            _activityManager = new ActivityManager(this);
        }

        public ActivityManager GetActivityManager() => _activityManager;

        public void RunCallbacks()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(Discord));
            }

            int count = _pendingCallbacks.Count;
            for (int i = 0; i < count; i++)
            {
                _pendingCallbacks.Dequeue()();
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _pendingCallbacks.Clear();
        }

        internal void Enqueue(Action callback)
        {
            if (!_disposed)
            {
                _pendingCallbacks.Enqueue(callback);
            }
        }
    }
}
