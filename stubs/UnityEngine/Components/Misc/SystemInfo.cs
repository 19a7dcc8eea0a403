// Stand-in for the engine's SystemInfo: reports the running build's version string, the one member the game reads.
namespace UnityEngine
{
    public static class SystemInfo
    {
        // Not an engine member; the game reads its own version through it, so it reports Application.version.
        public static string Version => Application.version;
    }
}
