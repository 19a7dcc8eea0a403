using Xunit;

namespace Client.Tests
{
    // The engine stand-in is one static world: tests that drive the player run one at a time.
    [CollectionDefinition("Player", DisableParallelization = true)]
    public class PlayerCollection
    {
    }
}
