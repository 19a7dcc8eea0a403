// Stand-in for the engine's hardware cursor: the texture set last is the pointer's look (null for the system's own).
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static Texture2D Texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Texture = texture;
        }
    }
}
