namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Declares setting a fortified flag on a node, optionally animated.
    /// </summary>
    public interface IFortifiedNode
    {
        void SetFortified(bool isFortified, bool animate);
    }
}
