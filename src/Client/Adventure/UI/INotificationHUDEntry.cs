/*
 * Declares a pooled notification entry. It displays one NotificationHUDEntryInformation, animates
 * its dismissal asynchronously, and passes its information to callbacks for more details or
 * dismissal.
 */
using System;
using SongsOfConquest.Client.UI;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.UI
{
    public interface INotificationHUDEntry : IPoolable
    {
        Action<NotificationHUDEntryInformation> OnMoreInformation { get; set; }
        Action<NotificationHUDEntryInformation> OnDismissed { get; set; }
        /// <summary>
        /// Unlike the other two callbacks, this one carries no argument.
        /// </summary>
        Action OnSelected { get; set; }
        void SetEntry(NotificationHUDEntryInformation entryInfo, bool setAsLastSibling);
        Async AnimateDismiss();
        NotificationHUDEntryInformation Information { get; }
    }
}
