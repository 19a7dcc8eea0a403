// Stand-in for the engine's legacy Input: the keys and mouse buttons that the player presses are down for the frame after the press, and a button released is up for the frame after; the pointer rests where the player puts it (the origin at start).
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
        private static readonly HashSet<string> up = new HashSet<string>();
        private static int upFrame = -1;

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

        // A mouse button ("Mouse0", "Mouse1") released now reads up during the next frame.
        public static void Release(string key)
        {
            if (upFrame != Time.frameCount + 1)
            {
                up.Clear();
                upFrame = Time.frameCount + 1;
            }
            up.Add(key);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return upFrame == Time.frameCount && up.Contains("Mouse" + button);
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
