// Stand-in for the game state's enumerations: the modes, turn styles and kinds the adventure state is described with.
namespace SongsOfConquest.Common.Gamestate
{
    public enum AdventureGameMode
    {
        SinglePlayer,
        Single,
        Local,
        LocalMultiplayer,
        HotSeat,
        Hotseat,
        NetworkHost,
        NetworkClient,
        Online,
        OnlineMultiplayer,
        Campaign,
        MultiplayerCampaign,
        Quickplay,
        ForgedBattle,
        Competitive,
        Coop,
        Party,
        Adversarial,
        TeamsAdvanced,
        PvE_Simultaneous_Human,
        PvE_Turnbased_Human,
        // Humans playing together by turns is the multiplayer game that the end-turn HUD offers its host the match rules of.
        Multiplayer = PvE_Turnbased_Human,
        DisconnectHostMigration,
        // A single player's skirmish is named both ways.
        SoloSkirmish = SinglePlayer
    }

    public enum TurnStyle
    {
        Standard,
        Sequential,
        Turn_Based,
        Simultaneous,
        SimultaneousPerFaction,
        BySimultaneousRoundOrder,
        SOCStyleA
    }

    public enum EssenceType
    {
        Arcana,
        Chaos,
        Creation,
        Destruction,
        Order,
        Earth,
        Fire,
        Water,
        Wind,
        Shadow,
        Growth,
        Happiness,
        Power,
        Speed,
        Wealth,
        Ancient,
        Bilge,
        Mod,
        Quantum,
        Regular,
        Unknown
    }

    public enum ClientSyncStateType
    {
        Default,
        InSync
    }
}
