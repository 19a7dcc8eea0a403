// Stand-in for the game's server side: the adventure map catalogue (the game's stand-in maps, the campaigns' levels and maps registered by the caller, with their metadata) and the battle's server view and turn timer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;

namespace SongsOfConquest.Server.Adventure.Map.Provider
{
    public enum MapProviderType
    {
        Internal,
        Local,
        Cartographer,
        LocalFile,
        File,
        Random,
        RandomMapGeneratorPreset,
        ModIO,
        Steam
    }

    [Serializable]
    public class MapProviderData
    {
        public string name;
        public string path;
        public MapProviderType type;
        public uint seed;
        public int randomGeneratorSublayout = -1;
        public ContentProfileType contentProfile;
    }

    [Serializable]
    public class MiniMapPreviewStartingLocation
    {
        public int TeamId;
        public int X;
        public int Y;
    }

    public enum MapTag
    {
        None,
        Unknown,
        Duel,
        Challenge
    }

    public enum LobbyConsentType
    {
        Any,
        All
    }

    // A question put to the lobby's players before a map is shown or used.
    public class AskConsentLobbyPayload
    {
        public static AskConsentLobbyPayload LobbyLocalPermission => new AskConsentLobbyPayload { Type = LobbyConsentType.All };

        public LobbyConsentType Type;
        public MapProviderData MapData;
    }

    // Draws a preset's minimap from one of its layouts.
    public interface IRandomMapGenerator
    {
        UnityEngine.Texture GenerateMinimap(string layout);
    }

    // Nothing is drawn here: each layout gets a blank minimap of its own, made once and handed back after.
    public class RandomMapGenerator : IRandomMapGenerator
    {
        private readonly Dictionary<string, UnityEngine.Texture2D> _minimaps = new Dictionary<string, UnityEngine.Texture2D>();

        public UnityEngine.Texture GenerateMinimap(string layout)
        {
            if (!_minimaps.TryGetValue(layout ?? string.Empty, out var minimap))
            {
                minimap = new UnityEngine.Texture2D(64, 64) { name = layout };
                _minimaps.Add(layout ?? string.Empty, minimap);
            }
            return minimap;
        }
    }

    public interface IAdventureMapProvider
    {
        UniTask<AdventureMapMetadata> GetLevelMetadata(MapProviderData data, CancellationToken cancellationToken = default);
        UniTask<List<MapProviderData>> GetInternalSkirmishLevelsData();
        UniTask GetInternalSkirmishLevelsData(List<MapProviderData> result, CancellationToken cancellationToken);
        UniTask<List<MapProviderData>> GetLocalLevelsData();
        UniTask GetLocalLevelsData(List<MapProviderData> result, CancellationToken cancellationToken);
        UniTask<List<MapProviderData>> GetRandomLevelsData();
        UniTask GetRandomLevelsData(List<MapProviderData> result, CancellationToken cancellationToken);
        UniTask<List<MapFormat>> GetLevelsByTag(MapProviderType type, MapTag[] tags);
    }

    // A level file's path as the map providers hand it on.
    public readonly struct FileSystemPath
    {
        private readonly string _path;

        public FileSystemPath(string path)
        {
            _path = path;
        }

        public override string ToString() => _path;
    }

    public interface IAdventureMapSubprovider
    {
        UniTask ListAllLevels(List<(FileSystemPath, string, string)> result);
    }

    // The levels that installed mods add: each with its file path, mod id and name, registered by the caller.
    public class ModAdventureMapSubprovider : IAdventureMapSubprovider
    {
        public List<(FileSystemPath Path, string ModId, string Name)> Levels { get; } = new List<(FileSystemPath, string, string)>();

        public UniTask ListAllLevels(List<(FileSystemPath, string, string)> result)
        {
            result.AddRange(Levels);
            return UniTask.CompletedTask;
        }
    }

