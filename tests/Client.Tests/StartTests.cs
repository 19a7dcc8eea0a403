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
}
