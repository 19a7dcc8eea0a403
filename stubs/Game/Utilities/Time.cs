// Stand-in for the game toolkit's clock: the time source that delays are measured against.
namespace Fennelia.Utilities
{
    public interface ITime
    {
        // Scaled seconds since the game started.
        float Time { get; }
    }

    // Reads the engine clock.
    public class UnityTime : ITime
    {
        public float Time => UnityEngine.Time.time;
    }
}
