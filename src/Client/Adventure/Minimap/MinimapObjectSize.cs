/*
 * Lists size classes for minimap objects. Dynamic is first, so it is the zero default.
 */
namespace SongsOfConquest.Client.Adventure.Minimap
{
    public enum MinimapObjectSize
    {
        Dynamic,
        Small,
        Large
    }
}
