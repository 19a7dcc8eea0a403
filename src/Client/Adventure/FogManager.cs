using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // Normal/Enabled: the fog hides what the team has not seen. Explored/Disabled: nothing is hidden.
    public enum FogManagerState
    {
        Normal = 0,
        Enabled = 0,
        Explored = 1,
        Disabled = 1
    }

    // The fog of war of the adventure map: one byte per tile, 0 seen and 255 never seen.
    public interface IFogManager
    {
        FogManagerState State { get; set; }
        bool Visible { get; set; }

        byte GetFog(int x, int y);
        bool IsVisible(Vector2Int tile);
    }

    // Tiles that nobody has set are seen.
    public class FogManager : IFogManager
    {
        public const byte Unexplored = 255;

        private readonly Dictionary<Vector2Int, byte> _fog = new Dictionary<Vector2Int, byte>();

        public FogManagerState State { get; set; } = FogManagerState.Normal;
        public bool Visible { get; set; } = true;

        public void SetFog(int x, int y, byte value)
        {
            _fog[new Vector2Int(x, y)] = value;
        }

        public byte GetFog(int x, int y)
        {
            return _fog.TryGetValue(new Vector2Int(x, y), out byte value) ? value : (byte)0;
        }

        public bool IsVisible(Vector2Int tile)
        {
            return State != FogManagerState.Normal || GetFog(tile.x, tile.y) < Unexplored;
        }
    }
}
