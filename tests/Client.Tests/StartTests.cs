using System.IO;
using System.Text;
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheFirstSceneWithItsContext()
        {
            Host host = new Host();

            Assert.NotNull(host.Find("SceneContext"));
            Assert.Contains("ProjectContext", host.Dump());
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
