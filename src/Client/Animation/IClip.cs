/*
 * Describes an animation clip: its name, looping and random-start flags, frame rate, frame count,
 * and an indexer returning each IFrame.
 */
namespace SongsOfConquest.Client.Animation
{
    public interface IClip
    {
        public string Name { get; }
        public bool Loop { get; }
        public bool RandomStart { get; }
        public float FrameRate { get; }
        public int Length { get; }
        public IFrame this[int index] { get; }
    }
}
