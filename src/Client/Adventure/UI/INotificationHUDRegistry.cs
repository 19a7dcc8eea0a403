/*
 * Declares a per-team store of notification entries, with register, remove, read-list and
 * has-entries operations.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Client.Adventure.UI
{
    public interface INotificationHUDRegistry
    {
        void Register(int teamId, NotificationHUDEntryInformation entryInformation);
        void Remove(int teamId, NotificationHUDEntryInformation entryInformation);
        List<NotificationHUDEntryInformation> GetEntries(int teamId);
        bool HasEntries(int teamId);
    }
}
