// Stand-in for the game's campaigns and player records: campaign definitions, the saved campaign progress and the player's map statistics.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common.Campaign
{
    public enum CampaignDifficulty
    {
        Normal,
        Hard,
    }

    public enum CampaignType
    {
        Overworld,
        Custom,
    }

    // The map each difficulty leads to for one campaign level.
    public class CampaignMapPaths
    {
        public Dictionary<CampaignDifficulty, MapProviderData> Maps = new Dictionary<CampaignDifficulty, MapProviderData>();

        public CampaignDifficulty[] GetAllDifficulties()
        {
            return Maps.Keys.OrderBy(x => x).ToArray();
        }
    }

    public interface ICampaignMapDefinition
    {
        string Identifier { get; }
        string DisplayName { get; }
        string WielderIdentifier { get; }
        string CustomPortrait { get; }
        string IntroVideo { get; }
        string OutroVideo { get; }
        int FrameLevel { get; }
        CampaignMapPaths Paths { get; }
    }

    public class CampaignMapDefinition : ICampaignMapDefinition
    {
        public CampaignMapDefinition(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
        public string DisplayName { get; set; }
        public string WielderIdentifier { get; set; }
        public string CustomPortrait { get; set; }
        public string IntroVideo { get; set; }
        public string OutroVideo { get; set; }
        public int FrameLevel { get; set; }
        public CampaignMapPaths Paths { get; } = new CampaignMapPaths();
    }

    public interface ICampaignDefinition
    {
        string Identifier { get; }
        FactionTypes Faction { get; }
        CampaignType Type { get; }
        string Title { get; }
        string SubTitle { get; }
        string Description { get; }
        List<ICampaignMapDefinition> Maps { get; }
        ContentProfileType ContentProfile { get; }
        bool HasCredits { get; }
        Async<IRefCountedAsset<Sprite>> LoadSprite(string name);
        MapProviderData GetProviderData(ICampaignMapDefinition map, CampaignDifficulty difficulty);
    }

    // A plain campaign definition: its values are set by whoever creates it.
    public class CampaignDefinition : ICampaignDefinition
    {
        public CampaignDefinition(string identifier, FactionTypes faction, CampaignType type)
        {
            Identifier = identifier;
            Faction = faction;
            Type = type;
        }

        public string Identifier { get; }
        public FactionTypes Faction { get; }
        public CampaignType Type { get; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Description { get; set; }
        public List<ICampaignMapDefinition> Maps { get; } = new List<ICampaignMapDefinition>();
        public ContentProfileType ContentProfile { get; set; }
        public bool HasCredits { get; set; }
        public Dictionary<string, Sprite> Sprites { get; } = new Dictionary<string, Sprite>();

        public Async<IRefCountedAsset<Sprite>> LoadSprite(string name)
        {
            Sprites.TryGetValue(name ?? string.Empty, out Sprite sprite);
            return Async<IRefCountedAsset<Sprite>>.MakePrecompleted(new RefCountedAsset<Sprite>(sprite));
        }

        public MapProviderData GetProviderData(ICampaignMapDefinition map, CampaignDifficulty difficulty)
        {
            map.Paths.Maps.TryGetValue(difficulty, out MapProviderData data);
            return data;
        }
    }

    // The campaigns that ship with the game, told apart from custom ones.
    public class InternalCampaignDefinition : CampaignDefinition
    {
        public InternalCampaignDefinition(string identifier, FactionTypes faction, CampaignType type)
            : base(identifier, faction, type)
        {
        }
    }

    public interface ICampaignManifest
    {
        ICampaignDefinition GetCampaign(string identifier);
        IEnumerable<string> GetAllCampaignIdentifiers();
    }

    // The campaigns known to the game: empty until something adds to it.
    public class CampaignManifest : ICampaignManifest
    {
        private readonly List<ICampaignDefinition> _campaigns = new List<ICampaignDefinition>();

        public void Add(ICampaignDefinition campaign)
        {
            _campaigns.Add(campaign);
        }

        public ICampaignDefinition GetCampaign(string identifier)
        {
            return _campaigns.FirstOrDefault(x => x.Identifier == identifier);
        }

        public IEnumerable<string> GetAllCampaignIdentifiers()
        {
            return _campaigns.Select(x => x.Identifier);
        }
    }
}

namespace SongsOfConquest.Common
{
    // Progress on one campaign level.
    [Serializable]
    public class CampaignLevelState
    {
        public string Identifier;
        public bool IsCompleted;
        public bool IsLocked = true;
        public List<CommanderReference> TransferredCommanders = new List<CommanderReference>();
        public Dictionary<string, int> TransferredVariables = new Dictionary<string, int>();
        public List<Gamestate.EssenceWallet> TransferredWallets = new List<Gamestate.EssenceWallet>();
    }

    // Progress on one campaign: its difficulty and its levels.
    [Serializable]
    public class CampaignState
    {
        public string Identifier;
        public CampaignDifficulty Difficulty;
        public List<CampaignLevelState> Levels = new List<CampaignLevelState>();

        public CampaignLevelState GetLevel(ICampaignMapDefinition map)
        {
            return Levels.FirstOrDefault(x => x.Identifier == map.Identifier);
        }
    }

    public interface ICampaignStateHandler
    {
        Async<CampaignState> Get(string campaignIdentifier, bool createIfMissing = false);
        CampaignState Create(string campaignIdentifier);
        Async Save(CampaignState state);
    }

    // Keeps each campaign's progress in memory; a new one holds a level per map of the campaign, the first one open.
    public class CampaignStateHandler : ICampaignStateHandler
    {
        private readonly Dictionary<string, CampaignState> _states = new Dictionary<string, CampaignState>();
        private readonly Campaign.ICampaignManifest _manifest;

        public CampaignStateHandler(Campaign.ICampaignManifest manifest)
        {
            _manifest = manifest;
        }

        public Async<CampaignState> Get(string campaignIdentifier, bool createIfMissing = false)
        {
            if (!_states.TryGetValue(campaignIdentifier, out CampaignState state) && createIfMissing)
            {
                state = Create(campaignIdentifier);
            }
            return Async.MakePrecompleted(state);
        }

        public CampaignState Create(string campaignIdentifier)
        {
            var state = new CampaignState { Identifier = campaignIdentifier };
            List<Campaign.ICampaignMapDefinition> maps = _manifest.GetCampaign(campaignIdentifier)?.Maps ?? new List<Campaign.ICampaignMapDefinition>();
            state.Levels.AddRange(maps.Select((map, index) => new CampaignLevelState { Identifier = map.Identifier, IsLocked = index > 0 }));
            _states[campaignIdentifier] = state;
            return state;
        }

        public Async Save(CampaignState state)
        {
            _states[state.Identifier] = state;
            return Async.MakePrecompleted();
        }
    }

    public class MapStats
    {
        public string Id;
        public int GamesWon;
    }

    public class CampaignMapStats : MapStats
    {
        public CampaignDifficulty Difficulty;
        public int Rounds;
    }

    public interface IPlayerStatsDomain
    {
        int GamesCompleted { get; }
        IEnumerable<MapStats> AllMapStats { get; }
    }

    public interface IPlayerStatsCampaigns : IPlayerStatsDomain
    {
        bool TryGetCampaignMapStats(string campaignIdentifier, string mapIdentifier, out CampaignMapStats stats);
    }

    // One kind of play's records (offline, online or campaigns).
    public class PlayerStatsDomain : IPlayerStatsCampaigns
    {
        public int GamesCompleted { get; set; }
        public List<MapStats> MapStats { get; } = new List<MapStats>();

        public IEnumerable<MapStats> AllMapStats => MapStats;

        public bool TryGetCampaignMapStats(string campaignIdentifier, string mapIdentifier, out CampaignMapStats stats)
        {
            stats = MapStats.OfType<CampaignMapStats>().FirstOrDefault(x => x.Id == campaignIdentifier + "/" + mapIdentifier);
            return stats != null;
        }
    }

    public class PlayerStats
    {
        public PlayerStatsDomain Offline { get; } = new PlayerStatsDomain();
        public PlayerStatsDomain Online { get; } = new PlayerStatsDomain();
        public PlayerStatsDomain Campaigns { get; } = new PlayerStatsDomain();

        public IPlayerStatsDomain OfflineReadonly => Offline;
        public IPlayerStatsDomain OnlineReadonly => Online;
        public IPlayerStatsCampaigns CampaignsReadonly => Campaigns;

        public IEnumerable<MapStats> GetCombinedMapStats()
        {
            return Offline.AllMapStats.Concat(Online.AllMapStats).Concat(Campaigns.AllMapStats);
        }
    }

    public interface IPlayerStatsReader
    {
        PlayerStats ReadonlyStats { get; }
    }

    // The player's records, kept in memory and empty at the start.
    public class PlayerStatsReader : IPlayerStatsReader
    {
        public PlayerStats ReadonlyStats { get; } = new PlayerStats();
    }
}
