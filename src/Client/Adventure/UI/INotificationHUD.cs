/*
 * Declares a notification HUD that receives entries per team id and switches the team shown.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    public interface INotificationHUD
    {
        void AddNotification(int teamId, NotificationHUDEntryInformation entryInformation);
        void SetTeam(int teamId);
    }
}
