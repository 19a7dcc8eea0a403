/*
 * Lists the debug window kinds that the scene debugger window manager opens and closes.
 */
namespace SongsOfConquest.Client.Adventure.Debugging
{
    /// <summary>
    /// Values are implicit and run from zero in declaration order, so inserting a member renumbers
    /// every member after it.
    /// </summary>
    public enum SceneDebuggerWindowType
    {
        // Adventure
        AdventureAIDebuggerManager,
        AdventureRegionDebugger,
        AdventureAiOptionDebugger,
        CommanderMovementHistory,
        
        BattleAIDebuggerManager,
        BattleAiOptionDebugger,
        
        AdventureAiMapVisualizer,
        AiLog,
        AdventureAiTeamInfoWindow,
        AdventureAiCommanderInfoWindow,
        AdventureAiTownInfoWindow,
        AdventureAiPerformanceInfoWindow,
        BattleRegionDebugger
    }
}
