// Stand-in for how an adventure is started, saved and synchronised: start info, sync state and the saved adventure state.
using System.Collections.Generic;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common.Gamestate
{
    public class CampaignStartInfo
    {
        public string CampaignIdentifier;
        public string CampaignLevelIdentifier;
        public CampaignDifficulty CampaignDifficulty;
        public List<CommanderReference> TransferredCommanders = new List<CommanderReference>();
        public Dictionary<string, int> TransferredVariables = new Dictionary<string, int>();
        public List<EssenceWallet> TransferredWallets = new List<EssenceWallet>();
    }

    // What a level is started with; bound into the scene's container by whoever starts it.
    public class LevelStartInfo
    {
        public AdventureGameMode Mode;
        public string AppVersion;
        public MapProviderData MapProviderData;
        public CampaignStartInfo Campaign;
    }

    public class ClientSyncState
    {
        public ClientSyncStateType StateType;
    }

    // A snapshot of the adventure state as sent between host and clients.
    public class SerializedAdventureState
    {
        public SerializedAdventureState(SongsOfConquest.Common.Gamestate.Global.AdventureState state, string text)
        {
            State = state;
            Text = text;
        }

        public SongsOfConquest.Common.Gamestate.Global.AdventureState State { get; }
        public string Text { get; }

        // FNV-1a over the text form of the state.
        public int ComputeChecksum()
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in Text)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }
    }
}

namespace SongsOfConquest.Common.Gamestate.Global
{
    public interface IAdventureState
    {
        List<TeamState> Teams { get; }
        List<CommanderState> Commanders { get; }
        List<TroopState> Troops { get; }
    }

    // The saved level: how it was started.
    public class LevelState
    {
        public LevelStartInfo StartInfo = new LevelStartInfo();
    }

    // The whole adventure state held in memory: teams, partnerships, commanders, troops, research and the round queue.
    public class AdventureState : IAdventureState
    {
        public List<TeamState> Teams { get; } = new List<TeamState>();
        public List<PartnershipState> Partnerships { get; } = new List<PartnershipState>();
        public List<CommanderState> Commanders { get; } = new List<CommanderState>();
        public List<TroopState> Troops { get; } = new List<TroopState>();
        public List<ResearchState> Research { get; } = new List<ResearchState>();
        public AdventureRoundData Round = new AdventureRoundData();
        public TurnStyle TurnStyle = TurnStyle.Standard;
        public int NextId = 1;
        public LevelState LevelState = new LevelState();

        public int TakeId()
        {
            return NextId++;
        }
    }

    public class LoadGameDefinition
    {
        public string Name;
        public AdventureGameMode GameMode;
        public bool IsQuickSave;
    }

    public enum SaveIsValidResult
    {
        Valid,
        Invalid
    }
}
