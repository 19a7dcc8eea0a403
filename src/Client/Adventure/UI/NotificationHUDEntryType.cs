/*
 * Lists notification entry categories. Information is first, so it is the zero default.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    public enum NotificationHUDEntryType
    {
        Information,
        Positive,
        Negative,
        Important,
        Beacon,
        BeaconOpponent
    }
}
