// Stand-in for the game's map data: a map's metadata and contents, win conditions, entity types and the entity data serializer.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common.Map
{
    public enum AdventureWinCondition
    {
        Empty,
        LastTeamStanding,
        LastCivilizationStanding,
        DefeatPlayer,
        FindTheEntity,
        CollectBeacons,
        BEACONS,
        Beacons,
        HoldBeacons,
        RazeBeacons,
        ConquestOfSpace,
        Remixed,
        FallbackSecret,
        DebugAddWinCondition,
    }

    public enum MapType
    {
        Adventure,
        Siege,
    }


    public enum MapEntityType
    {
        BEACON,
        SuperBoonGoldTile,
    }

    // A picture stored with a map.
    [Serializable]
    public class ImageData
    {
        [Newtonsoft.Json.JsonIgnore] public Texture2D Texture;
    }

    // A saved adventure map: what it is (metadata) and what is on it (contents, one cell per tile).
    [Serializable]
    public class MapFormat
    {
        [Serializable]
        public class AdventureMapMetadata
        {
            [Serializable]
            public class LoseCondition
            {
                public int Team;
                public LoseConditionType Type;
                public int Round;
            }

            [Serializable]
            public class ForcedFaction
            {
                public int Team;
                public FactionDefinition Faction;
            }

            [Serializable]
            public class ForcedAi
            {
                public int Team;
                public bool IsForced;
                public SongsOfConquest.Common.Ai.AiDifficulty Difficulty;
            }

            [Serializable]
            public class Layout
            {
                public bool isOfficial;
                public string layout;
            }

            // A team of the map: whether a human may play it.
            [Serializable]
            public class TeamSlot
            {
                public bool IsHumanPlayable = true;
            }

            public string Name;
            public string Description;
            public string PathName;
            public MapType Type;
            public string IconSpriteName;
            public Vector2Int Size;
            public ImageData Image;
            public bool IsRandomlyGenerated;
            public bool ShowFullTroopRosterInTowns;
            public HostileGrowthSpeed HostileGrowthPercentage = HostileGrowthSpeed.Normal;
            public MusicType TypeOfMusic;
            public AtmosphereCondition AtmosphereCondition;
            public AtmosphereCondition AtmosphereOffsetCondition;
            public AtmosphereCondition DefaultAtmosphereCondition;
            public AdventureWinCondition[] WinConditions = new AdventureWinCondition[0];
            public List<LoseCondition> LoseConditionDefinitions = new List<LoseCondition>();
            public MapTag[] MapTags = new MapTag[0];
            public ForcedFaction[] ForcedFactions = new ForcedFaction[0];
            public ForcedAi[] ForcedAis = new ForcedAi[0];
            public Layout[] Layouts = new Layout[0];
            public List<TeamSlot> Teams = new List<TeamSlot>();

            public int Players => GetTotalPlayerCount();

            public int GetTotalPlayerCount()
            {
                return Teams.Count;
            }

            public int GetHumanPlayerCount()
            {
                return Teams.Count(x => x.IsHumanPlayable);
            }
        }

        [Serializable]
        public class MapContents
        {
            public byte[] ElevationsArray;
            public byte[] DecorationsArray;
            public List<MapEntityFormat> MapEntities = new List<MapEntityFormat>();
            // Where the map places each team's commanders.
            public List<SongsOfConquest.Server.Gamestate.Facade.CommanderSpawnPoint> CommanderSpawnPoints = new List<SongsOfConquest.Server.Gamestate.Facade.CommanderSpawnPoint>();
            // The map's triggers, in the order they fire.
            public List<MapTriggerFormat> Triggers = new List<MapTriggerFormat>();

            public MapContents(int cellCount)
            {
                ElevationsArray = new byte[cellCount];
                DecorationsArray = new byte[cellCount];
            }
        }

        // A trigger of the map: what it does when its source happens at its place.
        [Serializable]
        public class MapTriggerFormat
        {
            public TriggerExecutedCommand.TriggerSource Source;
            public Vector2Int Position;
            public SongsOfConquest.Common.Adventure.TriggerData Data;
        }

        public MapFormat()
            : this(0, 0)
        {
        }

        public MapFormat(int width, int height)
        {
            Width = width;
            Height = height;
            Contents = new MapContents(width * height);
        }

        public int Width;
        public int Height;
        public AdventureMapMetadata Metadata = new AdventureMapMetadata();
        public MapContents Contents;
    }

    // Copies saved entity data into a component's overridable data.
    public interface IObjectSerializer
    {
        void Populate(MapEntityFormat format, object data);
    }

    // The saved entity format carries no component data here, so populating leaves the data's defaults.
    public class ObjectSerializer : IObjectSerializer
    {
        public void Populate(MapEntityFormat format, object data)
        {
        }
    }

    // Hands out the manifest of map entities; the lobby's preview only holds it.
    public interface IMapEntityManifestRetriever
    {
    }

    public class MapEntityManifestRetriever : IMapEntityManifestRetriever
    {
    }
}

namespace SongsOfConquest.Common.Map.Cache
{
    public interface ICacheManager
    {
        void ResetCaches(int width, int height);
    }

    // The map caches' size, set on each reset.
    public class CacheManager : ICacheManager
    {
        public UnityEngine.Vector2Int Size { get; private set; }

        public void ResetCaches(int width, int height)
        {
            Size = new UnityEngine.Vector2Int(width, height);
        }
    }
}

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    using SongsOfConquest.Common.Map;

    public static class MapTypeExtensions
    {
        public static bool IsSiege(this MapType type)
        {
            return type == MapType.Siege;
        }
    }
}
