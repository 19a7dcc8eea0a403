namespace SongsOfConquest.Client.Menu.Loading
{
    /// <summary>
    /// The pages of the main menu; some are additive overlay scenes, the others go through the scene loader.
    /// </summary>
    public enum MainMenuSceneType
    {
        None,
        Default,
        Title,
        MainMenu,
        Menu,
        BasicMenu,
        Campaign,
        AdventureSelect,
        AdventureMenu,
        AdventureLobby,
        CustomCampaignSelect,
        Lobby,
        MultiplayerLobby,
        MultiplayerAdventureMap,
        OnlineAdventureSelect,
        ServerBrowser,
        PlayerStats,
        Credits,
        Reward,
        ModManager,
        ModBrowser,
        BattleOnlyQuickPlay,
        TutorialNewPlayerEntry,
        OtherTestsAndStuff,
    }
}
