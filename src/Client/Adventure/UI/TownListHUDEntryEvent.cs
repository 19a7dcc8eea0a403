/*
 * Lists input events a town list row can report. Submit is the zero default.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    public enum TownListHUDEntryEvent
    {
        Submit,
        Cancel,
        Selected,
        Clicked,
        DoubleClicked
    }
}
