/*
 * Declares a menu opened for one map entity and claiming commander with the claim actions on
 * offer.
 */
using SongsOfConquest.Common;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IClaimMenu
    {
        public Async Open(int mapEntityId, int claimingCommanderId, ClaimMapEntityAction[] claimActions);
        public void Hide();
    }
}
