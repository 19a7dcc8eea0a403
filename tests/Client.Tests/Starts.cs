using EnginePlayer;

namespace Client.Tests
{
    // Starts of the player that several tests share.
    public static class Starts
    {
        // The adventure from its start, after the given input lines.
        public static Host Adventure(params string[] lines)
        {
            Host host = new Host("Adventure");
            host.Execute("frames 2");
            foreach (string line in lines)
            {
                host.Execute(line);
            }
            return host;
        }

        // The dump after the given input lines.
        public static string DumpAfter(this Host host, params string[] lines)
        {
            foreach (string line in lines)
            {
                host.Execute(line);
            }
            return host.Execute("dump");
        }
    }
}
