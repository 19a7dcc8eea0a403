// Stand-in for the engine's player loop: the host drives frames one at a time and can reset the whole engine.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // When set, serialized fields of new components and scriptable objects get placeholder values (see Placeholders).
        public static bool FillPlaceholders { get; set; } = true;

        public static int FrameCount => Time.frameCount;

        public static void RunFrame()
        {
            Time.Advance();
            Graphics.Drawn.Clear();
            SceneManager.ProcessPendingOperations();
            Lifecycle.RunStarts();
            Lifecycle.RunMessage("FixedUpdate");
            Lifecycle.RunMessage("Update");
            InvokeScheduler.Tick();
            CoroutineScheduler.Tick(false);
            Lifecycle.RunMessage("LateUpdate");
            CoroutineScheduler.Tick(true);
            Lifecycle.ProcessDestroys();
        }

        public static void Reset()
        {
            Lifecycle.Reset();
            SceneManager.Reset();
            CoroutineScheduler.Clear();
            InvokeScheduler.Clear();
            Time.Reset();
            Graphics.Drawn.Clear();
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            Screen.Reset();
            PlayerPrefs.Load();
            Application.QuitRequested = false;
        }
    }
}
