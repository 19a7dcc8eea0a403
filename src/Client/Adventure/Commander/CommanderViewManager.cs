using SongsOfConquest.Client.View.Effects;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Commander
{
    // A commander's figure on the map, as effects and the minimap see it.
    public interface ICommanderViewLookup : ISpecialEffectTarget
    {
        Vector2Int TilePosition { get; }
    }

    // The commanders that have a figure on the map, and the one that is moving.
    public interface ICommanderViewManager
    {
        int MovingCommanderId { get; }

        bool HasView(int commanderId);
        ICommanderViewLookup GetViewLookup(int commanderId);
    }
}
