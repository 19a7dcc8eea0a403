/*
 * Declares per-entity outline colors, set by map entity id and cleared together.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Battle
{
    public interface IMapEntityHighlightUtility
    {
        void SetOutline(int mapEntityId, Color outlineColor);
        void ClearOutlines();
    }
}
