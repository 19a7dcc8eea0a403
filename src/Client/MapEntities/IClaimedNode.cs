/*
 * Declares setting a claimed flag on a node, optionally animated.
 */
namespace SongsOfConquest.Client.MapEntities
{
    public interface IClaimedNode
    {
        void SetIsClaimed(bool isClaimed, bool animate);
    }
}
