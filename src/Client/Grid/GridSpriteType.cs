/*
 * Filled is an alias of Fill, so both compare equal.
 */
namespace SongsOfConquest.Client.Grid
{
    public enum GridSpriteType
    {
        Fill,
        Filled = Fill,
        Edges
    }
}
