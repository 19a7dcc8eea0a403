/*
 * Lists input events a wielder list row can report. Submit is the zero default.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    public enum WielderListHUDEntryEvent
    {
        Submit,
        Cancel,
        Selected,
        Deselected,
        Clicked
    }
}
