/*
 * Lists the input events a commander HUD portrait can report, from selection to double click.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    public enum CommanderHUDPortraitEvent
    {
        Selected,
        Deselected,
        Submit,
        Cancel,
        Clicked,
        DoubleClicked
    }
}
