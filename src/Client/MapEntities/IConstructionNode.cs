namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Declares setting a constructing flag on a node, optionally animated.
    /// </summary>
    public interface IConstructionNode
    {
        void SetIsConstructing(bool isConstructing, bool animate);
    }
}
