using System.IO;
using System.Text;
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

        // The lines of the dump below one root object.
        public static string Section(this Host host, string root)
        {
            string dump = host.Dump();
            int start = dump.IndexOf("\n" + root + "\n");
            Xunit.Assert.True(start >= 0, root + " is not in the dump");
            int end = System.Text.RegularExpressions.Regex.Match(dump.Substring(start + root.Length + 2), "^[A-Za-z]", System.Text.RegularExpressions.RegexOptions.Multiline).Index;
            return dump.Substring(start + 1, root.Length + 1 + end);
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

    // Runs input lines as a user types them; returns what they print and what the program logs meanwhile.
    internal static class PlayerLines
    {
        internal static string Run(Host host, params string[] lines)
        {
            var output = new StringBuilder();
            TextWriter console = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                foreach (string line in lines)
                {
                    output.AppendLine(host.Execute(line));
                }
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return log + output.ToString();
        }
    }
}
