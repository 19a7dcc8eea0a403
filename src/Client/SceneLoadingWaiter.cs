/*
 * Defers callbacks until the scene loader reports a finished load. Wait queues a callback while
 * the loader's state is InProgress and runs it immediately otherwise. The completion event then
 * drains the queue. The event subscription lasts from construction until Dispose.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Menu.Loading;

namespace SongsOfConquest.Client
{
    // Runs callbacks once the scene that is loading has finished loading (at once when none is).
    public interface ISceneLoadingWaiter
    {
        void Wait(Action onLoaded);
    }

    public class SceneLoadingWaiter : ISceneLoadingWaiter, IDisposable
    {
        private readonly ISceneLoader _sceneLoader;
        private readonly List<Action> _pending = new List<Action>();

        public SceneLoadingWaiter(ISceneLoader sceneLoader)
        {
            _sceneLoader = sceneLoader;
            _sceneLoader.OnSceneLoadCompleted += HandleSceneLoadCompleted;
        }

        public void Wait(Action onLoaded)
        {
            // A null callback is ignored rather than queued.
            if (onLoaded == null)
            {
                return;
            }

            if (_sceneLoader.State == SceneLoaderState.InProgress)
            {
                _pending.Add(onLoaded);
            }
            else
            {
                onLoaded();
            }
        }

        public void Dispose()
        {
            _sceneLoader.OnSceneLoadCompleted -= HandleSceneLoadCompleted;
            _pending.Clear();
        }

        private void HandleSceneLoadCompleted()
        {
            // Copies and clears before invoking, so a callback that calls Wait again cannot change
            // the list being iterated; anything it queues waits for the next completion.
            List<Action> pending = new List<Action>(_pending);
            _pending.Clear();
            foreach (Action callback in pending)
            {
                callback();
            }
        }
    }
}
