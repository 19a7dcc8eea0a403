/*
 * Describes one clip frame by its index, a speed value and a trigger name.
 */
namespace SongsOfConquest.Client.Animation
{
    public interface IFrame
    {
        public int Index { get; }
        public float Speed { get; }
        public string TriggerName { get; }
    }
}
