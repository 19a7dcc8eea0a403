/*
 * Declares a lore panel shown for an entity and commander at a Transform node. The
 * localizedRewards argument is optional.
 */
using UnityEngine;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure
{
    public interface IWorldLorePanel
    {
        Async Show(int entityId, int commanderId, Transform loreNode, string localizedHeader, string localizedBody, string localizedRewards = "");

        void Hide();
    }
}