    // The maps known to the game: the game's own stand-in maps (two skirmish maps and a random-map template) and those registered by the caller, each with its provider data, metadata and optional map format and tags.
    public class AdventureMapProvider : IAdventureMapProvider
    {
        private class Entry
        {
            public MapProviderData Data;
            public AdventureMapMetadata Metadata;
            public MapFormat Format;
            public MapTag[] Tags;
            // A campaign's level: the campaign map starts it, and the lists of maps to play leave it out.
            public bool Campaign;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public AdventureMapProvider()
        {
            Add("Duel", MapProviderType.Internal, 2, 32, MusicType.Dark, MapTag.Duel);
            Add("Crossroads", MapProviderType.Internal, 3, 48, MusicType.Epic, MapTag.None);
            Add("Wilds", MapProviderType.Random, 2, 32, MusicType.Mysterious, MapTag.None);
        }

        // A campaign's level of two teams: the player's, and a computer's that the level sets against it.
        public MapProviderData AddCampaignLevel(string name)
        {
            MapProviderData data = Add(name, MapProviderType.Internal, 2, 32, MusicType.Epic, MapTag.None);
            _entries[_entries.Count - 1].Campaign = true;
            GetFormat(data).Metadata.ForcedAis = new[] { new AdventureMapMetadata.ForcedAi { Team = 0 }, new AdventureMapMetadata.ForcedAi { Team = 1, IsForced = true, Difficulty = SongsOfConquest.Common.Ai.AiDifficulty.Fair } };
            return data;
        }

        // A map of this many team slots and its music, official, won by the last team standing; each team starts with a town and two commanders.
        private MapProviderData Add(string name, MapProviderType type, int teams, int size, MusicType music, params MapTag[] tags)
        {
            var format = new MapFormat(size, size);
            format.Metadata.TypeOfMusic = music;
            format.Metadata.Name = name;
            format.Metadata.PathName = "Maps/" + name + ".map";
            format.Metadata.Description = "Maps/" + name + "/Description";
            format.Metadata.Size = new UnityEngine.Vector2Int(size, size);
            format.Metadata.Image = new ImageData { Texture = new UnityEngine.Texture2D(size, size) };
            format.Metadata.IsRandomlyGenerated = type == MapProviderType.Random;
            format.Metadata.Layouts = new[] { new AdventureMapMetadata.Layout { isOfficial = true } };
            format.Metadata.WinConditions = new[] { AdventureWinCondition.LastTeamStanding };
            format.Metadata.MapTags = tags;
            for (int i = 0; i < teams; i++)
            {
                format.Metadata.Teams.Add(new AdventureMapMetadata.TeamSlot());
            }
            EnginePlayer.AdventureContent.Place(format, teams);
            var data = new MapProviderData { name = name, path = "Maps/" + name + ".map", type = type };
            Add(data, format.Metadata, format, tags);
            return data;
        }

        public void Add(MapProviderData data, AdventureMapMetadata metadata, MapFormat format = null, params MapTag[] tags)
        {
            _entries.Add(new Entry { Data = data, Metadata = metadata, Format = format, Tags = tags ?? Array.Empty<MapTag>() });
        }

        // The registered map format of a level (what the server loads to start it).
        public MapFormat GetFormat(MapProviderData data)
        {
            return _entries.FirstOrDefault(e => e.Data == data || (e.Data.path == data?.path && e.Data.type == data?.type))?.Format;
        }

        public UniTask<AdventureMapMetadata> GetLevelMetadata(MapProviderData data, CancellationToken cancellationToken = default)
        {
            var entry = _entries.FirstOrDefault(e => e.Data == data || (e.Data.path == data.path && e.Data.type == data.type));
            return UniTask.FromResult(entry?.Metadata);
        }

        public UniTask<List<MapProviderData>> GetInternalSkirmishLevelsData() => UniTask.FromResult(Of(MapProviderType.Internal));
        public UniTask<List<MapProviderData>> GetLocalLevelsData() => UniTask.FromResult(Of(MapProviderType.Local, MapProviderType.LocalFile, MapProviderType.File));
        public UniTask<List<MapProviderData>> GetRandomLevelsData() => UniTask.FromResult(Of(MapProviderType.Random, MapProviderType.RandomMapGeneratorPreset));

        public UniTask GetInternalSkirmishLevelsData(List<MapProviderData> result, CancellationToken cancellationToken)
        {
            result.AddRange(Of(MapProviderType.Internal));
            return UniTask.CompletedTask;
        }

        public UniTask GetLocalLevelsData(List<MapProviderData> result, CancellationToken cancellationToken)
        {
            result.AddRange(Of(MapProviderType.Local, MapProviderType.LocalFile, MapProviderType.File));
            return UniTask.CompletedTask;
        }

