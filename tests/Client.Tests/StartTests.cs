/*
 * Checks the player's start: a new Host shows the main menu page with nothing hidden, and an
 * unknown scene name is refused with a message while the player keeps reading lines.
 */
using EnginePlayer;
using Xunit;

namespace Client.Tests
{
    [Collection("Player")]
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMainMenuPage()
        {
            string page = new Host().Section("MainMenuInstaller");

            Assert.Contains("  SkirmishButton\n    _button [button]\n", page);
            Assert.DoesNotContain("[hidden]", page);
        }

        [Fact]
        public void AnUnknownSceneIsRefusedAndTheNextLineIsRead()
        {
            Host host = new Host();

            Assert.Equal("No scene named 'Nowhere' in the scenes table.", host.Execute("load Nowhere"));
            Assert.Contains("MainMenuInstaller", host.Execute("dump"));
        }
    }
}
