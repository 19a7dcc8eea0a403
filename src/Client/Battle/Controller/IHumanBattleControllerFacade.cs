/*
 * Exposes the human battle controller's state machine and its per-input interaction state as
 * read-write properties. Collaborating code can read and update the hover tile, the troop, tile or
 * entity to inspect, the movement reason and destination, the attack position, the melee-reach
 * lists and the path to the hovered tile. It can also trigger inspection tooltips and a
 * click-on-ground effect at a screen position.
 */
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using static SongsOfConquest.Client.Battle.Controller.HumanBattleController;

namespace SongsOfConquest.Client.Battle.Controller
{
    public interface IHumanBattleControllerFacade
    {
        StateMachine<State> StateMachine { get; set; }
        Vector2Int CurrentHoverTile { get; set; }
        IBattleTroopState CurrentTroopAtPosition { get; set; }
        IBattleTroopState TroopToInspect { get; set; }
        /// <summary>
        /// This is a Unity.Mathematics int2, unlike the Vector2Int tiles around it, so callers must
        /// convert between the two tile types.
        /// </summary>
        int2 TileToInspect { get; set; }
        IMapEntity EntityToInspect { get; set; }
        MovementReason MovementReason { get; set; }
        Vector2Int MovementDestination { get; set; }
        Vector2Int PositionToAttack { get; set; }
        List<IBattleTroopState> EnemiesWithinMeleeReach { get; set; }
        List<IMapEntity> MapEntitiesWithinMeleeReach { get; set; }
        PathNode[] PathToCurrentTile { get; set; }
        bool ShowingInspectDetails { get; set; }

        void ShowInspectDetails();
        void ShowInspectDetails(IBattleTroopState troop);
        void ClearInspectTooltips();
        void PlayClickOnGroundSpecialEffect(Vector2 screenPos);
    }
}
