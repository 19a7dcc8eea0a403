/*
 * Declares showing and clearing a details tooltip at a tile. It also builds inspect details for a
 * troop, optionally for an attack position.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Details;
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public interface IBattleTooltipUtility
    {
        void ShowSpecific(IDetails details, Vector2Int tilePosition);
        void ClearSpecific();
        IDetails GetInspectTroopDetails(IBattleTroopState troopToInspect, Vector2Int? attackPosition = null);
    }
}
