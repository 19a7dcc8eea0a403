using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // How much of a map cell the local team has seen.
    public enum MapCellFogMode
    {
        Revealed,
        Explored,
        Unrevealed
    }

    // What the gamepad cursor is over.
    public struct AdventureHoverState
    {
        public Vector2Int Tile;
        public IMapEntity MapEntity;
        public ICommanderState Commander;
        public MapCellFogMode FogMode;
        public bool DestinationReachable;
    }

    // The gamepad part of the human adventure controller: the cursor's tile and what is under it.
    public class GamepadHumanAdventureControllerModule
    {
        public AdventureHoverState HoverState { get; private set; } = new AdventureHoverState { DestinationReachable = true };

        public void SetHoverState(AdventureHoverState hoverState)
        {
            HoverState = hoverState;
        }
    }
}
