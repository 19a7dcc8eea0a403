/*
 * Declares per-troop outline colors, set by troop id and cleared together.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public interface ITroopHighlightUtility
    {
        void SetOutline(int troopId, Color outlineColor);
        void ClearOutlines();
    }
}
