namespace SongsOfConquest.Client.Menu.Loading
{
    /// <summary>
    /// The game's top-level scenes; each is loaded by its name.
    /// </summary>
    public enum SceneType
    {
        None,
        MainMenu,
        Adventure,
        Battle,
        Cutscene,
        MapEditor,
        BattleOnlyQuickPlayScene,
        ArmyCreator,
        OnlineGameList,
        Mods,
        LevelEditorContextScene,
        CustomCampaignSelect,
        CampaignMapSelect,
    }
}
