/*
 * Lists minimap object categories. Wielder is first, so it is the zero default.
 */
namespace SongsOfConquest.Client.Adventure.Minimap
{
    public enum MinimapObjectType
    {
        Wielder,
        Town,
        LargeSettlement,
        SmallSettlement,
        Objective,
        Misc
    }
}
