/*
 * Lists the adventure HUD parts that the HUD state handlers hide or show individually.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    /// <summary>
    /// Values run from zero in declaration order, so adding a member in the middle renumbers every
    /// member after it.
    /// </summary>
    public enum AdventureHUDElement
    {
        SelectionHUD,
        MiniMap,
        EndTurn,
        WielderList,
        TeamQueue,
        Objectives,
        TownList,
        Notification,
        KingdomOverview,
        OptionButtons,
        ResourceHUD,
        UtilityButtons,
        ChatButton,
        GamepadHUD,
        GamepadTooltip,
        GamepadCrosshair,
        DetailsClosed,
    }
}
