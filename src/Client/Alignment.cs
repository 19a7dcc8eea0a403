/*
 * Alignment values along each axis, with several alias names that all equal Center.
 */
namespace SongsOfConquest.Client
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        CENTER = Center,
        Middle = Center,
        MIDDLE = Center,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Left,
        Middle = Center,
        MIDDLE = Center,
    }
}
