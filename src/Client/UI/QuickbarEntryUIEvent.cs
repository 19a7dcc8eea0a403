/*
 * Two quickbar entry UI events: being selected, and being clicked while castable.
 */
namespace SongsOfConquest.Client.UI
{
    public enum QuickbarEntryUIEvent
    {
        Selected,
        ClickedWhenCastable,
    }
}
