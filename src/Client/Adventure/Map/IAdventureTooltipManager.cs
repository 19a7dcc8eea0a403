using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Map
{
    // Tooltips for the tile under the cursor (hover) or chosen with the gamepad (static).
    public interface IAdventureTooltipManager
    {
        void ShowStaticTooltipForTile(Vector2Int tilePos);
        void ShowHoverTooltipForTile(Vector2Int tilePos);
        void HideTileTooltip();
    }
}
