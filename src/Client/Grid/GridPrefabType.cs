/*
 * All is an alias of Fill, so both hold the same value.
 */
namespace SongsOfConquest.Client.Grid
{
    public enum GridPrefabType
    {
        Fill,
        All = Fill,
        Edges
    }
}
