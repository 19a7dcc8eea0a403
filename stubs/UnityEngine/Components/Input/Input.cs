// Stand-in for the engine's legacy Input: there is no keyboard or mouse, so nothing is ever pressed; the pointer rests where the player puts it (the origin at start).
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
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }
    }
}
