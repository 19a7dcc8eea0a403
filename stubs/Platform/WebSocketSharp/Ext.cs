// Stand-in for the websocket library's string helpers (the only part the client uses).
namespace WebSocketSharp
{
    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value) => value == null || value.Length == 0;
    }
}
