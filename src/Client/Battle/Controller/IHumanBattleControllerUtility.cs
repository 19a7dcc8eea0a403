/*
 * Declares lookups that turn the mouse position into a battle tile, and a tile into the troop or
 * map entity standing on it.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Controller
{
    public interface IHumanBattleControllerUtility
    {
        Vector2Int GetTileAtMousePos(bool useDepth = true);
        IBattleTroopState GetTroopAtTile(Vector2Int tile);
        IMapEntity GetMapEntityAtTile(Vector2Int tile);
    }
}
