using Fennelia.Utilities;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    // Makes a picture of the minimap from the minimap HUD on screen.
    public interface IMinimapRetriever
    {
        void SetMinimapHUDInstance(object hudInstance);
        Async<Texture2D> GenerateMinimapTexture();
    }

    // The map being played.
    public interface IMapProvider
    {
        MapFormat GetMap();
    }

    // Holds the map that was loaded for the adventure.
    public class MapProvider : IMapProvider
    {
        private MapFormat _map;

        public MapProvider(MapFormat map = null)
        {
            _map = map;
        }

        public void SetMap(MapFormat map)
        {
            _map = map;
        }

        public MapFormat GetMap()
        {
            return _map;
        }
    }
}
