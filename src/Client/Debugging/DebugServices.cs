using System.Linq;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
    // Camera zoom controls for the debug console.
    public interface ICameraDebugController
    {
        void SetAutoZoom(float delta);
        void SetZoom(float time);
    }

    // Keeps the zoom the console asked for: a steady zoom speed, or a fixed point on the zoom range.
    public class CameraDebugController : ICameraDebugController
    {
        public float AutoZoomDelta { get; private set; }
        public float? Zoom { get; private set; }

        public void SetAutoZoom(float delta)
        {
            AutoZoomDelta = delta;
        }

        public void SetZoom(float time)
        {
            Zoom = Mathf.Clamp01(time);
            AutoZoomDelta = 0f;
        }
    }

    // Reports the scene contexts that are still alive, to find ones that outlive their scene.
    public interface ILeakTracker
    {
        bool DisplayInValueMonitor { get; set; }
        void PrintTrackedSceneContexts();
    }

    public class LeakTracker : ILeakTracker
    {
        public bool DisplayInValueMonitor { get; set; }

        public void PrintTrackedSceneContexts()
        {
            SceneContext[] contexts = Object.FindObjectsOfType<SceneContext>();
            Debug.Log($"{contexts.Length} scene contexts alive:\n" + string.Join("\n", contexts.Select(context => $"{context.name} ({context.gameObject.scene.name})")));
        }
    }
}