        public UniTask GetRandomLevelsData(List<MapProviderData> result, CancellationToken cancellationToken)
        {
            result.AddRange(Of(MapProviderType.Random, MapProviderType.RandomMapGeneratorPreset));
            return UniTask.CompletedTask;
        }

        public UniTask<List<MapFormat>> GetLevelsByTag(MapProviderType type, MapTag[] tags)
        {
            var formats = _entries
                .Where(e => e.Data.type == type && !e.Campaign && e.Format != null && (tags == null || tags.All(t => e.Tags.Contains(t))))
                .Select(e => e.Format)
                .ToList();
            return UniTask.FromResult(formats);
        }

        private List<MapProviderData> Of(params MapProviderType[] types)
        {
            return _entries.Where(e => types.Contains(e.Data.type) && !e.Campaign).Select(e => e.Data).ToList();
        }
    }
}

namespace SongsOfConquest.Server.Battle
{
    public interface IServerBattleFacade
    {
        ICommonBattleTeamFacade Teams { get; }
        ICommonBattleTroopFacade Troops { get; }
    }

    public interface IBattleTurnTimerManager
    {
        float TimeLeftInSeconds();
    }

    // Counts down a fixed time per turn; StartTurn restarts it, Tick spends the elapsed seconds (each frame's, where bound) and ends a battle's turn at zero.
    public class BattleTurnTimerManager : IBattleTurnTimerManager, Zenject.ITickable
    {
        public void Tick() => Tick(UnityEngine.Time.unscaledDeltaTime);

        private float _timeLeft;
        private readonly SongsOfConquest.Common.Battle.InMemoryBattle _battle;

        // With a battle, each of its turns starts the timer, which runs only while the battle does.
        public BattleTurnTimerManager(float secondsPerTurn, SongsOfConquest.Common.Battle.InMemoryBattle battle = null)
        {
            SecondsPerTurn = secondsPerTurn;
            _timeLeft = secondsPerTurn;
            _battle = battle;
            if (_battle != null)
            {
                _battle.OnNewTurn += _ => StartTurn();
            }
        }

        public float SecondsPerTurn { get; }

        public void StartTurn()
        {
            _timeLeft = SecondsPerTurn;
        }

        public void Tick(float deltaSeconds)
        {
            if (_battle != null && !_battle.IsBattleActive)
            {
                return;
            }
            _timeLeft = Math.Max(0f, _timeLeft - deltaSeconds);
            // A turn whose time has run out passes, as the end-turn button passes it; the new turn starts the timer again.
            if (_timeLeft == 0f && _battle != null)
            {
                _battle.EndTurn();
            }
        }

        public float TimeLeftInSeconds()
        {
            return _timeLeft;
        }
    }
}

namespace SongsOfConquest.Server
{
}

namespace SongsOfConquest.Server.Battle.Map
{
    using UnityEngine;

    public interface IBattleMapGenerator
    {
        List<Vector2Int> GenerateObstacles(int width, int height, int seed);
    }

    // Scatters obstacles over the middle columns of the field (the deployment columns at both ends stay free), about one tile in ten, reproducibly per seed.
    public class RandomBattleMapGenerator : IBattleMapGenerator
    {
        public List<Vector2Int> GenerateObstacles(int width, int height, int seed)
        {
            var random = new System.Random(seed);
            var obstacles = new List<Vector2Int>();
            for (var x = 2; x < width - 2; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    if (random.Next(10) == 0)
                    {
                        obstacles.Add(new Vector2Int(x, y));
                    }
                }
            }
            return obstacles;
        }
    }
}

namespace SongsOfConquest.Server.Adventure
{
}

namespace SongsOfConquest.Server.Adventure.Map
{
}

namespace SongsOfConquest.Server.Adventure.Content
{
    public enum MapSize
    {
        Small,
        Medium,
        Large,
        Huge,
        Colossal
    }
}

namespace SongsOfConquest.Server.Map
{
}

namespace SongsOfConquest.Server.Network.Session
{
}

namespace SongsOfConquest.Server.Bacterias
{
}

namespace SongsOfConquest.Server.ActionAggregation
{
}

namespace Server.Adventure.Map.Provider
{
}
