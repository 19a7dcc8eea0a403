namespace SongsOfConquest.Client.MapEntities
{
    /// <summary>
    /// Declares setting a broken flag on a node, optionally animated.
    /// </summary>
    public interface IIsBrokenNode
    {
        void SetIsBroken(bool isIsBroken, bool animate);
    }
}
