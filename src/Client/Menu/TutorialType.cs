namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// The tutorials the game asks for; each value is the id of its entry in the tutorial manifest.
    /// </summary>
    public enum TutorialType : ushort
    {
        BattleMenuIntro,
        BattleUnitOrder,
        CommanderLevelUpMenu,
        Conquest_BattlePrep,
        EndTurn,
        Essence,
        NextTurn,
        RecruitableWielder,
        ResearchMenu,
        Troop_PurchaseMenu,
        Tutorial_TroopManagement,
        commander_info_button,
        researchPanel
    }
}
