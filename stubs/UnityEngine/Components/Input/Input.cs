// Stand-in for the engine's legacy Input: the keys and mouse buttons that the player presses are down for the frame after the press; the pointer rests where the player puts it (the origin at start).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97,
        D = 100,
        O = 111,
        Q = 113,
        W = 119,
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        private static readonly HashSet<string> down = new HashSet<string>();
        private static int downFrame = -1;

        public static Vector3 mousePosition { get; set; }

        // A key (by its KeyCode name) or mouse button ("Mouse0", "Mouse1") pressed now reads down during the next frame.
        public static void Press(string key)
        {
            if (downFrame != Time.frameCount + 1)
            {
                down.Clear();
                downFrame = Time.frameCount + 1;
            }
            down.Add(key);
        }

        internal static bool IsDown(string key)
        {
            return downFrame == Time.frameCount && down.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return IsDown(key.ToString());
        }

        public static bool GetMouseButtonDown(int button)
        {
            return IsDown("Mouse" + button);
        }
    }
}
