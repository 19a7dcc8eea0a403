/*
 * The modes of automatic play: none, or full.
 */
namespace SongsOfConquest.Client.Autoplay
{
    public enum AutoplayerType
    {
        None,
        Full,
    }
}
